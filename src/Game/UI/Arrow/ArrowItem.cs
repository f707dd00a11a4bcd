/*
 * Arrow UI item that recycles itself three seconds after it opens; Rotate sets an absolute Z
 * rotation, replacing any earlier one.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Arrow
{
    [Asset("Assets/Bundles/UI/UIView/Arrow/Prefabs/Arrow.prefab")]
    public class ArrowItem : UIItem
    {
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            CloseSelf().Forget();
            return true;
        }

        private async UniTaskVoid CloseSelf()
        {
            // Bound to the destroy token, so an item destroyed first cancels the wait and skips
            // Recycle.
            await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: GetDestroyCancellationToken());
            Recycle();
        }

        public void Rotate(float rotation)
        {
            Transform.rotation = Quaternion.Euler(0,0,rotation);
        }
    }
}
