/*
 * Trigger result carrying the id of the scene just entered.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRAfterEnterScene : UniversalTriggerResult
    {
        public int SceneId;

        public override string ToString() {
            return $"SceneId: {SceneId}";
        }
    }
}
