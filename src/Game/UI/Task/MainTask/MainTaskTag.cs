/*
 * Marks a main task item whose progress just changed, and hides itself 2000 ms after
 * PlaySelf(true); PlaySelf(false) does nothing.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.UI.Task.MainTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskTag.prefab")]
    public class MainTaskTag : UIItem
    {
        public void PlaySelf(bool isPlay)
        {
            if (isPlay)
            {
                DelayClose().Forget();
            }   
        }

        private async UniTaskVoid DelayClose()
        {
            // The destroy token cancels the wait if the tag is destroyed first.
            await UniTask.Delay(2000,cancellationToken: GetDestroyCancellationToken());
            if (GameObject != null) 
                GameObject.SetActive(false);
        }
        
    }
}
