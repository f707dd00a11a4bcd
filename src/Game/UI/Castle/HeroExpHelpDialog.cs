/*
 * Help dialog with no content to fill: the open context is kept as a goods entity, but the refresh
 * only runs the base refresh. The close button plays the close animation once, guarded by a flag.
 * A background click recycles at once.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Hero/Prefabs/HeroExpHelpDialog.prefab")]
    [UIView(ViewLayer.Dialog)]
    public class HeroExpHelpDialog : UIPanel
    {
        private GoodsEntity _expEntity;
        
        /// <summary>
        /// This flag keeps repeated close-button clicks during the animation from closing the
        /// dialog twice.
        /// </summary>
        private bool _isClickClose = false;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _expEntity = context as GoodsEntity;
            
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            return true;
        }
        
        #region View event

        [ComponentEvent("SafeArea/ImageBG/ImageCloseBg/ButtonClose")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if(_isClickClose || GameObject == null)
                return;
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        [ComponentEvent("/")]
        public void OnBackgroundClick()
        {
            // This skips both the close animation and the close flag.
            Recycle();
        }
        #endregion
    }
}
