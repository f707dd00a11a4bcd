/*
 * A loading screen with a 0 to 100 progress slider. In login mode it shows the login background
 * and a random localized tip. Otherwise it shows one randomly chosen child of the second
 * background. Progress comes from loading-change events: each event names a loading stage whose
 * enum value marks a point on the slider, and the slider moves between the last two stages in
 * proportion to finished loads. Closing resets the slider and both stages, and a UID event writes
 * the network player UID into its text.
 */
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.GameState;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common;
using Hotfix.Game.Scenes.Board;
using Game;
using Game.Constant;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Loading
{
    [Asset("Assets/Bundles/UI/UIView/Loading/Prefabs/LoadingPanel.prefab")]
    [UIView( "Loading")]
    public class LoadingPanel : UIPanel
    {
        [Component("SafeArea/SliderLoading")]
        public UISlider Slider;

        [Component("SafeArea/SliderLoading/TextTip")]
        public UIText TextTip;

        [Component("SafeArea/SliderLoading/TextLoading")]
        public Animation Animation;

        [Component("SafeArea/TextUID")]
        public UIText TextUID;

        [Component("ImageBackground")]
        public Transform ImageBg;
        
        [Component("ImageBackground/Image")]
        public Transform ImageChinese;
        
        [Component("ImageBackground/Image_English")]
        public Transform ImageEnglish;
        
        [Component("ImageBackground/Image_MergeFuture")]
        public Transform ImageMergeFuture;
        
        [Component("ImageBackground2")]
        public Transform ImageBg2;

        /// <summary>
        /// The two most recent distinct loading stages; their enum values are read as slider
        /// positions from 0 to 100.
        /// </summary>
        private LoadingType _oldLoading;
        private LoadingType _loading;


        /// <summary>
        /// True by default, so the login layout is used until SetIsLogin(false) is called before
        /// activation or show.
        /// </summary>
        private bool _isLogin = true; // 是否登录界面
        protected override void OnActivate()
        {
            base.OnActivate();
            // Matches the scale of the stage values used in OnLoadingChange.
            Slider.maxValue = 100;
            
            var currentState1 = HotfixApp.Instance().GetGameStateManager().GetCurrentState();
            Logger.Info("currentState1 is null: {0}, stateName: {1}, isLogin: {2}", currentState1 == null,
                currentState1?.GetName(), _isLogin);
            // In login mode only the Chinese-text image is turned on; the English and MergeFuture
            // images and the second background are hidden.
            if (_isLogin)
            {
                ImageBg.gameObject.SetActive(true);
                ImageChinese.gameObject.SetActive(true);
                ImageEnglish.gameObject.SetActive(false);
                ImageMergeFuture.gameObject.SetActive(false);
                ImageBg2.gameObject.SetActive(false);
            }
        }

        protected override bool OnShow()
        {
            // 播放动画
            Animation.Play("Loading");
            var currentState1 = HotfixApp.Instance().GetGameStateManager().GetCurrentState();
            Logger.Info("currentState1 is null: {0}, stateName: {1}, isLogin: {2}", currentState1 == null,
                currentState1?.GetName(), _isLogin);
            if (_isLogin)
            {
                ImageBg.gameObject.SetActive(true);
                TextTip.gameObject.SetActive(true);
                // Picks a numbered tip key to show as a localized tip.
                int id = RandomUtils.Range(1, 10);
                TextTip.SetLocalizeId($"ID_TIPSA_{id}");
                ImageBg2.gameObject.SetActive(false);
            }
            else
            {
                // Shows exactly the child whose index equals the random pick and hides all others;
                // the tip text and the login background are hidden.
                ImageBg2.gameObject.SetActive(true);
                var imageIndex = RandomUtils.Range(0, ImageBg2.childCount);
                Logger.Info("Loading random imageIndex: {0}", imageIndex);
                for (int i = 0; i < ImageBg2.childCount; i++)
                {
                    var child = ImageBg2.GetChild(i);
                    if (imageIndex == i)
                    {
                        child.gameObject.SetActive(true);
                    } else
                    {
                        child.gameObject.SetActive(false);
                    }
                }

                TextTip.gameObject.SetActive(false);
                ImageBg.gameObject.SetActive(false);
            }
            return base.OnShow();
        }

        protected override bool OnClose()
        {
            // Clearing the stages means the next open starts from None, which casts to its enum
            // value when used as the slider's starting point.
            Slider.value = 0;
            _oldLoading = LoadingType.None;
            _loading = LoadingType.None;
            Animation.Stop();
            return base.OnClose();
        }


        #region EventResponder

        [Event(EventIdDef.UIDUpdated)]
        public void OnUpdateUID(IEvent e)
        {
             var uid=HotfixApp.Instance().GetNetworkManager().GetPlayerUID();
            TextUID.text="UID: "+ uid;
        }

        [Event(EventIdDef.UILoadingChange)]
        public void OnLoadingChange(IEvent e)
        {
            var context = e.GetContext() as LoadingContext;

            // A new stage moves the old current stage into _oldLoading; a None current stage is
            // not kept, so the old stage keeps its earlier value.
            if (_loading != context.Type)
            {
                if (_loading != LoadingType.None)
                {
                    _oldLoading = _loading;
                }

                _loading = context.Type;
            }

            if (context.LoadingCount > 0)
            {
                // Moves linearly between the two stage values by the finished fraction. For
                // example, stages worth 20 and 60 with 3 of 4 loads done give 20 + 0.75 × 40 = 50.
                Slider.value = (int)_oldLoading + context.LoadFinishCount * 1.0f / context.LoadingCount *
                    ((int)_loading - (int)_oldLoading);
            }
            else
            {
                // With no load count there is nothing to split, so the slider jumps to the current
                // stage's value.
                Slider.value = (int)_loading;
            }
        }

        #endregion
        
        /// <summary>
        /// Only read in OnActivate and OnShow, so it must be set before the panel is activated or
        /// shown to take effect.
        /// </summary>
        public void SetIsLogin(bool isLogin)
        {
            _isLogin = isLogin;
        }
    }
}
