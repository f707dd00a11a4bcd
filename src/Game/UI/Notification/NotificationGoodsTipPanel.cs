/*
 * Full-screen notification layer that shows short-lived key tips and goods-merge tips. Each tip
 * kind has its own queue of idle items and its own creation counter. An idle item is reused when
 * one is queued; otherwise a new one is created until five of that kind exist, after which further
 * tips of that kind are dropped. A shown item stays active for two seconds and then goes back to
 * its queue. Closing the panel recycles only the items sitting in the queues.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using System.Collections.Generic;
using UnityEngine;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;

namespace Hotfix.Game.UI.Notification
{
    [Asset(AssetPath.UIViewPath + "Notification/Prefabs/NotificationGoodsTipsPanel.prefab")]
    [UIView(Layer = "Notification", FullScreen = true, UseCustomRoot = false)]
    public class NotificationGoodsTipPanel : UIPanel
    {
        /// <summary>
        /// Idle key-tip items ready for reuse; items being shown are out of the queue until their
        /// delay ends.
        /// </summary>
        private readonly Queue<NotificationKeyTipsItem> _keyTipsItems = new Queue<NotificationKeyTipsItem>();
        private readonly Queue<NotificationGoodsTipsItem> _goodsTipsItems = new Queue<NotificationGoodsTipsItem>();

        /// <summary>
        /// Upper bound on created items per tip kind, counted by _keyCount and _goodsCount.
        /// </summary>
        private const int LimitCount = 5;
        private int _keyCount;
        private int _goodsCount;
        
        public async UniTask AddNotification(NotificationContext context)
        {
            // Contexts of any other type are ignored.
            switch (context)
            {
                case GoodsMergeTipsContext tips:
                    await AddGoodsMergeNotification(tips);
                    break;
                case KeyTipsContext tips:
                    await AddKeyNotification(tips);
                    break;
            }
        }

        private async UniTask AddKeyNotification(KeyTipsContext context)
        {
            if (context == null)
            {
                return;
            }
            NotificationKeyTipsItem item;
            if (_keyTipsItems != null && _keyTipsItems.Count > 0)
            {
                item = _keyTipsItems.Dequeue();
            }
            else
            {
                // When five key items already exist and all are showing, this tip is dropped
                // rather than queued.
                if (_keyCount >= LimitCount)
                {
                    return;
                }
                item = await CreateSubView<NotificationKeyTipsItem>(Transform);
                _keyCount++;
            }
            item.SetActive(true);
            // The wait is tied to the panel's destroy token, so destroying the panel cancels it
            // and the item is not re-queued.
            await UniTask.Delay(2000, false, PlayerLoopTiming.Update,
                GetDestroyCancellationToken());
            item?.SetActive(false);
            _keyTipsItems?.Enqueue(item);
        }

        private async UniTask AddGoodsMergeNotification(GoodsMergeTipsContext context)
        {
            if (context == null)
            {
                return;
            }
            NotificationGoodsTipsItem item;
            if (_goodsTipsItems != null && _goodsTipsItems.Count > 0)
            {
                item = _goodsTipsItems.Dequeue();
            }
            else
            {
                if (_goodsCount >= LimitCount)
                {
                    return;
                }
                item = await CreateSubView<NotificationGoodsTipsItem>(Transform);
                _goodsCount++;
            }
            // Content is filled in before the item is activated, so the item never appears with
            // stale text.
            await item.ShowGoodsMergeTips(context);
            item.SetActive(true);
            await UniTask.Delay(2000, false, PlayerLoopTiming.Update,
                GetDestroyCancellationToken());
            item?.SetActive(false);
            _goodsTipsItems?.Enqueue(item);
        }

        protected override bool OnClose()
        {
            base.OnClose();
            
            // Items still inside their two-second display are in no queue, so they are not
            // recycled by this loop.
            foreach (var item in _keyTipsItems)
            {
                item.Recycle();
            }
            _keyTipsItems.Clear();

            foreach (var item in _goodsTipsItems)
            {
                item.Recycle();
            }
            _goodsTipsItems.Clear();
            return true;
        }
    }
    /// <summary>
    /// Payload for a goods-merge tip: text before and after, and the merged goods id, all handed to
    /// the tip item's ShowGoodsMergeTips.
    /// </summary>
    public class GoodsMergeTipsContext : NotificationContext
    {
        public readonly string FrontPartTips;
        public readonly string BackPartTips;
        public readonly int MergeGoodsId;
        
        public GoodsMergeTipsContext(string frontPartTips, string backPartTips, int mergeGoodsId)
        {
            FrontPartTips = frontPartTips;
            BackPartTips = backPartTips;
            MergeGoodsId = mergeGoodsId;
        }
    }
    
}
