/*
 * Shows a merge-hint guide bubble with a tips picture and localized text, both taken from the
 * current step record. After SetData, each refresh loads the picture, fills the text, forces a
 * layout rebuild to measure the text height and sizes the outer and inner backgrounds from it. The
 * continue button hands control back to the shared guide flow.
 */
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Guide
{
    [UIView("Guide", false, false)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideMergeTalkPanel.prefab")]
    public class GuideMergeTalkPanel : GuidePanel
    {
        [Component("SafeArea/ImageBG/ImageTipsBG/ImageTips")]
        public UIImage ImageTips;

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
            // TipsPicture is joined to the guide textures folder through PathUtils.Combine, unlike
            // the string interpolation used by the hollow popups.
            var spritePath = PathUtils.Combine("Assets/Bundles/UI/UIView/Guide/Textures/", GuideStepRecord.TipsPicture);
            var sprite = this.LoadAsset<Sprite>(spritePath);
            ImageTips.sprite = sprite;

            var param = ParseTalkParam();
            TextContent.text = LocalizationUtils.GetLocalizedText(GuideStepRecord.TalkContent, param);

            var par = TextContent.transform as RectTransform;
            // The rebuild makes the text rect reflect the new string before its height is read.
            LayoutRebuilder.ForceRebuildLayoutImmediate(par);
            if (par == null)
            {
                return;
            }

            var textSize = par.rect;
            // The inner background is the text height plus 40. The outer one stays at 460 up to a
            // text height of 100. For a height of 120, bgPlusH is 160 and bgSizeH is 460 + 160 −
            // 100 = 520.
            var bgPlusH = textSize.height + 40;
            var bgSizeH = textSize.height > 100 ? 460 + bgPlusH - 100 : 460;
            if (ImageTipsBg as RectTransform != null)
            {
                (ImageTipsBg as RectTransform).sizeDelta = new Vector2(640, bgSizeH);
            }

            if (TextBg as RectTransform != null)
            {
                (TextBg as RectTransform).sizeDelta = new Vector2(586, bgPlusH);
            }
        }

        /// <summary>
        /// Passes the button press to OnGuideContinueClick, which handles advancing the guide step.
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/ImageTipsBG/Button")]
        public void OnBtnContinueClick()
        {
            OnGuideContinueClick();
        }
    }
}
