/*
 * Trigger result carrying the level before and after a scene level-up. ToString prints only the
 * new Level.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRSceneLevelUp : UniversalTriggerResult
    {
        public int OldLevel;
        public int Level;

        public override string ToString() {
            return $"Level: {Level}";
        }
    }
}
