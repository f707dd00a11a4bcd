/*
 * Draws one row of the daily task list from a TaskContext and handles its buttons. UpdateView maps
 * the task state to the visible controls and loads the frame and reward sprites. Receiving an
 * award marks the task in DailyTaskModule. For a normal row it then plays and credits the row's
 * reward. For the last row it collects every receivable task and flies the day's goods bubble to
 * the UI through dispatched events. The owner supplies two callbacks with SetHandler: one runs
 * after the go-to-finish event, the other after any award.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using GameApp = Game.GameApp;
using Action = System.Action;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.Task.DailyTask
{
    [Asset(@"Assets/Bundles/UI/UIView/Task/DailyTask/Prefabs/DailyTaskItem.prefab")]
    public class DailyTaskItem : UIItem
    {
        private const string CommonImageBgPath = "Assets/Bundles/UI/UIView/Task/DailyTask/Textures/MissionAwardFrame4-2.png";
        private const string AvailableImageBgPath= "Assets/Bundles/UI/UIView/Task/DailyTask/Textures/MissionAwardFrame4.png";
        private const string MissionButtonNoAds= "Assets/Bundles/UI/UIView/Task/DailyTask/Textures/MissionButton3-2.png";
        
        private TaskContext _data;
        /// <summary>
        /// Tap guards. UpdateView resets the receive and go-to-finish guards, while the ad guard is
        /// reset only when an ad fails.
        /// </summary>
        private bool _isRecvClick;
        private bool _isToFinishClick;
        private bool _isAdClick;
        /// <summary>
        /// Tasks of this Kind get no ad button and cannot be completed through an ad.
        /// </summary>
        private const int TaskClearType = 3;
        private Func<UniTaskVoid> _handle;
        private Action _update;

        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly DailyTaskModule _dailyTaskModule = GetModule<DailyTaskModule>();
        
        #region Path

        [GameObject("ButtonRecv")] public GameObject ButtonRecv;
        [GameObject("PanelToFinish")] public GameObject PanelToFinish;
        [GameObject("ImageFinish")] public GameObject ImageFinish;
        [GameObject("ImageBlock")] public GameObject ImageBlock;
        [Component("ImageBG")] public UIImage ImageBg;
        [GameObject("TaskInfo/RewardInfo/Info1")] public GameObject RewardInfo;
        [Component("TaskInfo/RewardInfo/Info1/TextTask")] public UIText TextTask;
        [GameObject("TaskInfo/RewardInfo/Info2")] public GameObject AllRewardInfo;
        [SubView("TaskInfo/RewardInfo/Info1/Reward/ImageReward")]public DailyTaskRewardItem ImageReward;
        [SubView("TaskInfo/DailyTaskCollectGoodsItem")] public DailyTaskCollectGoodsItem DailyTaskCollectGoodsItem;
        [Component("PanelToFinish/ButtonAd")] public UIButton ButtonAd;

        #endregion

        protected override async UniTask<bool> OnOpen(object context)
        {
            // The base open runs first, and the context must then be a TaskContext or the cast
            // throws.
            await base.OnOpen(context);
            _data = (TaskContext)context;
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            _isRecvClick = false;
            _isToFinishClick = false;
            var count = 0;
            var allCount = _data.TaskInfo.Info.Quantity;
            count = _data.TaskInfo.Count;
            
            // State 0 shows the block and finish images, 1 the receive button and 2 the to-finish
            // panel; any other value shows none of them.
            var isLimit = _data.TaskInfo.State == 0;
            var isCanRecv = _data.TaskInfo.State == 1;
            var isToFinish = _data.TaskInfo.State == 2;
            
            ButtonRecv.SetActive(isCanRecv);
            PanelToFinish.SetActive(isToFinish);
            ImageBlock.SetActive(isLimit);
            ImageFinish.SetActive(isLimit);

            // Receivable rows get the highlighted frame; every other state gets the common frame.
            var path = isCanRecv ? AvailableImageBgPath : CommonImageBgPath;
            var bgImage = await LoadAssetAsync<Sprite>(path);
            ImageBg.sprite = bgImage;

            // The last row shows the all-clear reward block instead of a single task's name and
            // reward.
            if (_data.IsLast)
            {
                RewardInfo.SetActive(false);
                AllRewardInfo.SetActive(true);
            }
            else
            {
                RewardInfo.SetActive(true);
                AllRewardInfo.SetActive(false);
                TextTask.text = string.IsNullOrEmpty(_data.TaskInfo.Info.Name) ? "" : LocalizationUtils.GetLocalizedText(_data.TaskInfo.Info.Name);
                // Every positive amount calls SetData on the same ImageReward, so the last
                // positive one in diamond, gold, exp order is the one it keeps.
                if (_data.TaskInfo.Info.Diamond > 0)
                {
                    await ImageReward.SetData(ResourceType.Diamond,_data.TaskInfo.Info.Diamond);
                }
                if (_data.TaskInfo.Info.Gold > 0)
                {
                    await ImageReward.SetData(ResourceType.Gold,_data.TaskInfo.Info.Gold);
                }
                if (_data.TaskInfo.Info.Exp > 0)
                {
                    await ImageReward.SetData(ResourceType.Exp,_data.TaskInfo.Info.Exp);
                }
            }
            DailyTaskCollectGoodsItem.SetData(_data.IsLast, count, allCount, _data.TaskInfo.State, _data.TaskInfo.Info);
            await DailyTaskCollectGoodsItem.UpdateView();


            // The ad button is hidden for clear-type tasks, or when the BasicAd function value is
            // 0.
            if (_data.TaskInfo.Info.Kind == TaskClearType ||
                FunctionUtils.GetIntValue(FunctionId.BasicAd) == 0)
            {
                ButtonAd.gameObject.SetActive(false);
            }
            else
            {
                ButtonAd.gameObject.SetActive(true);

                // Players who bought no-ads keep the ad button but see the no-ads button sprite.
                if (_playerModule.HasBuyNoAds(out _))
                {
                    var bg = ButtonAd.GetComponent<UIImage>();
                    var adImage = await LoadAssetAsync<Sprite>(MissionButtonNoAds);
                    bg.sprite = adImage;
                }
            }
        }

        private void ReceiveAward()
        {
            var info = _data.TaskInfo;
            // Sets this task to state 0, which UpdateView draws as finished, keeping its current
            // count.
            _dailyTaskModule.SetCurrentTasks(info.Info.Id, 0, info.Count);
            if (_data.IsLast)
            {
                // For the last row, every task still in state 1 is also set to state 0, and its id
                // is collected for the all-clear event.
                var list = _dailyTaskModule.GetCurrentList();

                var ids = new List<int>();
                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].State == 1)
                    {
                        _dailyTaskModule.SetCurrentTasks(list[i].Info.Id, 0, false);
                        ids.Add(list[i].Info.Id);
                    }
                }

                var curDay = _dailyTaskModule.GetCurrentDay();
                var dictionary = _dailyTaskModule.GetTaskDayConfig();
                // SubGoodsInfo splits the current day's Prop into a goods id and a count, and the
                // bubble gets that id repeated count times; for example, id 5 with count 3 gives
                // [5, 5, 5].
                var goodsId = _dailyTaskModule.SubGoodsInfo(dictionary[curDay].Prop, out var cnt);
                var ids1 = new List<int>();
                for (var i = 0; i < cnt; i++)
                {
                    ids1.Add(goodsId);
                }
                var bubble = GetModule<BubbleModule>();
                var _ = GetModule<SceneModule>();

                var transPos = _data.Root.position;
                // The bubble starts at the context's Root position; the -1 replaces the fly type
                // that InviteCodeDialog passes.
                var bubbleId = bubble.CreateBubbleToUI(ids1, transPos, -1);
                var goodsPath = GoodsUtils.GetGoodsResourcesPath(goodsId);
                var addEvent = new UIMaterialAddEventContext(Transform.position, transPos, goodsPath,
                    BubbleFromPart.Common);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventDefine.UIMaterialAdd, addEvent);
                bubble.ResetBubbleData(bubbleId, ids1);
                var dailyFinishContext =
                    new DailyTaskAllClearContext
                    {
                        Ids = ids, 
                        Item = DailyTaskCollectGoodsItem.TransformFind("/"),
                        Id = bubbleId
                    };
                // The all-clear event carries the cleared task ids, the collect-goods item's root
                // transform and the bubble id.
                Singleton<GameApp>.Instance().GetEventDispatcher()
                    .DispatchEvent(EventDefine.DailyTaskAllClear, dailyFinishContext);
            }
            else
            {
                // A normal row plays its reward effect with isAddGoods set, which also credits the
                // reward.
                ImageReward.PlayEffect(true);
            }

            // Lets the owner refresh after the task state has changed.
            _update?.Invoke();
        }

        [ComponentEvent("ButtonRecv")]
        public void OnRecvClick()
        {
            if (_isRecvClick)
            {
                return;
            }

            _isRecvClick = true;
            ReceiveAward();
        }

        [ComponentEvent("PanelToFinish/ButtonToFinish")]
        public void OnToFinishClick()
        {
            if (_isToFinishClick)
            {
                return;
            }

            _isToFinishClick = true;
            // DailyTaskModule parses the task's Seek string into the find type, which is sent with
            // the task type.
            var ctx = new DailyTaskFindType
            {
                TaskType = _data.TaskInfo.Info.Type,
                FindType = _dailyTaskModule.SubSeekString(_data.TaskInfo.Info.Seek)
            };
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventDefine.DailyTaskFindAddEvent, ctx);
            // The owner's handler is started without being awaited.
            _handle?.Invoke();
        }

        [ComponentEvent("PanelToFinish/ButtonAd")]
        public async UniTaskVoid OnButtonAd()
        {
            if (_isAdClick)
            {
                return;
            }
            
            // This check blocks ad completion for clear-type tasks even though their ad button is
            // hidden.
            if (_data.TaskInfo.Info.Kind == TaskClearType)
            {
                return;
            }

            _isAdClick = true;
            _playerModule.AdType = AdvertisingType.DailyTaskAd;
            var result = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());

            // ShowRewardedAd gives 0 on success; 2 shows the no-ad notice and any other value the
            // failure notice, and both failure paths re-enable the button.
            if (result != 0)
            {
                _isAdClick = false;
                if (result == 2)
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }
                return;
            }
           
            var id = _data.TaskInfo.Info.Id;
            // The award is granted only if DailyTaskModule accepts the completion.
            var succ = _dailyTaskModule.CompleteTask(id);
            if(!succ) return;
            ReceiveAward();


        }

        public void SetHandler(Func<UniTaskVoid> handle, Action update)
        {
            _handle = handle;
            _update = update;
        }
    }
}
