/*
 * Trigger argument holding a scene id that defaults to 0. ToString prints it in braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAAfterEnterScene : UniversalTriggerArgs
    {
        public int SceneId;

        public UTAAfterEnterScene(int sceneId = 0) {
            SceneId = sceneId;
        }

        public override string ToString() {
            return $"{{ SceneId: {SceneId} }}";
        }
    }
}
