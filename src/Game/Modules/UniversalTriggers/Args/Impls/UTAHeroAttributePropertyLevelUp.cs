/*
 * Trigger argument pairing a hero property type with a level. Both are required, and the
 * constructor's first parameter fills HeroPropertyType.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAHeroAttributePropertyLevelUp : UniversalTriggerArgs
    {
        public int HeroPropertyType;
        public int PropertyLevel;

        public UTAHeroAttributePropertyLevelUp(int npcPropertyType, int level) {
            HeroPropertyType = npcPropertyType;
            PropertyLevel = level;
        }

        public override string ToString() {
            return $"{{HeroPropertyType:{HeroPropertyType}, Level: {PropertyLevel} }}";
        }
    }
}
