/*
 * Popup that shows an activity's icon, localized title and localized description, filled in by
 * InitInfo. Clicks on the background, the OK button or the close button all go to OnBtnCloseClick.
 * That method plays a closing animation and then hides the panel with SetVisible(false), without
 * recycling it.
 */
using Game.Utils;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Cysharp.Threading.Tasks;
using Hotfix.Game.Modules.Scene;
using Game.Network;
using Hotfix.Engine;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityInfoPanel.prefab")]
    public class ActivityInfoPanel : UIItem
    {
        [Component("/")] public Animation Ani;
        [Component("SafeArea/ImageBG/ImageIcon")] public UIImage Image;
        [Component("SafeArea/ImageBG/Title/Text")] public UIText Title;
        [Component("SafeArea/ImageBG/TextDesc")] public UIText Info;
        /// <summary>
        /// Set while the closing animation plays so repeated clicks do nothing; cleared once the
        /// panel is hidden.
        /// </summary>
        private bool _isClick;

        [ComponentEvent("/", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonOk", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if (_isClick) return;
            _isClick = true;
            // The animation is tied to the destroy cancellation token, so destroying the panel
            // ends the wait.
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            
            SetVisible(false);
            _isClick = false;
        }

        public void InitInfo(ActivityObj data)
        {
            InitSet(data);
        }

        private void InitSet(ActivityObj data)
        {
            Image.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/Main/",data.ResourceInfo));
            // An empty key gives empty text instead of a localization lookup.
            Info.text = string.IsNullOrEmpty(data.TextInfo) ? "" : LocalizationUtils.GetLocalizedText(data.TextInfo);
            Title.text = string.IsNullOrEmpty(data.Name) ? "" : LocalizationUtils.GetLocalizedText(data.Name);
        }
    }
}
