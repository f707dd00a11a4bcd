/*
 * A tappable land balloon. Opening accepts only a LandContext; for any other context it logs an
 * error and returns false. A tap on Content opens BuyLandPanel as a top view with the stored
 * context.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Land;
using UnityEngine;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/LandBalloonPackage.prefab")]
    public class LandBalloonPackage : UIObject
    {
        private LandContext _context;

        protected override UniTask<bool> OnOpen(object context)
        {
            if (context is LandContext landContext)
            {
                _context = landContext;
                return base.OnOpen(context);
            }
            Debug.LogError($"LandBalloonPackage invalid context!");
            return UniTask.FromResult(false);
        }
        
        [ComponentEvent("Content")]
        public async UniTaskVoid OnButtonClick()
        {
            // Guards against taps after an open that was rejected.
            if(_context == null)
                return;
            await CreateTopView<BuyLandPanel>(GetDestroyCancellationToken(), _context);
        }
    }
}
