/*
 * Opens only with a LandContext whose IsBuy() is false, keeps it, and on click opens a
 * BuyLandPanel top view with that context.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Land;
using UnityEngine;

namespace Hotfix.Game.Scenes.Board
{
   public class BuyLandView : GameObjectView
    {
        private LandContext _landContext;

        protected override UniTask<bool> OnOpen(object context)
        {
            // Any other context, including null, skips base opening and returns false.
            if (context is LandContext landContext && !landContext.IsBuy())
            {
                _landContext = landContext;
                return base.OnOpen(context);
            }

            Debug.LogError("BuyLandView OnOpen invalid context!");
            return UniTask.FromResult(false);
        }

        public void OnClick()
        {
            // Guards clicks made when no valid context was stored.
            if (_landContext == null)
            {
                Debug.LogError("Cannot create BuyLandView! LandContext is null!");
                return;
            }
            // Forget starts the panel creation without awaiting it.
            CreateUI().Forget();
        }

        private async UniTaskVoid CreateUI()
        {
            await View.CreateTopView<BuyLandPanel>(GetDestroyCancellationToken(), _landContext);
        }
    }
}
