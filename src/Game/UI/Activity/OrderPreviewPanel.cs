/*
 * Activity notice panel that, after the base InitSet work, fills a tip with the localized
 * PreviewTip and a scrolling preview with the localized PreviewText. PreviewTip is always
 * localized, while the preview is left blank when PreviewText is null or whitespace.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Activity
{
    [UIView("Window")]
    public class OrderPreviewPanel : ActivityNoticePanel
    {
        [Component("SafeArea/ImageBG/ImageTip/TextTip")]
        public UIText TextTip;

        [Component("SafeArea/ImageBG/ScrollView/Viewport/Content/TextPreview")]
        public UIText TextPre;

        protected override void InitSet()
        {
            base.InitSet();
            TextTip.text = LocalizationUtils.GetLocalizedText(ActObj.PreviewTip);
            TextPre.text = string.IsNullOrWhiteSpace(ActObj.PreviewText)
                            ? ""
                            : LocalizationUtils.GetLocalizedText(ActObj.PreviewText);
        }

        protected override int GetBindingDepth() {
            return 2;
        }
    }
}
