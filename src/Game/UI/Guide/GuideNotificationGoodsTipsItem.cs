/*
 * Fills a notification item from a guide step record that is passed in as the refresh context. A
 * refresh with any other context returns false and leaves the view unchanged. The localized
 * MergeTipsContent is split on '|' into up to three tip lines. MergeTipsParam supplies item ids
 * for icons. Its first id decides whether icons appear, and the MergeTips type decides whether one
 * icon (Box) or two (MergeTips) are shown.
 */
using System.Globalization;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.UI.Guide
{
    
    [UIView("Guide", false, false)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideNotificationGoodsTipsItem.prefab")]
    public class GuideNotificationGoodsTipsItem : UIPanel
    {
        /// <summary>
        /// Set on each refresh and read by UpdateView.
        /// </summary>
        private GuideConf_GuideStep_Record _guideRecord;

        [Component("TextTips1")] public UIText TextTips1;
        [Component("ImageGoodsContent1")] public Transform ImageGoodsContent1;
        [Component("ImageGoodsContent1/ImageIcon1")] public UIImage ImageIcon1;
        [Component("TextTips2")] public UIText TextTips2;
        [Component("TextTips3")] public UIText TextTips3;
        [Component("ImageGoodsContent2/ImageIcon2")] public UIImage ImageIcon2;
        [Component("ImageGoodsContent2")] public Transform ImageGoodsContent2;

        /// <summary>
        /// The context is not used here; the record only arrives through OnRefresh.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            _guideRecord = context as GuideConf_GuideStep_Record;
            if (_guideRecord == null)
            {
                return false;
            }

            UpdateView();
            return true;
        }
        
        private void UpdateView()
        {
            // Each '|' part fills one text line. For "A|B", TextTips1 and TextTips2 are shown and
            // TextTips3 is hidden. Any parts after the third are ignored.
            var tipsTexts = LocalizationUtils.GetLocalizedText(_guideRecord.MergeTipsContent).Split('|');
            TextTips1.transform.gameObject.SetActive(tipsTexts.Length >= 1);
            TextTips2.transform.gameObject.SetActive(tipsTexts.Length >= 2);
            TextTips3.transform.gameObject.SetActive(tipsTexts.Length >= 3);

            if (tipsTexts.Length >= 1) TextTips1.text = tipsTexts[0];
            if (tipsTexts.Length >= 2) TextTips2.text = tipsTexts[1];
            if (tipsTexts.Length >= 3) TextTips3.text = tipsTexts[2];

            var parameters = _guideRecord.MergeTipsParam.Split('|');
            if (parameters.Length == 0) return;

            // The ids are parsed with the invariant culture, so "1,001" reads as 1001. A decimal
            // such as "12.7" is truncated to 12 by the cast below. A non-numeric first id returns
            // early and leaves the icon containers as they were.
            if (!double.TryParse(parameters[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var firstNumber)) return;
            var itemId = (int) firstNumber;
            // An id of zero or less hides both icon containers. This lets a step show text only.
            if (itemId <= 0)
            {
                ImageGoodsContent1.gameObject.SetActive(false);
                ImageGoodsContent2.gameObject.SetActive(false);
                return;
            }
            
            switch ((NotificationType)_guideRecord.MergeTips)
            {
                case NotificationType.MergeTips:
                    var iconPath1 = GoodsUtils.GetGoodsResourcesPath(itemId);
                    // The second parameter is the id for the second icon. If it cannot be parsed,
                    // the method returns before either icon is changed.
                    if (!double.TryParse(parameters[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var secondNumber)) return;

                    var iconPath2 = GoodsUtils.GetGoodsResourcesPath((int) secondNumber);
                    var sprite1 = this.LoadAsset<Sprite>(iconPath1);
                    var sprite2 = this.LoadAsset<Sprite>(iconPath2);

                    ImageIcon1.sprite = sprite1;
                    ImageIcon2.sprite = sprite2;
                    ImageGoodsContent1.gameObject.SetActive(true);
                    ImageGoodsContent2.gameObject.SetActive(true);
                    break;
                // Box shows only the first icon and hides the second container.
                case NotificationType.Box:
                    var iconPath = GoodsUtils.GetGoodsResourcesPath(itemId);
                    var sprite = this.LoadAsset<Sprite>(iconPath);
                    ImageIcon1.sprite = sprite;
                    ImageGoodsContent1.gameObject.SetActive(true);
                    ImageGoodsContent2.gameObject.SetActive(false);
                    break;
                // Any MergeTips value other than MergeTips or Box throws, after the text lines
                // have already been updated.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
