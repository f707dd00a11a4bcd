/*
 * Shows the details of one main task passed in as a TaskInfo: title, icon, progress, rewards, and
 * either a scrollable list of related goods or a text description. Opening runs the base open,
 * stores the task and starts filling the view without waiting. It then registers the find button
 * with the guide module under "TaskFindButton", and OnClose removes that registration. The find
 * button dispatches GameTaskFindClick with the task's seek target and type. It shares one flag
 * with the close button, so the close animation and Recycle happen only once.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Google.Protobuf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Manager;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Setting;
using Hotfix.Game.UI.Task.DailyTask;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using Object = UnityEngine.Object;
using EventIdDef = Game.Constant.EventIdDef;

namespace Hotfix.Game.UI.Task.MainTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskDialog.prefab")]
    [UIView("Dialog")]
    public class MainTaskDialog : UIPanel
    {
        #region Fields

        [Component("SafeArea/TextTitle")]
        public UIText TextTitle;

        [Component("SafeArea/ButtonFind")]
        public UIButton ButtonFind;

        [Component("SafeArea/Goods/TextCount")]
        public UIText TextCount;

        [Component("SafeArea/Goods/ImageGoods")]
        public UIImage ImageGoods;

        [Component("SafeArea/ImageDescriptionBG/TextDescription")]
        public UIText TextDescription;

        [GameObject("SafeArea/RewardsInfo/Rewards")]
        public GameObject Rewards;

        [GameObject("SafeArea/HorizontalScrollView")]
        public GameObject ScrollView;

        [GameObject("SafeArea/ImageDescriptionBG")]
        public GameObject Description;

        [SubView("SafeArea/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<MainTaskGoodsItem> Content;

        #endregion
        
        #region Lifecycle

        /// <summary>
        /// The base open completes before _data is set, and UpdateView is not awaited, so OnOpen
        /// returns before the rewards and the goods list are filled.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _data = (TaskInfo)context;
            UpdateView().Forget();
            RegisterGuideElement();
            return true;
        }
        
        private async UniTaskVoid UpdateView()
        {
            // An empty name gives an empty title instead of a localization lookup.
            TextTitle.text = string.IsNullOrEmpty(_data.Info.Name) ? "" : LocalizationUtils.GetLocalizedText(_data.Info.Name);
            View.GetModule<MainTaskModule>().SetMainTaskPhotoOffsetAndScale(ImageGoods.rectTransform,_data.Info.Id);
            var path = View.GetModule<DailyTaskModule>().GetPath(_data.Info.Icon);
            var sprite = LoadAsset<Sprite>(path);
            ImageGoods.sprite = sprite;
            // Progress reads as count over quantity; for example, 3 collected out of 10 gives
            // "3/10".
            TextCount.text = _data.Count + "/" + _data.Info.Quantity;
            // Rewards are awaited first, so the goods list or the description is only set up after
            // every reward item exists.
            await UpdateRewards();
            // JudgeCreateGoodsTask chooses between the goods scroll list and the description;
            // exactly one of the two is active.
            var isShowScroll = _mainTaskModule.JudgeCreateGoodsTask(_data.Info.Id);
            ScrollView.SetActive(isShowScroll);
            Description.SetActive(!isShowScroll);
            if (isShowScroll)
                InitLayoutGroup();
            else
                TextDescription.text = string.IsNullOrEmpty(_data.Info.Description) ? "" : LocalizationUtils.GetLocalizedText(_data.Info.Description);
        }

        private async UniTask UpdateRewards()
        {
            // One reward item is created for each positive amount, one after another in gold,
            // diamond, exp order. For example, Gold 100, Diamond 0 and Exp 20 create two items
            // showing 100 and 20.
            var isHasGold = _data.Info.Gold > 0;
            var isHasDiamond = _data.Info.Diamond > 0;
            var isHasExp = _data.Info.Exp > 0;
            if (isHasGold)
            {
                var item = await CreateSubView<MainTaskRewardItem>(Rewards.transform);
                item.SetData(ResourceType.Gold,_data.Info.Gold);
            }
            if (isHasDiamond)
            {
                var item = await CreateSubView<MainTaskRewardItem>(Rewards.transform);
                item.SetData(ResourceType.Diamond,_data.Info.Diamond);
            }
            if (isHasExp)
            {
                var item = await CreateSubView<MainTaskRewardItem>(Rewards.transform);
                item.SetData(ResourceType.Exp,_data.Info.Exp);
            }
        }

        private void InitLayoutGroup()
        {
            Content.SetItemEnabledAction(ItemEnabled);
            Content.SetItemDisabledAction(ItemDisabled);
            var photoAlbumModule = View.GetModule<PhotoAlbumModule>();
            // The goods ids come from the task's Condition and are kept for ItemEnabled to index
            // into.
            _goodsItemIds = photoAlbumModule.FindGoodsIdList(_data.Info.Condition);
            // When no list is found, the scroll view is left empty instead of failing.
            if (_goodsItemIds == null)
            {
                Content.ItemCount = 0;
                Content.ForceRebuildItems(false);
                return;
            }
            Content.ItemCount = _goodsItemIds.Count;
            Content.ForceRebuildItems(false);
        }
        private async UniTaskVoid ItemEnabled(MainTaskGoodsItem item, int index)
        {
            await item.Open(_goodsItemIds[index]);
        }
        private void ItemDisabled(MainTaskGoodsItem item, int index)
        {

        }
        #endregion        

        #region UI Event

        [ComponentEvent("SafeArea/ButtonFind", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnButtonFindClick()
        {
            // The shared flag and the null check stop a second click, or a click after the panel
            // is gone, from dispatching again or recycling twice.
            if (_isClickClose || GameObject == null)
            {
                return;
            }
            _isClickClose = true;
            var dailyTaskModule = View.GetModule<DailyTaskModule>();
            DailyTaskFindType findTaskType = new DailyTaskFindType
            {
                FindType = dailyTaskModule.SubSeekString(_data.Info.Seek),
                TaskType = _data.Info.Type
            };
            // The find request is dispatched before the close animation, so listeners act while
            // the dialog is still closing.
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.GameTaskFindClick,findTaskType);
            // The animation is tied to the panel's destroy token, so destroying the panel cancels
            // the wait.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        
        [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnCloseClick()
        {
            if (_isClickClose || GameObject == null)
            {
                return;
            }
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();

        }
        #endregion



        #region Self

        private void RegisterGuideElement()
        {
            var guideModule = View.GetModule<Game.Modules.Guide.GuideModule>();
            guideModule.RegisterElement("TaskFindButton", ButtonFind.transform);
        }

        private void UnRegisterGuideElement()
        {
            var guideModule = View.GetModule<Game.Modules.Guide.GuideModule>();
            guideModule.UnRegisterElement("TaskFindButton");
        }

        protected override bool OnClose()
        {
            UnRegisterGuideElement();
            return base.OnClose();
        }
        
        /// <summary>
        /// Set once a close starts and checked by both buttons.
        /// </summary>
        private bool _isClickClose;
        private readonly MainTaskModule _mainTaskModule = View.GetModule<MainTaskModule>();
        private TaskInfo _data;
        /// <summary>
        /// Goods ids shown in the scroll list; null when none were found for the condition.
        /// </summary>
        private List<int> _goodsItemIds;
        #endregion
    }
}
