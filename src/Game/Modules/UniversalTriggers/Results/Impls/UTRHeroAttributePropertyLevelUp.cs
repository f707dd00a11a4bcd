/*
 * Trigger result carrying a property level before and after a level-up. ToString prints both
 * values.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRHeroAttributePropertyLevelUp : UniversalTriggerResult
    {
        public int PropertyOldLevel;
        public int PropertyLevel;

        public override string ToString() {
            return $"PropertyOldLevel：{PropertyOldLevel}，PropertyLevel: {PropertyLevel}";
        }
    }
}
