/*
 * Runs the home page for the mystery scene. Opening the page starts the mystery music and
 * registers two popup triggers: one for scene level-up and one for area unlock. It also registers
 * the shop as a guide element, lets the shovel and sell buttons start drags, and builds the
 * maintenance score bar. Closing the page undoes all of these. Event handlers keep the material
 * count, the score bar and the sell button up to date. The page also gives fly-to targets for
 * resources and items, and shows or hides its panels for GM and guide requests. The triggers are
 * stored in `_uts` so that close can remove exactly the ones open added.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.ChainUnlock;
using Hotfix.Game.UI.Exhibition;
using Hotfix.Game.UI.LevelUp;
using Hotfix.Game.UI.PhotoAlbum;
using Hotfix.Game.UI.Setting;
using Hotfix.Game.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.LevelConf;

namespace Hotfix.Game.UI.Home
{
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/MysteryHomePage.prefab")]
    public class MysteryHomePage : HomePage
    {
        private const int MaintainGroupId = 11;

        /// <summary>
        /// Gives the local space used when the maintenance icon's screen position is turned into a
        /// tile location for the score reward.
        /// </summary>
        [Component("Board/GoodsLayer", 0u, 0u, true)]
        public Transform GoodsLayer;

        [Component("PanelBG/PanelTop/ResourcesGold/Progress/Icon")]
        public Transform Icon;

        [Component("PanelBG/PanelTop/ResourcesDiamond/Progress/Icon")]
        public Transform DiamondIcon;

        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonShovel")]
        public Transform ButtonShovel;

        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonSell")]
        public Transform ButtonSell;

        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection")]
        public Transform ButtonCollection;

        [Component("PanelBG/PanelRightBottom/ButtonShop")]
        public Transform ButtonShop;

        /// <summary>
        /// Fly target for Exp resources in GetResourcesTargetPosition.
        /// </summary>
        [Component("PanelBG/PanelTop/Head/Progress/Icon")]
        public Transform ExpIconTrans;

        [GameObject("PanelBG/PanelTop/ButtonContent/ButtonBuddy")]
        public GameObject BuddyObj;

        [SubView("PanelBG/PanelTop/Head")]
        public MysteryPlayerExpSubPanel ExpSubPanel;

        [GameObject("PanelBG/PanelLeftBottom/HomeMaintenanceRewardButton")]
        public GameObject MaintainObj;

        [SubView("PanelBG/PanelTop/Head/Badge", 0u, 0u, false, "HomeTitleButton")]
        public Common.Badge.BadgeViewV1 BadgeTitle;

        [SubView("PanelBG/PanelTop/ButtonContent/ButtonMail/Badge", 0u, 0u, false, "HomeMailButton")]
        public Common.Badge.BadgeViewV1 BadgeMail;

        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection/Badge", 0u, 0u, false, "HomePhotoAlbumButton")]
        public Common.Badge.BadgeViewV1 BadgeCollection;

        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection/BadgeBG", 0u, 0u, false, "HomePhotoAlbumButton")]
        public Common.Badge.BadgeViewV1 BadgeCollectionBG;

        [SubView("PanelBG/PanelRightBottom/ButtonShop/Badge", 0u, 0u, false, "HomeShopButton")]
        public Common.Badge.BadgeViewV1 BadgeShop;

        [SubView("PanelBG/PanelRightBottom/ButtonShop/BadgeBG", 0u, 0u, false, "HomeShopButton")]
        public Common.Badge.BadgeViewV1 BadgeShopBG;

        [GameObject("PanelBG/PanelActivity")]
        public GameObject PanelActivityContent;

        [Component("PanelBG/PanelLeftBottom/HomeMaintenanceRewardButton/ImageScoreFillBg/ImageFill")]
        public Transform ImageFill;

        [Component("PanelBG/PanelLeftBottom/HomeMaintenanceRewardButton/ImageScoreFillBg/TextScore")]
        public UIText TextScore;

        [Component("PanelBG/PanelLeftBottom/HomeMaintenanceRewardButton/ImageScoreFillBg/Image")]
        public Transform MaintainItemIcon;

        [Component("PanelBG/PanelLeftBottom/HomeMaintenanceMaterialButton/TextMaterialCount")]
        public UIText TextMaterialCount;

        [Component("PanelBG/PanelLeftBottom/HomeMaintenanceMaterialButton")]
        public Transform HomeMaintenanceMaterialButton;
        
        [Component("PanelBG/PanelLeftBottom/HomeMaintenanceRewardButton/ScoreFullEffect")]
        public Transform ScoreFullEffect;

        [Component("PanelBG/PanelTop")]
        public Transform PanelTop;

        [Component("PanelBG/PanelRightBottom")]
        public Transform PanelRightBottom;

        [Component("PanelBG/PanelLeftBottom")]
        public Transform PanelLeftBottom;

        /// <summary>
        /// These modules are looked up when the page object is built, not in OnOpen, so every
        /// handler shares the same module instances.
        /// </summary>
        private readonly MaintainModule _maintainModule = View.GetModule<MaintainModule>();
        private readonly Game.Modules.Guide.GuideModule _guideModule = View.GetModule<Game.Modules.Guide.GuideModule>();
        private readonly AreaModule _areaModule = View.GetModule<AreaModule>();
        private readonly TimeLimitGiftModule _timeLimitGiftModule = View.GetModule<TimeLimitGiftModule>();
        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        /// <summary>
        /// Id returned by PlayMusicById in OnOpen; OnClose stops the music only when this is
        /// positive.
        /// </summary>
        private int _bgmId;
        /// <summary>
        /// Non-null while a maintenance tips dialog opened by this page is showing, so repeated
        /// clicks don't stack dialogs; the dialog's close listener sets it back to null.
        /// </summary>
        private ArtGoodsMaintainTipsDialog _maintainTipsDialog;
        /// <summary>
        /// Makes sure the MaintainButton guide element is registered only on the first score-change
        /// event; the shown code sets it only to true.
        /// </summary>
        private bool _isMaintainReg;

        /// <summary>
        /// Filled by RegisterPopupTriggers and emptied by UnregisterPopupTriggers, so each
        /// open/close pair adds and removes the same triggers.
        /// </summary>
        private readonly List<IUniversalTrigger> _uts = new();
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            // Music starts before awaiting the base open, so it is already playing while the base
            // open runs.
            _bgmId = PlayMusicById(MusicIdDef.Mystery);
            await base.OnOpen(context);
            RegisterPopupTriggers();
            RegisterGuideElement();
            // Registers the shovel and sell buttons with the scene's DragSpawning under the keys
            // "Shovel" and "Sell"; the same buttons also have click handlers below that open tip
            // dialogs.
            global::Game.Scenes.DragSpawning.Attach(ButtonShovel, "Shovel");
            global::Game.Scenes.DragSpawning.Attach(ButtonSell, "Sell");
            // The point max is reset before InitMaintainContext, so the bar's text and width use
            // the max as it stands after this call.
            _maintainModule.ResetPointMax(false);
            InitMaintainContext();
            return true;
        }

        protected override bool OnClose()
        {
            // A non-positive id means no music to stop.
            if (_bgmId > 0)
            {
                StopMusic(_bgmId);
            }

            // Trigger and guide cleanup run before the base close, matching the registrations done
            // in OnOpen.
            UnregisterPopupTriggers();
            UnRegisterGuideElement();
            return base.OnClose();
        }

        /// <summary>
        /// Adds this page's buttons to the base lock dictionary, each keyed by the block type that
        /// gates it.
        /// </summary>
        protected override void InitUIDic()
        {
            base.InitUIDic();
            UiLockDic.Add(UIDef.UiBlockType.MysteryCollectionUi, ButtonCollection.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.MysteryShopUi, ButtonShop.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.MysteryShovelUi, ButtonShovel.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.MysteryFriend, BuddyObj);
            UiLockDic.Add(UIDef.UiBlockType.MysteryMaintain, MaintainObj);
        }

        /// <summary>
        /// Both triggers come from the universal trigger module. The level-up trigger opens a
        /// non-overlayable MysteryLevelUpDialog at ShowLevelUpgrade priority. The unlock trigger
        /// takes empty args and runs OnUnlockArea at ShowChain priority.
        /// </summary>
        private void RegisterPopupTriggers()
        {
            var module = View.GetModule<Modules.UniversalTriggers.UniversalTriggerModule>();
            // The scene id is read once here, so the level-up trigger stays bound to the scene
            // that was current when the page opened.
            var sceneId = View.GetModule<SceneModule>().CurrentSceneId;
            _uts.Add(module.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(sceneId),
                new UTHCreateNonOverlayableTopView<MysteryLevelUpDialog>(true,
                    TriggerPriorityDef.ShowLevelUpgrade)));
            _uts.Add(module.AddTrigger(TriggerTypeDef.UnlockAnyArea,
                Modules.UniversalTriggers.Args.UniversalTriggerArgs.Empty,
                new UTHNonOverlayableFunctorAsync(OnUnlockArea,
                    TriggerPriorityDef.ShowChain)));
        }

        /// <summary>
        /// Returns without showing anything when the trigger result is not a UTRUnlockAnyArea, when
        /// the area is not found, or when its UnlockNpc is 0 or less. For example, an area with
        /// UnlockNpc 0 opens no dialog. Otherwise it opens ChainUnlockDialog with UnlockNpc as
        /// context and waits for the dialog to be recycled, so this handler's task ends only when
        /// the dialog is gone or the token is cancelled.
        /// </summary>
        private async UniTask OnUnlockArea(IUniversalTrigger trigger, System.Threading.CancellationToken token)
        {
            if (trigger.GetResult() is not UTRUnlockAnyArea result) return;

            var areaId = result.AreaId;
            var area = _areaModule.GetArea(areaId);
            if (area == null || area.UnlockNpc <= 0) return;

            // 弹出章节解锁对话框
            var dialog = await View.CreateTopView<ChainUnlockDialog>(token, area.UnlockNpc);
            if (dialog != null)
                await dialog.WaitForRecycle(token);
        }

        /// <summary>
        /// Every stored trigger is removed, then the list is cleared so a later open starts from an
        /// empty list.
        /// </summary>
        private void UnregisterPopupTriggers()
        {
            var module = View.GetModule<Modules.UniversalTriggers.UniversalTriggerModule>();
            foreach (var ut in _uts)
            {
                module.RemoveTrigger(ut);
            }

            _uts.Clear();
        }


        [ComponentEvent("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonShovel", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnShovelClick()
        {
            // Replays the button's animation, then opens the dialog with the page's destroy token,
            // so creation is cancelled if the page is destroyed.
            AnimationUtils.ResetAndPlay(ButtonShovel,true);
            await View.CreateTopView<ShovelTipDialog>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonSell", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnSellClick()
        {
            AnimationUtils.ResetAndPlay(ButtonSell,true);
            await View.CreateTopView<SellTipDialog>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnCollectClick()
        {
            AnimationUtils.ResetAndPlay(ButtonCollection,true);
            await View.CreateTopView<PhotoAlbumDialog>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelRightBottom/ButtonShop", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnShopClick()
        {
            AnimationUtils.ResetAndPlay(ButtonShop, true);
            // After the shop opens, it switches to the default page for the coin shop type.
            var view = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
            view.ChangePage(view.FindDefaultIndex(ShopType.Coin));
        }

        /// <summary>
        /// When the current points are below the max, the click only shows the tips dialog. For
        /// example, max 100 and current 60 opens the tips; current 100 claims the reward. A claim
        /// passes the icon's tile location to OnReceiveScoreReward, and the bar is rebuilt only
        /// when that call returns true.
        /// </summary>
        [ComponentEvent("PanelBG/PanelLeftBottom/HomeMaintenanceRewardButton", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnHomeMaintenanceRewardButtonClick()
        {
            var totalPoint = _maintainModule.GetMaintainPointMax();
            var curPoint = _maintainModule.GetMaintainPoint();
            if (totalPoint > curPoint)
            {
                // A tips dialog is created only when none is tracked; the early return below also
                // applies when one is already open.
                if (_maintainTipsDialog == null)
                {
                    var dialog = await View.CreateTopView<ArtGoodsMaintainTipsDialog>(GetDestroyCancellationToken());
                    _maintainTipsDialog = dialog;
                    _maintainTipsDialog.SetCloseListener(OnMaintainTipsDialogClose);
                }

                return;
            }

            // The icon's world position goes to a screen point through the UI camera, back to
            // world space through the scene camera, then into GoodsLayer local space. This lines
            // the icon up with the board before it is turned into a tile location.
            var screenPoint = Singleton<GameApp>.Instance().UICamera.WorldToScreenPoint(MaintainItemIcon.position);
            var diamondWorldPos = GoodsLayer.InverseTransformPoint(
                Singleton<GameApp>.Instance().SceneCamera.ScreenToWorldPoint(screenPoint));

            var tileLocation = TilesUtils.PositionToTileLocation((Vector2)diamondWorldPos);
            if (!_maintainModule.OnReceiveScoreReward(tileLocation))
                return;

            InitMaintainContext();
        }

        /// <summary>
        /// Registered as the tips dialog's close listener, so the next click below the max can open
        /// a new one.
        /// </summary>
        private void OnMaintainTipsDialogClose()
        {
            _maintainTipsDialog = null;
        }

        [ComponentEvent("PanelBG/PanelLeftBottom/HomeMaintenanceMaterialButton", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnHomeMaintenanceMaterialButtonClick()
        {
            // The localized text is cast to object so the string is passed as the dialog's single
            // context value.
            await View.CreateTopView<TipDialog>(GetDestroyCancellationToken(), (object)LocalizationUtils.GetLocalizedText("ID_CONSERVATION_TIP"));
        }

        /// <summary>
        /// Returns world positions of HUD icons. All three ticket types fly to the shop button, and
        /// any type not listed flies to the world origin.
        /// </summary>
        public override Vector3 GetResourcesTargetPosition(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Exp:
                    return ExpIconTrans.position;
                case ResourceType.Gold:
                    return Icon.transform.position;
                case ResourceType.Diamond:
                    return DiamondIcon.transform.position;
                case ResourceType.MaintainScore:
                    return MaintainItemIcon.transform.position;
                case ResourceType.TicketLow:
                    return ButtonShop.transform.position;
                case ResourceType.TicketMiddle:
                    return ButtonShop.transform.position;
                case ResourceType.TicketHigh:
                    return ButtonShop.transform.position;
                default:
                    return new Vector3(0, 0, 0);
            }
        }

        /// <summary>
        /// Only MaintainItem has a target, the material button. For every other type the world
        /// origin is converted instead, so the result is the origin in this page's local space, not
        /// necessarily zero. The z value is always set to 0.
        /// </summary>
        public override Vector3 GetFlyItemTargetPosition(GoodsTypeDef goodsTypeDef)
        {
            Vector3 position;
            switch (goodsTypeDef)
            {
                case GoodsTypeDef.MaintainItem:
                    position = HomeMaintenanceMaterialButton.position;
                    break;
                default:
                    position = Vector3.zero;
                    break;
            }
            position = Transform.InverseTransformPoint(position);
            position.z = 0;
            return position;
        }

        /// <summary>
        /// targetUi 1 affects the top panel, 2 the activity and left-bottom panels, 3 the
        /// right-bottom panel, and 4 all of them; any other value changes nothing.
        /// </summary>
        protected override void GMSetUiState(int targetUi, bool isShow)
        {
            if (targetUi == 1 || targetUi == 4)
                PanelTop.gameObject.SetActive(isShow);
            if (targetUi == 2 || targetUi == 4)
            {
                PanelActivityObj.SetActive(isShow);
                PanelLeftBottom.gameObject.SetActive(isShow);
            }
            if (targetUi == 3 || targetUi == 4)
                PanelRightBottom.gameObject.SetActive(isShow);
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        /// <summary>
        /// The context must be a GoodsTypeDef, otherwise an error is logged and the refresh is
        /// skipped. Any valid type refreshes the material count, whatever its value.
        /// </summary>
        [Event(EventIdDef.RawFlyItemToUIComplete)]
        public void OnRawFlyItemToUIComplete(IEvent e)
        {
            GoodsTypeDef goodsTypeDef;
            var context = e.GetContext();
            switch (context)
            {
                case GoodsTypeDef typeDef:
                    goodsTypeDef = typeDef;
                    break;
                default:
                    Debug.LogError("OnRawFlyItemToUIComplete invalid context!");
                    return;
            }

            RefreshMaintainItemCount();
        }

        [Event(EventIdDef.ViceIslandMaintainScoreChanged)]
        public async UniTaskVoid OnViceIslandMaintainScoreChanged(IEvent e)
        {
            // The material count updates at once. The score bar is rebuilt after a 1000 ms delay
            // on the Update loop, which is cancelled if the page is destroyed.
            RefreshMaintainItemCount();
            await UniTask.Delay(1000, false,PlayerLoopTiming.Update,GetDestroyCancellationToken());
            InitMaintainContext();
            if (!_isMaintainReg)
            {
                _isMaintainReg = true;
                _guideModule.RegisterElement("MaintainButton", MaintainObj.transform);
            }
        }
        
        [Event(EventIdDef.SellUpdated)]
        public void SellUpdated(IEvent e)
        {
            // The context is unboxed to bool, so any other context type throws; the value directly
            // sets whether the sell button can be clicked.
            var context = (bool)e.GetContext();
            ButtonSell.GetComponent<UIButton>().interactable = context;
        }

        /// <summary>
        /// Refreshes the material count, then shows the points clamped to the max. For example, max
        /// 50 and 80 points shows "50/50", a fill width of 101 and the full effect on. With 25
        /// points: 25/50 = 0.5, so the width is 50.5 with a fixed height of 23 and the effect off.
        /// If the fill is not a RectTransform, only the text is updated.
        /// </summary>
        public void InitMaintainContext()
        {
            RefreshMaintainItemCount();
            var totalPoint = _maintainModule.GetMaintainPointMax();
            var curPoint = Mathf.Min(totalPoint, _maintainModule.GetMaintainPoint());
            // 更新Score文本
            TextScore.text = $"{curPoint}/{totalPoint}";

            // 更新Image宽度
            var rt = ImageFill.transform as RectTransform;
            if (rt == null)
            {
                return;
            }

            var process = (float)curPoint / totalPoint;
            var width = 101f * process;
            rt.sizeDelta = new Vector2(width, 23f);
            ScoreFullEffect.gameObject.SetActive(curPoint >= totalPoint);
        }

        private void RefreshMaintainItemCount()
        {
            TextMaterialCount.text = _maintainModule.GetMaintainItemNum().ToString();
        }

        /// <summary>
        /// Unlike GetFlyItemTargetPosition, this returns the material button's world position
        /// without converting it to local space.
        /// </summary>
        public override Vector3 GetMaterialTargetPosition()
        {
            return HomeMaintenanceMaterialButton.position;
        }
        
        /// <summary>
        /// Only the shop is registered on open; MaintainButton is registered later by the
        /// score-change handler, yet both are unregistered on close.
        /// </summary>
        private void RegisterGuideElement()
        {
            _guideModule.RegisterElement("IsLandShopButton", ButtonShop.transform);
        }

        private void UnRegisterGuideElement()
        {
            _guideModule.UnRegisterElement("IsLandShopButton");
            _guideModule.UnRegisterElement("MaintainButton");
        }

        [Event(EventIdDef.GuideUIOperate)]
        public void OnGuideUIOperate(IEvent e)
        {
            // Contexts that are not GuideHideMainHomePageMessage are ignored.
            if (e.GetContext() is not GuideHideMainHomePageMessage mes) return;
            // Every panel is first made visible with the page root hidden, so each message starts
            // from the same state whatever earlier messages hid.
            Transform.gameObject.SetActive(false);
            PanelRightBottom.gameObject.SetActive(true);
            PanelTop.gameObject.SetActive(true);
            PanelActivityObj.SetActive(true);
            PanelLeftBottom.gameObject.SetActive(true);
            // A message with IsHide false just shows the whole page again.
            if (!mes.IsHide)
            {
                Transform.gameObject.SetActive(true);
                return;
            }

            // All keeps the root hidden. LeftAndRight hides both bottom panels. Top hides the top
            // panel and the activity panel. Any other position throws.
            switch (mes.UIPosition)
            {
                case HideUIPosition.All:
                    Transform.gameObject.SetActive(false);
                    break;
                case HideUIPosition.LeftAndRight:
                    PanelRightBottom.gameObject.SetActive(false);
                    PanelLeftBottom.gameObject.SetActive(false);
                    Transform.gameObject.SetActive(true);
                    break;
                case HideUIPosition.Top:
                    PanelTop.gameObject.SetActive(false);
                    PanelActivityObj.SetActive(false);
                    Transform.gameObject.SetActive(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
