/*
 * Text activity panel that also fills a scrolling tip with the activity's localized Description,
 * or with a blank when it is empty. It does this in the OnOpen hook, which the base runs before
 * starting its timer.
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
    public class CropActivityPanel : TextActivityPanel
    {
        [Component("SafeArea/ImageBG/ScrollViewTip/Viewport/Content/TextTip")]
        public UIText TextCropTip;

        protected override void OnOpen()
        {
            TextCropTip.text = string.IsNullOrEmpty(ActObj.Description) ? "" : LocalizationUtils.GetLocalizedText(ActObj.Description);
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
