/*
 * Shows a guide talk bubble whose text, background transparency, size and screen corner all come
 * from the current guide step record. OnOpen stores the step context with SetData and then
 * refreshes. Each refresh fills the localized text, rebuilds the layout so the text height can be
 * measured, resizes both backgrounds from that height and then anchors the bubble. The continue
 * button hands control back to the shared guide flow in GuidePanel.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Guide
{
    [UIView("Guide", false, false)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideAwakeTalkPanel.prefab")]
    public class GuideAwakeTalkPanel : GuidePanel
    {
        [Component("SafeArea/ImageBG/ImageTipsBG/Image/Text")]
        public UIText TextContent;

        [Component("SafeArea/ImageBG/ImageTipsBG")]
        public Transform ImageBg;

        [Component("SafeArea/ImageBG/ImageTipsBG/Image")]
        public Transform TextBg;

        /// <summary>
        /// SetData has to run before Refresh because UpdateView reads GuideStepRecord, and that
        /// record is filled from the context.
        /// </summary>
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
            var param = ParseTalkParam();
            var text = LocalizationUtils.GetLocalizedText(GuideStepRecord.TalkContent, param);
            TextContent.text = text;

            // The root image takes its alpha from the record's 0–255 Alpha value, so 128 gives
            // about 0.502. If the root has no UIImage, the color is left unchanged.
            var bg = Transform.GetComponent<UIImage>();
            if (bg != null)
            {
                var alpha = bg.color;
                alpha.a = GuideStepRecord.Alpha / 255f;
                bg.color = alpha;
            }

            var par = TextContent.transform as RectTransform;
            // The rebuild forces the text's rect to reflect the new string now instead of at the
            // next layout pass, so the height read below is current.
            LayoutRebuilder.ForceRebuildLayoutImmediate(par);
            if (par == null)
            {
                return;
            }

            var textSize = par.rect;
            // The inner background is the text height plus 24. The outer one stays at 184 up to a
            // text height of 29 and then grows with it. For a height of 60, bgPlusH is 84 and
            // bgSizeH is 184 + 84 − 53 = 215.
            var bgPlusH = (float)textSize.height + 24;
            var bgSizeH = textSize.height > 29 ? 184 + bgPlusH - 53 : 184;

            if (ImageBg as RectTransform != null)
            {
                (ImageBg as RectTransform).sizeDelta = new Vector2(413, bgSizeH);
            }

            if (TextBg as RectTransform != null)
            {
                (TextBg as RectTransform).sizeDelta = new Vector2(452, bgPlusH);
            }
            // Anchoring runs after resizing, so the pivot places the bubble at its final size.
            SetTalkPosition();
        }


        [ComponentEvent("SafeArea/ImageBG/ImageTipsBG/Button")]
        public void OnBtnContinueClick()
        {
            OnGuideContinueClick();
        }


        /// <summary>
        /// BottomMiddle pins the bubble's bottom-center 10 units above the bottom of its parent.
        /// RightBottom pins its bottom-right corner 10 units in from that corner. Any other
        /// TalkPosition value leaves the anchors and position as they are.
        /// </summary>
        public void SetTalkPosition()
        {
            if (!(ImageBg.transform is RectTransform rect))
            {
                return;
            }

            var direction = (TalkPos) GuideStepRecord.TalkPosition;
            switch (direction)
            {
                case TalkPos.BottomMiddle:
                    rect.anchorMin = new Vector2(.5f, 0);
                    rect.anchorMax = new Vector2(.5f, 0);
                    rect.pivot = new Vector2(.5f, 0);
                    rect.anchoredPosition = new Vector2(0, 10);
                    break;
                case TalkPos.RightBottom:
                    rect.anchorMin = new Vector2(1, 0);
                    rect.anchorMax = new Vector2(1, 0);
                    rect.pivot = new Vector2(1, 0);
                    rect.anchoredPosition = new Vector2(-10, 10);
                    break;
            }
        }
    }
}
