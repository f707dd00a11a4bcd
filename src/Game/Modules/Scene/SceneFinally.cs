/*
 * Holds one scene's closing goods id and a flag marking whether that goods item has been reported.
 */
namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 收尾物品管理
    /// </summary>
    public class SceneFinally
    {
        public int SceneId { get; }
        public int FinallyId { get; }
        private bool _complete;
        public bool Complete => _complete;

        public SceneFinally(int sceneId, int finallyId, bool complete = false)
        {
            SceneId = sceneId;
            FinallyId = finallyId;
            _complete = complete;
        }

        /// <summary>
        /// Only a matching id sets the flag. Other ids leave it as it is, so it stays set until
        /// ResetComplete.
        /// </summary>
        public void CheckComplete(int goodsId)
        {
            if (FinallyId != goodsId)
            {
                return;
            }

            _complete = true;
        }

        public void ResetComplete()
        {
            _complete = false;
        }
    }
}
