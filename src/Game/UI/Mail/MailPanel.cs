/*
 * Mail window: a virtualised list of MailItem rows beside a MailContentPanel. The number of rows
 * comes from the module's simple mail count, while full mails are fetched a page at a time as rows
 * get enabled. The selected mail is remembered by its mail Index, so after a rebuild the matching
 * row clicks itself again. Receive-all applies the returned drop locally (gold, diamond, no-ads
 * time, worker time, a bubble) and then reloads the list; delete-all also reloads. Bubbles created
 * here are sent to the scene when the panel closes.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Mail;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using vFrame.Core.Singletons;
using vFrame.UI;
using Event = Hotfix.Engine.Base.Components.EventAttribute;
using Google.Protobuf.Collections;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.Modules.Player;
using vFrame.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Game.UI.Mail
{
    [Asset(AssetPath.UIViewPath + "Mail/Prefabs/MailPanel.prefab")]
    [UIView(Layer = "Window", FullScreen = false, UseCustomRoot = false)]
    public class MailPanel : UIPanel
    {
        [SubView("SafeArea/PanelMail/MailList/ScrollMail/Viewport/Content")]
        public UILayoutGroupV2<MailItem> GroupMail;
        [GameObject("SafeArea/PanelMail/MailList/ScrollMail/Viewport/Content/MailItem")]
        public GameObject MailPrototype;
        [GameObject("SafeArea/PanelMail/MailList/ScrollMail/Viewport/Content/Loading")]
        public GameObject MailLoading;
        [GameObject("SafeArea/PanelMail/MailList")]
        public GameObject MailList;
        [SubView("SafeArea/PanelMail/MailContent")]
        public MailContentPanel ContentPanel;
        [Component("SafeArea/PanelMail/MailList")]
        public UIButton ButtonMailList;
        [Component("BubblePos")]
        public Transform BubblePos;
        [Component("EffectPos")]
        public Transform EffectPos;
        
        private readonly MailModule _mailModule = GetModule<MailModule>();
        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        /// <summary>
        /// Ids of bubbles created by receive-all. A UI bubble click on any of them closes the
        /// panel, and CloseSelf moves each one to the scene.
        /// </summary>
        private List<ulong> _bubbleIdList = new List<ulong>();
        /// <summary>
        /// Mail Index field (not the row position) of the selected mail; -1 means nothing is
        /// selected.
        /// </summary>
        private int _oldMailIndex = -1;
        private MailItem _oldSelected = null;

        /// <summary>
        /// Guards CloseSelf so overlapping close triggers run it only once.
        /// </summary>
        private bool _isClickClose;

        /// <summary>
        /// Callbacks and prototypes are wired before ResetUI, because ResetUI can rebuild the rows
        /// straight away.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            GroupMail.SetItemEnabledAction(OnMailItemEnabled);
            GroupMail.SetItemPrototype(MailPrototype);
            GroupMail.SetLoadingItemPrototype(MailLoading);
            ContentPanel.SetOnCloseClickListener(OnButtonCloseClick);
            ResetUI();
            return await base.OnOpen(context);
        }

        private void ResetUI()
        {
            // With no mails, the empty view is shown and the list is not rebuilt.
            if (_mailModule.GetSimpleMailCount() <= 0)
            {
                ShowEmptyMail();
                return;
            }
            ShowSelectedMail();
            ResetMailList();
        }

        private async UniTask InitMail()
        {
            await _mailModule.InitMailList();
            // The panel can be destroyed while the list request is awaited; in that case the UI is
            // left alone.
            if (GameObject == null)
            {
                return;
            }
            ResetUI();
        }

        private void ShowEmptyMail()
        {
            ButtonMailList.Selected = false;
            MailList.SetActive(false);
            ContentPanel.ShowEmptyMail();
        }

        private void ShowSelectedMail()
        {
            MailList.SetActive(true);
            ButtonMailList.Selected = true;
            ContentPanel.ShowSelectedMail();
        }

        private void ResetMailList()
        {
            var mailCount = _mailModule.GetSimpleMailCount();
            if (mailCount == 0)
            {
                _oldMailIndex = -1;
                _oldSelected = null;
                GroupMail.ClearItems();
                ShowEmptyMail();
                return;
            }
            // The row count is set before the forced rebuild, so the group rebuilds against the
            // new total.
            GroupMail.ItemCount = mailCount;
            GroupMail.ForceRebuildItems();
        }

        /// <summary>
        /// Returning false leaves the row unopened. An index past the simple count is rejected. An
        /// index past the loaded mails first requests the next page; for example, with 20 loaded
        /// out of 35, enabling index 20 loads a page before opening the row.
        /// </summary>
        private async UniTask<bool> OnMailItemEnabled(MailItem item, int index)
        {
            if (index >= _mailModule.GetSimpleMailCount())
            {
                return false;
            }

            if (index >= _mailModule.GetMailCount())
            {
                var loadResponse = await _mailModule.LoadingNextPageMail();
                // After the await the panel or row may be gone, or the load may have failed; in
                // each case the row is not opened.
                if (GameObject == null || item == null || !loadResponse.Ok)
                {
                    return false;
                }
            }

            if (!await item.Open(index))
            {
                return false;
            }
            item.SetOnClickListener(OnMailItemClick);
            
            // Restores the previous selection when the rebuilt row holds the same mail Index,
            // which also refreshes the content panel through OnClick.
            if (_oldMailIndex != -1 && _oldMailIndex == _mailModule.GetMail(index).Index)
            {
                await item.OnClick();
            }
            return true;
        }

        private async UniTask OnMailItemClick(MailItem item, int index)
        {
            // Only one row looks selected at a time; the previous row is switched back to normal
            // first.
            if (_oldSelected != null)
            {
                _oldSelected.ChangeSelected(false);
            }

            _oldSelected = item;
            _oldMailIndex = _mailModule.GetMail(index).Index;
            await ContentPanel.ShowMail(index);
        }

        [Event(EventIdDef.OnUiBubbleClick)]
        public async UniTaskVoid OnUiBubbleClick(IEvent e)
        {
            var context = e.GetContext();
            // Reacts only to bubbles created by this panel, and closes the window.
            if(context is ulong id && _bubbleIdList.Contains(id))
            {
                await CloseSelf();
            }
        }

        [ComponentEvent("SafeArea/PanelMail/MailList/ButtonDelete", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonDeleteClick()
        {
            // With no mails, a failure notification is shown and no request is sent.
            if (_mailModule.GetSimpleMailCount() == 0)
            {
                Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_MAIL_DELETED_FAIL");
                return;
            }
            if (await _mailModule.DeletedAllMail())
            {
                if (GameObject != null)
                {
                    // Deleting resets the list through the same reload path that receive-all uses.
                    await InitMail();
                }               
            }
        }

        [ComponentEvent("SafeArea/PanelMail/MailList/ButtonReceive", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonReceiveClick()
        {
            if (_mailModule.GetSimpleMailCount() == 0)
            {
                Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_MAIL_RECEIVE_FAIL");
                return;
            }
            // A null drop means no drop came back from the module, so nothing is applied.
            var drop = await _mailModule.ReceiveAllMail();
            if (drop == null || GameObject == null)
            {
                return;
            }
            var bubble = drop.Bubble;
            // Set only when a bubble with ids is created, and used below to fly that bubble's
            // first item icon.
            var needFlyMaterial = false;
            var bubblePosition = BubblePos.position;
            if (bubble != null)
            {
                if (bubble.Ids?.Count > 0)
                {
                    _bubbleIdList.Add(_bubbleModule.CreateBubbleToUI(bubble, bubblePosition, 1008));
                    needFlyMaterial = true;
                }
            }
            // Resources are read by numeric key; a missing key leaves the value 0, so its branch
            // below is skipped.
            drop.Resources.TryGetValue(2, out var gold);
            drop.Resources.TryGetValue(1, out var diamond);
            drop.Resources.TryGetValue(10, out var noAds);
            drop.Resources.TryGetValue(11, out var worker);
            var eventContext = new UIPlayEffectEventContext(EffectPos.position);
            if (gold > 0)
            {
                eventContext.ResourcesContexts.Add(new ResourcesContext(ResourceType.Gold, gold));
                _playerModule.AddPlayerResources(ResourceType.Gold, gold, 800);
            }

            if (diamond > 0)
            {
                eventContext.ResourcesContexts.Add(new ResourcesContext(ResourceType.Diamond, diamond));
                _playerModule.AddPlayerResources(ResourceType.Diamond, diamond, 800);
            }

            if (noAds > 0)
            {
                // The no-ads amount is counted in days and converted through Const.Day before it
                // is added.
                _playerModule.AddNoAdsTime(noAds*Const.Day);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.GoldExchangeNoAds);
            }

            if (worker > 0)
            {
                var sceneModule = GetModule<SceneModule>();
                // An existing purchased worker has its expiry pushed back by the given number of
                // days. Otherwise a new worker is added that expires that many days after the game
                // server's current stamp.
                if (sceneModule.CurrentScene.ContainsBuyWorker(out var expireTime))
                {
                    sceneModule.SetWorkerExpireTime(expireTime + worker*Const.Day);
                }
                else
                {
                    var stamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
                    sceneModule.AddWorker(stamp + worker*Const.Day);
                }
            }
            
            if (needFlyMaterial)
            {
                // Only the icon of the first bubble id flies, whatever the number of ids.
                if (bubble?.Ids != null)
                {
                    var context = new UIMaterialAddEventContext(EffectPos.position, bubblePosition, GoodsUtils.GetGoodsResourcesPath(bubble.Ids[0]), BubbleFromPart.Common);
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.BoardUIMaterialAdd, context);
                }
            }
            
            // Dispatched even when no gold or diamond was added, in which case its resource list
            // is empty.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(GameEvent.PlayUIDropEffect, eventContext);
            // Reloads the list so rows and content reflect the claimed state.
            await InitMail();
        }

        [ComponentEvent("/", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            await CloseSelf();
        }

        /// <summary>
        /// The flag is set before the close animation is awaited, so a second call during the
        /// animation returns early. The id list is replaced so each bubble is moved to the scene
        /// only once. The panel is recycled after the animation finishes.
        /// </summary>
        private async UniTask CloseSelf()
        {
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            foreach (var bubbleId in _bubbleIdList)
            {
                _bubbleModule.MoveBubbleToScene(bubbleId);
            }

            _bubbleIdList = new List<ulong>();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
