/*
 * Holds two castle dialogs. The help dialog has nothing to fill in. It closes with an animation
 * from its close button, or at once from a background click. The level-up tips dialog shows the
 * castle's sprite and lights one star per construct level, and it animates the star that matches
 * the level. It ignores taps until one second after opening, then plays the close animation and
 * recycles.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.UI.Common.ItemIcon;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleExpHelpDialog.prefab")]
    [UIView(ViewLayer.Dialog)]
    public class CastleExpHelpDialog : UIPanel
    {
        private GoodsEntity _expEntity;
        
        /// <summary>
        /// The first close-button click sets this flag, so further clicks during the close
        /// animation can't start a second animation or recycle twice.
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
            // This recycles at once: it skips the close animation and does not check or set the
            // close flag.
            Recycle();
        }

        #endregion
    }

    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleLevelUpTipsDialog.prefab")]
    [UIView(ViewLayer.Dialog)]
    public class CastleLevelUpTipsDialog : UIPanel
    {
        private GoodsEntity _castleEntity;

        /// <summary>
        /// This stays false until one second after the open refresh, so a tap as the dialog appears
        /// can't dismiss it. Closing clears it again, so the close runs only once.
        /// </summary>
        private bool _isClose = false;

        [Component("SafeArea/ImageBG/ImageCastleIcon")]
        public UIImage ImageCastle;

        /// <summary>
        /// The list binds ImageStar1 through ImageStar5, so index i holds star number i + 1.
        /// </summary>
        [Component("SafeArea/ImageBG/ImageStarContent/ImageStar${range}", 1, 5)]
        public System.Collections.Generic.List<UIButton> ImageStars;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            _castleEntity = context as GoodsEntity;
            await Refresh();

            // The delay uses the destroy token. If the view is destroyed first, the await is
            // cancelled and _isClose is never set.
            await UniTask.Delay(TimeSpan.FromSeconds(1f), cancellationToken: GetDestroyCancellationToken());
            _isClose = true;
            return true;
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            UpdateView();
            return base.OnRefresh(context);
        }

        public void UpdateView()
        {
            if(_castleEntity == null)
                return;
            string path = GoodsUtils.GetGoodsResourcesPath(_castleEntity.GetIntProperty((int) GoodsPropertyKeyDef.GoodsConfigIDKey));
            var sprite = this.LoadAsset<UnityEngine.Sprite>(path);
            
            ImageCastle.sprite = sprite;
            
            int castleLevel = _castleEntity.GetIntProperty((int) GoodsPropertyKeyDef.ConstructLevelKey);
            
            for (int i = 0; i < ImageStars.Count; i++)
            {
                // Stars below the level are lit. With castleLevel 3, indexes 0, 1 and 2 are
                // selected and indexes 3 and 4 are not.
                ImageStars[i].Selected = i < castleLevel;
                var animList = ImageStars[i].GetComponent<vFrame.Core.Behaviours.AnimationList>();
                if(animList == null)
                    continue;
                // Only the star at index castleLevel - 1 gets the scale animation; at level 3 that
                // is index 2. All other stars get the normal one.
                var animName = i + 1 == castleLevel ? "AnimationScale" : "AnimationNormal";
                var animationClip = animList.GetAnimation(animName);
                // A missing clip ends the loop, so the stars after it keep their earlier selection
                // and animation state.
                if(animationClip == null)
                    break;
                AnimationUtils.ResetThenPlayByName(ImageStars[i].transform, animationClip.name, true);

                // Unlit stars skip to the end of the animation that was just started.
                if (i >= castleLevel)
                {
                    AnimationUtils.PlayToEnd(ImageStars[i].transform);
                }
            }   
        }
        
        #region View event
        [ComponentEvent("SafeArea/ImageBG", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBackClick()
        {
            if (!_isClose)
            {
                return;
            }

            _isClose = false;
            
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        #endregion
    }
}
