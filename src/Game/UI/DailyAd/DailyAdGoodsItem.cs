/*
 * Fills one reward cell of a daily ad task from the DailyAdData passed to Refresh. It shows a
 * finished mark when the task is complete, places and scales the reward icon from its config, and
 * displays the reward count.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Ad;
using vFrame.UI;

using UnityEngine;

namespace Hotfix.Game.UI.DailyAd
{
    public class DailyAdGoodsItem : UIItem
    {
        private DailyAdData _data;

        #region GameObject

        [GameObject("ImageFinish")]
        public GameObject ImageFinish;

        #endregion

        #region Components

        [Component("Image")]
        public UIImage ImageIcon;

        [Component("Count/TextCount")]
        public UIText TextCount;

        #endregion

        #region Functions

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // The context must be a DailyAdData; the direct cast throws for any other type.
            _data = (DailyAdData)context;
            ImageFinish.SetActive(_data.IsCompleted);
            var sprite = LoadAsset<Sprite>(_data.Config.Icon);
            ImageIcon.sprite = sprite;
            // Config offsets are stored in hundredths: IconX 150 and IconY -50 give an offset of
            // (1.5, -0.5), which is added to the fixed base (2.8, 15.34) to give (4.3, 14.84).
            var pos = new Vector2(_data.Config.IconX / 100f, _data.Config.IconY / 100f);
            // An IconScale of 80 gives 0.8, while zero or a negative value falls back to 1.
            var scaleV2 = _data.Config.IconScale > 0 ? _data.Config.IconScale / 100f : 1f;
            var scale = new Vector3(scaleV2, scaleV2, 0);
            var basePos = new Vector2(2.8f, 15.34f);
            basePos += pos;
            var rect = ImageIcon.rectTransform;
            rect.anchoredPosition = basePos;
            rect.localScale = scale;
            // A RewardCount of 3 displays as "x 3".
            var contentStr = $"x {_data.RewardCount}";
            TextCount.text = contentStr;
            TextCount.gameObject.SetActive(true);
            return true;
        }

        #endregion
    }
}
