/*
 * Drives the title window: a scrolling list of titles, a detail area for the selected title with
 * its icon, reward items and activation conditions, and buttons to activate, wear or stop wearing
 * it. OnOpen sets the list size. The first enabled page item whose index equals _selectedIndex is
 * clicked automatically, which loads that title through ResetUI. Activation grants rewards through
 * one shared bubble plus per-item effects, and that bubble is moved to the scene when the window
 * closes. ResetUiState recomputes which button shows from TitleModule after activate, wear and
 * cancel-wear.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.ViceIsland;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Dialog;
using Hotfix.Game.UI.Setting;
using UnityEngine;
using UnityEngine.UI;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Bubble;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using vFrame.UI;
using GameApp = Game.GameApp;
using PathUtils = Game.Utils.PathUtils;

namespace Hotfix.Game.UI.Title
{
    [UIView("Window")]
    [Asset("Assets/Bundles/UI/UIView/Title/Prefabs/TitlePanel.prefab")]
    public class TitlePanel : UIPanel
    {
        #region ConstString

        private const string DefaultTitleIcon = "CopyLevel1.png";
        private const string BtnScaleAni = "TuBiaoSuoFang";
        private const string ViceIslandIconDir = "Assets/Bundles/UI/UICommon/ViceIsland/";
        private const string NotActivatedMaterialPath = "Assets/Bundles/UI/UIView/Title/Materials/NotActivated.mat";

        #endregion

        #region ParseContext

        [GameObject("SafeArea/ImageCondition/Conditions/ImageAdd${range}", 0, 1)]
        public List<GameObject> AddObjs;

        [GameObject("SafeArea/ImageCondition/ButtonActivate")]
        public GameObject ActivateObj;

        [GameObject("SafeArea/ImageCondition/ButtonWear")]
        public GameObject WearObj;

        [GameObject("SafeArea/ImageCondition/ButtonCancelWear")]
        public GameObject CancelWearObj;

        [GameObject("SafeArea/ImageCondition/ButtonUnActivate")]
        public GameObject UnActivateObj;

        [GameObject("SafeArea/ImageRewardBG/EFF_TouXianMing1")]
        public GameObject TitleEffA;

        [GameObject("SafeArea/ImageRewardBG/EFF_TouXianMing2")]
        public GameObject TitleEffB;

        [Component("SafeArea/ImageRewardBG/TextTitle")]
        public UIText TextTitle;

        [Component("SafeArea/ImageRewardBG/ImageTitle")]
        public UIImage ImageTitle;

        [Component("SafeArea/ImageRewardBG/ImageTitle/ImageTitle_Glow")]
        public UIImage ImageTitleGlow;

        [Component("SafeArea/ImageRewardBG/ImageTitle/ImageTitle_Glow1")]
        public UIImage ImageTitleGlowA;

        [Component("SafeArea/ImageRewardBG/ImageTitle/ImageTitle_Glow2")]
        public UIImage ImageTitleGlowB;

        [Component("SafeArea/ImageRewardBG")]
        public Animation ImageRewardAni;

        [Component("SafeArea/ImageRewardBG/ImageTitle")]
        public Animation ImageTitleAni;

        [Component("SafeArea/ImageCondition/ButtonWear")]
        public Animation ButtonWearAni;

        [Component("SafeArea/ImageCondition/ButtonCancelWear")]
        public Animation ButtonCancelWearAni;

        [Component("SafeArea/BubblePos")]
        public Transform BubblePos;

        [Component("SafeArea/RewardPos")]
        public Transform RewardPos;

        [SubView("SafeArea/ImageBG/ScrollView/Viewport/Content")]
        public UILayoutGroup<TitlePageItem> PageGroup;

        [SubView("SafeArea/ImageCondition/Conditions/ConditionItem${range}", 1, 3)]
        public List<TitleConditionItem> ConditionItems;

        [SubView("SafeArea/ImageRewardBG/ScrollView/Viewport/Content")]
        public UILayoutGroup<TitleRewardItem> ItemGroup;

        #endregion

        #region Modules

        private static readonly ThemeModule ThemeModule = GetModule<ThemeModule>();
        private static readonly TitleModule TitleModule = GetModule<TitleModule>();
        private static readonly PlayerModule PlayerModule = GetModule<PlayerModule>();
        private static readonly BubbleModule BubbleModule = GetModule<BubbleModule>();

        #endregion

        /// <summary>
        /// Index of the title shown in the detail area; it starts at 0, so the first list item
        /// opens selected.
        /// </summary>
        private int _selectedIndex;
        private bool _isClickClose;
        /// <summary>
        /// 0 means no reward bubble exists yet; the first activation with goods sets it, and later
        /// activations reuse it until close.
        /// </summary>
        private ulong _bubbleIndex;
        private string _activate;
        private Material _notActivatedMaterial;
        private TitleContext _titleContext;
        /// <summary>
        /// The page item currently marked selected, so that the next click can clear it.
        /// </summary>
        private TitlePageItem _oldPageItem;

        protected override UniTask<bool> OnOpen(object context)
        {
            _activate = LocalizationUtils.GetLocalizedText("ID_ACTIVATE");
            _notActivatedMaterial = this.LoadAsset<Material>(NotActivatedMaterialPath);
            // OnItemEnabled and OnItemDisabled keep _showRewardItems equal to the reward items
            // currently enabled.
            ItemGroup.SetItemEnabledAction(OnItemEnabled);
            ItemGroup.SetItemDisabledAction(OnItemDisabled);
            // Set before ForceRebuildItems below, which enables the page items and so runs
            // OnPageItemEnabled; that callback opens each item and auto-selects the one at
            // _selectedIndex.
            PageGroup.SetItemEnabledAction(OnPageItemEnabled);
            PageGroup.ItemCount = TitleModule.GetTitleContextCount();
            PageGroup.ForceRebuildItems();
            return base.OnOpen(context);
        }

        private async UniTask ResetUI(TitleContext titleContext)
        {
            // Must be set before the rebuild below, because OnItemEnabled opens each reward item
            // with _titleContext.
            _titleContext = titleContext;
            TextTitle.text = LocalizationUtils.GetLocalizedText(titleContext.Name);
            ItemGroup.ItemCount = _titleContext.ItemContexts.Count;
            ItemGroup.ForceRebuildItems();
            // Runs before the awaits, so the buttons already match the new title while the sprites
            // are still loading.
            ResetUiState();
            await SetTitleImage();
            await ResetCondition();
        }

        private async UniTask SetTitleImage()
        {
            // IconPath is relative to ViceIslandIconDir; the one loaded sprite is shared by the
            // title image and its three glow layers.
            var sprite = await this.LoadAssetAsync<Sprite>(PathUtils.Combine(ViceIslandIconDir, _titleContext.IconPath));
            ImageTitle.sprite = sprite;
            ImageTitleGlow.sprite = sprite;
            ImageTitleGlowA.sprite = sprite;
            ImageTitleGlowB.sprite = sprite;
        }

        private void ResetUiState()
        {
            bool isActivate = TitleModule.IsTitleActivate(_titleContext.Number);
            bool isUnlock = TitleModule.IsTitleUnlocked(_titleContext);
            bool isWear = _titleContext.Number == TitleModule.WearTitleNumber;
            // The four buttons exclude each other. Activated and worn shows cancel-wear; activated
            // and not worn shows wear. Not activated but unlocked shows activate; not activated
            // and locked shows the unactivated button.
            ActivateObj.SetActive(!isActivate && isUnlock);
            WearObj.SetActive(isActivate && !isWear);
            CancelWearObj.SetActive(isActivate && isWear);
            UnActivateObj.SetActive(!isActivate && !isUnlock);
            // The worn title leaves its effects and glow as they are; any other title has them
            // hidden here, and the wear click turns the effects back on.
            if (isWear)
            {
                return;
            }

            TitleEffA.SetActive(false);
            TitleEffB.SetActive(false);
            ImageTitleGlow.gameObject.SetActive(false);
        }

        private async UniTask ResetCondition()
        {
            int conditionCount = _titleContext.ConditionIds.Count;
            // The two plus signs sit between condition slots: with 2 conditions AddObjs[0] shows
            // and AddObjs[1] hides, and with 3 both show.
            AddObjs[0].SetActive(conditionCount > 1);
            AddObjs[1].SetActive(conditionCount > 2);
            for (int i = 0; i < ConditionItems.Count; i++)
            {
                var item = ConditionItems[i];
                // Slots past the condition count are hidden, and conditions beyond the slot count
                // are not shown.
                bool active = i < conditionCount;
                item.SetActive(active);
                if (active)
                {
                    var themeContext = ThemeModule.GetThemeContext(_titleContext.ConditionIds[i]);
                    // Each slot awaits its icon load before the next one starts. A theme that is
                    // not unlocked gets the not-activated material, which also puts its text in a
                    // colour tag. The text is the localized activate word followed by the theme
                    // name.
                    await item.ResetCondition(
                        PathUtils.Combine(ViceIslandIconDir, themeContext.IconPath),
                        $"{_activate} {LocalizationUtils.GetLocalizedText(themeContext.Name)}",
                        themeContext.IsUnlocked ? null : _notActivatedMaterial);
                }
            }
        }

        /// <summary>
        /// 转移奖励资源
        /// </summary>
        private void PlayRewardEffect(int flyGoodsId, int gold, int power, int diamond)
        {
            // Builds one effect event at RewardPos with every positive leftover amount, and each
            // amount is also added to the player here, so amounts already granted by reward items
            // must have been subtracted before this call.
            var context = new UIPlayEffectEventContext(RewardPos.position);
            if (gold > 0)
            {
                context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Gold, gold));
                PlayerModule.AddPlayerResources(ResourceType.Gold, gold, 800);
            }

            if (power > 0)
            {
                context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Power, power));
                PlayerModule.AddPlayerResources(ResourceType.Power, power, 800);
            }
            
            if (diamond > 0)
            {
                context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Diamond, diamond));
                PlayerModule.AddPlayerResources(ResourceType.Diamond, diamond, 800);
            }

            // -1 means there are no goods to fly; otherwise one goods icon flies from RewardPos to
            // BubblePos.
            if (flyGoodsId != -1)
            {
                var goodsContext = new UIMaterialAddEventContext(RewardPos.position, BubblePos.position,
                    GoodsUtils.GetGoodsResourcesPath(flyGoodsId), BubbleFromPart.Common);
                GameApp.Instance().GetEventDispatcher()
                    .DispatchEvent(EventIdDef.UIMaterialAdd, goodsContext);
            }

            // The effect event is dispatched even when all three amounts are zero and its resource
            // list is empty.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, context);
        }

        /// <summary>
        /// 接收激活奖励
        /// </summary>
        private void ReceiveActivateReward()
        {
            // 飞气泡物品
            var list = TitleModule.ParseReward(_titleContext.Rewards, out var diamond, out int gold, out var power);
            // list.Count > 0 decides whether a goods icon should fly, and a hero reward item can
            // clear this flag below.
            bool needFlyGoods = list.Count > 0;
            var bubblePos = BubblePos.position;
            if (needFlyGoods)
            {
                // The goods go into a single bubble: the first activation creates it, and later
                // ones append to its drop ids and reset it, so one bubble collects every
                // activation until close.
                if (_bubbleIndex == 0)
                {
                    _bubbleIndex = BubbleModule.CreateBubbleToUI(list, bubblePos, 1008);
                }
                else
                {
                    var goodsIds = BubbleModule.GetBubbleData(_bubbleIndex).GoodsDrop.GetGoodsDropIds();
                    goodsIds.AddRange(list);
                    BubbleModule.ResetBubbleData(_bubbleIndex, goodsIds);
                }
            }

            // 飞奖励英雄
            foreach (var rewardItem in _showRewardItems)
            {
                // Each enabled reward item grants its own share from its own position. Hero items
                // fly their hero and clear needFlyGoods, and resource items subtract their value
                // from gold, power or diamond. For example, 150 gold in total with one visible
                // 100-gold item leaves 50 for PlayRewardEffect.
                rewardItem.PlayEffect(bubblePos, ref needFlyGoods, ref gold, ref power, ref diamond);
            }

            // 飞资源
            PlayRewardEffect(needFlyGoods ? list[0] : -1, gold, power, diamond);
        }

        private void PlayActivateAni()
        {
            // Indexes ConditionItems directly, so the title's condition count must not exceed the
            // number of condition items.
            int conditionCount = _titleContext.ConditionIds.Count;
            for (int i = 0; i < conditionCount; i++)
            {
                ConditionItems[i].PlayActivateAni();
            }
        }

        #region Callback

        /// <summary>
        /// Reward item事件
        /// </summary>
        private readonly List<TitleRewardItem> _showRewardItems = new List<TitleRewardItem>();

        private async UniTaskVoid OnItemEnabled(TitleRewardItem itemIcon, int index)
        {
            // Added before the awaits, so an item counts as shown as soon as the layout group
            // enables it.
            _showRewardItems.Add(itemIcon);
            await itemIcon.Open(_titleContext);
            await itemIcon.ResetUI(index);
        }

        private void OnItemDisabled(TitleRewardItem itemIcon, int index)
        {
            _showRewardItems.Remove(itemIcon);
        }

        /// <summary>
        /// Page item事件
        /// </summary>
        private async UniTaskVoid OnPageItemEnabled(TitlePageItem pageItem, int index)
        {
            // Open returns false for a context that is not an int, and such an item gets no click
            // listener.
            if (!await pageItem.Open(index))
            {
                Debug.LogError("TitlePanel OnPageItemEnabled cannot open item!");
                return;
            }

            pageItem.SetOnClickListener(OnPageItemClick);
            // Auto-selects the stored index when its item is enabled, which loads the first title
            // on open; the IsSelected check stops an already selected item from reloading when it
            // is enabled again.
            if (index == _selectedIndex && !pageItem.IsSelected())
            {
                await OnPageItemClick(pageItem, index);
            }
        }

        private async UniTask OnPageItemClick(TitlePageItem pageItem, int index)
        {
            // Selection moves before ResetUI awaits, so a second tap on the same item is already
            // ignored by its own Selected check.
            _oldPageItem?.SetSelected(false);
            pageItem.SetSelected(true);
            _selectedIndex = index;
            _oldPageItem = pageItem;
            await ResetUI(TitleModule.GetTitleContext(index));
        }

        /// <summary>
        /// 激活称号
        /// </summary>
        [ComponentEvent("SafeArea/ImageCondition/ButtonActivate", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnActivateClick()
        {
            // ActivateTitle reports success; on failure only the buttons are refreshed.
            bool isActivate = TitleModule.ActivateTitle(_titleContext);
            if (isActivate)
            {
                PlayActivateAni();
                // Rewards are granted before the tip dialog is awaited, while _showRewardItems
                // still holds the items from before the rebuild.
                ReceiveActivateReward();
                var tipDialog = await CreateTopView<TipDialog>(GetDestroyCancellationToken(),
                    (object)LocalizationUtils.GetLocalizedText("ID_TITLE_ACTIVATE_TIP", TextTitle.text));
                tipDialog.PlayTitleActivateAni();
                // Rebuilding reopens the reward items, so ResetUI sees the title as activated and
                // shows them grayed with the received mark.
                ItemGroup.ForceRebuildItems();
            }

            ResetUiState();
            if (!isActivate)
            {
                return;
            }

            // The wear button that ResetUiState shows gets its scale animation only after a
            // successful activation.
            ButtonWearAni.Reset();
            ButtonWearAni.Play(BtnScaleAni);
        }

        /// <summary>
        /// 激活条件未解锁
        /// </summary>
        [ComponentEvent("SafeArea/ImageCondition/ButtonUnActivate", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnUnActivateClick()
        {
            await CreateTopView<TipDialog>(GetDestroyCancellationToken(),
                (object)LocalizationUtils.GetLocalizedText("ID_TITLE_UNACTIVATED_TIP"));
        }

        /// <summary>
        /// 佩戴
        /// </summary>
        [ComponentEvent("SafeArea/ImageCondition/ButtonWear", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnWearClick()
        {
            // Wearing this title makes ResetUiState swap to the cancel-wear button and leave the
            // title effects alone.
            TitleModule.SetWearTitle(_titleContext.Number);
            ResetUiState();
            var tipDialog = await CreateTopView<TipDialog>(GetDestroyCancellationToken(),
                (object)LocalizationUtils.GetLocalizedText("ID_TITLE_WEAR_TIP", TextTitle.text));
            tipDialog.PlayTitleWearAni();
            // 佩戴动画
            ImageRewardAni.Reset();
            ImageTitleAni.Reset();
            ButtonCancelWearAni.Reset();
            ImageRewardAni.Play("TouXianChengHao");
            ImageTitleAni.Play("TouXianChengHao1");
            ButtonCancelWearAni.Play(BtnScaleAni);
            TitleEffA.SetActive(true);
            TitleEffB.SetActive(true);
        }

        /// <summary>
        /// 取消佩戴
        /// </summary>
        [ComponentEvent("SafeArea/ImageCondition/ButtonCancelWear", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public void OnBtnCancelWearClick()
        {
            // -1 is stored as the worn number, so ResetUiState no longer treats this title as
            // worn: it shows the wear button and hides the title effects and glow.
            TitleModule.SetWearTitle(-1);
            ButtonWearAni.Reset();
            ButtonWearAni.Play(BtnScaleAni);
            ResetUiState();
        }

        /// <summary>
        /// 显示称号介绍
        /// </summary>
        [ComponentEvent("SafeArea/ImageRewardBG/ButtonHelp", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnHelpClick()
        {
            var dialogContext = new DialogContext(
                LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS"),
                LocalizationUtils.GetLocalizedText(_titleContext.Explain),
                "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            await CreateTopView<MessageDialog>(GetDestroyCancellationToken(), dialogContext);
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            // Blocks a second close while the close animation is awaited.
            if (_isClickClose)
            {
                return;
            }

            _isClickClose = true;
            // A bubble built by activations is handed to the scene before the window closes.
            if (_bubbleIndex != 0)
            {
                BubbleModule.MoveBubbleToScene(_bubbleIndex);
            }

            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            // Recycle runs only after the close animation finishes.
            Recycle();
        }

        #endregion
    }
}
