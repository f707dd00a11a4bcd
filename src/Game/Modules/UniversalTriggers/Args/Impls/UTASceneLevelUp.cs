/*
 * Trigger argument holding a required scene id and an optional level that defaults to 0. ToString
 * prints both.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTASceneLevelUp : UniversalTriggerArgs
    {
        public int SceneId;
        public int Level;

        public UTASceneLevelUp(int sceneId, int level = 0) {
            SceneId = sceneId;
            Level = level;
        }

        public override string ToString() {
            return $"{{ SceneId: {SceneId}, Level: {Level} }}";
        }
    }
}
