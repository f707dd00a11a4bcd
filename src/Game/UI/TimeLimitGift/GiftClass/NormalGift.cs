/*
 * Displays one time-limited gift inside a larger view. OnOpen stores the gift it is given, binds
 * the gift's reward list to a scrolling layout and fills the description. A one-off gift shows a
 * fixed special label. Every other gift class runs a countdown based on server time, updated each
 * second, and broadcasts GiftTimeEnd once no time is left. Close cancels that countdown timer.
 */
using Cysharp.Threading.Tasks;
using System;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using Transform = UnityEngine.Transform;
using Random = System.Random;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.UI.TimeLimitGift.GiftClass.GiftItem;
using Hotfix.Game.Modules.Guide;
using Game;
using Game.Constant;

namespace Hotfix.Game.UI.TimeLimitGift.GiftClass
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/Gift/NormalGift.prefab")]
    public class NormalGift : UIItem
    {

        #region Component
        [SubView("Content/Scroll View/Viewport/Content")]
        public UILayoutGroup<TimeLimitGiftItem> ItemLayout;
        [Component("TimeBG/Text")]
        public UIText TimeText;
        [Component("Info")]
        public UIText Info;
        [GameObject("TimeBG/SpecialText")]
        public GameObject SpecialText;
        [GameObject("Content/Scroll View/Viewport/Content")]
        public GameObject Content;
        #endregion
        #region Field
        /// <summary>
        /// The gift this NormalGift shows. ItemEnabled reads it when building reward entries.
        /// </summary>
        private TimeLimitGiftObj _curGift;
        #endregion
        #region 属性结构位置声明
        /// <summary>
        /// Returns a child of Content by position; index must be a valid child index of Content,
        /// otherwise GetChild throws.
        /// </summary>
        public Transform GetItem(int index)
        {
            return Content.transform.GetChild(index);
        }
        protected override UniTask<bool> OnOpen(object context)
        {
            // A context that is not a TimeLimitGiftObj becomes null here, and InitSet then reads
            // it, so callers must pass the gift.
            var info = context as TimeLimitGiftObj;
            SaveGiftInfo(info);
            InitSet();
            return base.OnOpen(context);
        }

        public void Init()
        {
            // ItemEnabled fills each layout entry with the reward at the entry's index. Because
            // ItemCount equals the reward count, every index it receives stays inside RewardList.
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            ItemLayout.ItemCount = _curGift.RewardList.Count;
        }
        private async  UniTaskVoid ItemEnabled(TimeLimitGiftItem item, int index)
        {
            await item.Open(_curGift.RewardList[index]);
        }
        #endregion
        #region 界面逻辑

        private void InitSet()
        {
            Init();
            Info.text = string.IsNullOrEmpty(_curGift.Desc) ? "" : LocalizationUtils.GetLocalizedText(_curGift.Desc);
            // One-off gifts have no countdown: the special label replaces the time text and no
            // timer is attached.
            if (_curGift.GiftClass == TimeLimitGiftClass.OnceGift)
            {
                SpecialText.SetActive(true);
                TimeText.gameObject.SetActive(false);
            }
            else
            {
                SpecialText.SetActive(false);
                TimeText.gameObject.SetActive(true);
                TimeStart();
            }
            // Rebuilds after Init has set ItemCount, so the layout matches the current reward
            // list.
            ItemLayout.ForceRebuildItems();
        }
        private void SaveGiftInfo(TimeLimitGiftObj info)
        {
            _curGift = info;
        }
        #endregion
        /// <summary>
        /// Cancels the per-second SetTime calls before the base close runs.
        /// </summary>
        public override bool Close()
        {
            RemoveTimer();
            return base.Close();
        }
        #region 定时器
        private long _time;
        private Timer _timer;
        /// <summary>
        /// Fills the time text at once, then AttachTimer repeats SetTime every second.
        /// </summary>
        private void TimeStart()
        {
            SetTime();
            _timer = AttachTimer(1f, SetTime);
        }

        private void RemoveTimer()
        {
            if (_timer != null)
            {
                Timer.Cancel(_timer);
            }
        }

        private void SetTime()
        {
            var now = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Remaining time is duration minus elapsed server time, in the server stamp's units.
            // For example, ContinueTime 3600, StartTime 1000 and now 1600 give 3600 - 600 = 3000.
            _time = _curGift.ContinueTime - (now - _curGift.StartTime);
            // At zero or below, the text keeps its last shown value and the expiry path runs
            // instead.
            if (_time <= 0)
            {
                RefreshTimeEnd();
                return;
            }
            SetTimeText();
        }

        private void SetTimeText()
        {
            TimeText.text = TimeFormatUtils.TimeStampFormatCommon(_time);
        }

        private void RefreshTimeEnd()
        {
            RemoveTimer();
            // GiftTimeEnd carries a null context, so listeners cannot tell from the event which
            // gift expired.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GiftTimeEnd, null);
        }
        #endregion
    } // End Class
} // End Namespace
