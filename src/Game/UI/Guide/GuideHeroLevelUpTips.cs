/*
 * Shows a hero level-up guide tip whose localized text comes from the step record. After SetData,
 * each refresh rebuilds the text layout, measures its height and sizes two backgrounds from it.
 * Clicking anywhere on the view recycles it directly instead of advancing the guide.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Base.Inputs;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Guide
{
    [UIView("Guide", false, false)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideHeroLevelUpTips.prefab")]
    public class GuideHeroLevelUpTips : GuidePanel
    {
        [Component("SafeArea/ImageBG/ImageTipsBG/Image/Text")]
        public UIText TextContent;

        [Component("SafeArea/ImageBG/ImageTipsBG")]
        public Transform ImageTipsBg;

        [Component("SafeArea/ImageBG/ImageTipsBG/Image")]
        public Transform TextBg;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            SetData(context);
            await Refresh();

            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);

            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var param1 = ParseTalkParam();
            TextContent.text = LocalizationUtils.GetLocalizedText(GuideStepRecord.TalkContent, param1);

            var par = TextContent.transform as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(par);
            if (par == null)
            {
                return;
            }

            var textSize = par.rect;
            // The inner background is the text height plus 40. The outer one stays at 365 up to a
            // text height of 85. For a height of 100, bgPlusH is 140 and bgSizeH is 365 + 140 − 85
            // = 420.
            var bgPlusH = (float) textSize.height + 40;
            var bgSizeH = textSize.height > 85 ? 365 + bgPlusH - 85 : 365;
            if (ImageTipsBg as RectTransform != null)
            {
                (ImageTipsBg as RectTransform).sizeDelta = new Vector2(588, bgSizeH);
            }

            if (TextBg as RectTransform != null)
            {
                (TextBg as RectTransform).sizeDelta = new Vector2(586, bgPlusH);
            }
        }


        /// <summary>
        /// The handler is bound to the root ("/"), so a click anywhere closes the tip. It does not
        /// call OnGuideContinueClick.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick)]
        public void OnBtnCloseClick()
        {
            Recycle();
        }
    }
}
