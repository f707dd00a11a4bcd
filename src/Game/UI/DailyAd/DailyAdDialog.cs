/*
 * Shows a list of daily ad entries with a countdown to the next daily update and collects their
 * rewards into one bubble. On open it asks the module for a daily refresh, reads the sorted
 * entries, binds list items through an enable callback, and starts a timer that redraws the
 * countdown. When an ad completes, the reward creates a bubble or is merged into the existing one,
 * and a material-add event is dispatched. Closing by button or by a click on that bubble runs
 * once: it sends the bubble to the scene, plays an exit animation, waits a second, then recycles.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.DailyAd
{
    [Asset(Constant.AssetPathUI + "UIView/DailyAd/Prefabs/DailyAdDialog.prefab")]
    [UIView("Dialog", false, false)]
    public class DailyAdDialog : UIPanel
    {
        /// <summary>
        /// Both modules are fetched by field initializers, so they are resolved when the dialog
        /// instance is constructed rather than on each open.
        /// </summary>
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly DailyAdModule _dailyAdModule = View.GetModule<DailyAdModule>();
        /// <summary>
        /// Makes CloseSelf run only once when the close buttons and the bubble click fire together
        /// or repeatedly.
        /// </summary>
        private bool _isClose;

        /// <summary>
        /// Zero means no reward bubble exists yet; the first completed ad sets it, and later
        /// rewards reuse the same bubble.
        /// </summary>
        private ulong _bubbleId;

        private Timer _timer;

        [Component("SafeArea/Time/TextTime1")]
        public UIText TextTime;

        [Component("SafeArea/BubblePos")]
        public Transform BubblePos;

        [GameObject("SafeArea/VerticalScrollView")]
        public GameObject ScrollView;

        [SubView("SafeArea/VerticalScrollView/Viewport/Content")]
        public UILayoutGroup<DailyAdItem> Content;

        private List<DailyAdData> _datas;

        protected override UniTask<bool> OnOpen(object context)
        {
            // Called before the data is read, so any daily refresh it performs is reflected in the
            // list.
            _dailyAdModule.TryDailyUpdate();
            _datas = _dailyAdModule.GetSortedDailyAdData();
            InitLayoutGroup();
            CreateTimer();
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            RemoveTimer();
            return base.OnClose();
        }

        private void InitLayoutGroup()
        {
            // The callback is set before the count and the rebuild so items enabled by the rebuild
            // get bound through it.
            Content.SetItemEnabledAction(ItemEnabled);
            Content.ItemCount = _datas.Count;
            Content.ForceRebuildItems();
        }

        /// <summary>
        /// Reads _datas at enable time by index, so replacing _datas and rebuilding rebinds every
        /// visible item to the new order.
        /// </summary>
        private async UniTaskVoid ItemEnabled(DailyAdItem item, int index)
        {
            await item.Open(_datas[index]);
        }

        private async UniTaskVoid CloseSelf()
        {
            if (_isClose) return;
            _isClose = true;
            // The bubble is moved to the scene only if a reward was collected while the dialog was
            // open.
            if (_bubbleId != 0)
            {
                View.GetModule<BubbleModule>().MoveBubbleToScene(_bubbleId);
            }
            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi");
            // The 1000 ms wait gives the exit animation time to play before the panel is recycled.
            await UniTask.Delay(1000);
            Recycle();
        }

        /// <summary>
        /// The root Button and the close button both route to the same guarded close.
        /// </summary>
        [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            CloseSelf().Forget();
        }
        
        [Event(EventIdDef.OnUiBubbleClick)]
        public void OnUiBubbleClick(IEvent e)
        {
            var id = e.GetContext();
            // Events whose context is not a ulong are ignored, and only a click on this dialog's
            // own bubble closes it.
            if (id is not ulong cid) return;
            if (cid != _bubbleId) return;
            CloseSelf().Forget();
        }

        [Event(EventIdDef.AdProgressUpdated)]
        public void OnAdProgressUpdated(IEvent e)
        {
            // The list is re-read and rebuilt in full because both the count and the sort order
            // can change after progress.
            _datas = _dailyAdModule.GetSortedDailyAdData();
            Content.ItemCount = _datas.Count;
            Content.ForceRebuildItems();
        }

        [Event(EventIdDef.AdCompleted)]
        public void OnAdCompleted(IEvent e)
        {
            var adData = e.GetContext() as DailyAdData;
            // The event context is expected to be the completed DailyAdData.
            var goodsDrop = adData!.GetReward();
            var startPosition = BubblePos.transform.position;
            // The first reward creates the bubble at BubblePos; any later reward is appended to
            // that bubble's drop ids instead.
            if (_bubbleId == 0)
            {
                //获奖动画
                _bubbleId = _bubbleModule.CreateBubbleToUI(goodsDrop, startPosition, 1008);
            }
            else
            {
                // Merges by taking the bubble's current drop ids, adding the new ones, and
                // resetting the bubble with the combined list.
                var ids = _bubbleModule.GetBubbleData(_bubbleId)!.GoodsDrop.GetGoodsDropIds();
                ids.AddRange(goodsDrop);
                _bubbleModule.ResetBubbleData(_bubbleId, ids);
            }

            // The event carries the dialog position as the source, BubblePos as the target, the
            // reward goods id, and DailyAd as the origin.
            var ctx = new UIMaterialAddEventContext(Transform.position, BubblePos.position, adData.RewardGoodsId,
                BubbleFromPart.DailyAd);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIMaterialAdd, ctx);
        }
        #region Timer

        private void CreateTimer()
        {
            // Run once right away so the countdown text is filled before the timer's first
            // callback.
            UpdateTimer();
            _timer = AttachTimer(1, UpdateTimer, null, true);
        }

        private void UpdateTimer()
        {
            var networkManager = HotfixApp.Instance().GetNetworkManager();
            var gameServerStamp = networkManager.GetGameServerStamp();
            // Seconds left until the update stamp plus one day; with update stamp 0 and server
            // stamp 1000 this gives 86400 - 1000 = 85400.
            var endStamp = networkManager.GetGameServerUpdateStamp() + 24 * 3600 - gameServerStamp;
            Logger.Debug(LogTagDef.View, $"UpdateTimer stamp {endStamp}");
            // A result of a full day or more means the update stamp is at or after the current
            // server time; then DailyUpdate is called.
            if (endStamp >= 24 * 3600)
            {
                _dailyAdModule.DailyUpdate();
            }

            // Negative values are clamped; server stamp 90000 with update stamp 0 gives -3600,
            // shown as 0.
            endStamp = Math.Max(endStamp, 0);
            TextTime.text = TimeFormatUtils.TimeStampFormatCommon(endStamp);
        }

        private void RemoveTimer()
        {
            // Null-safe and cleared afterwards, so closing without an open timer or closing twice
            // does nothing.
            _timer?.Cancel();
            _timer = null;
        }

        #endregion
    }
}
