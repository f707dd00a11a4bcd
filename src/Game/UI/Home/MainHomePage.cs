/*
 * Drives the main home screen: it binds fields to nodes of its prefab, then uses them to show
 * resource counters, shortcut buttons, badges, the main-task list and temporary tips. OnOpen
 * starts the home music, registers level-up popup triggers and guide anchors, and refreshes order,
 * task and head-icon state. It then shows or hides the ad, bottle, no-ads and game-task buttons
 * from integer function values read through FunctionUtils. After that, handlers marked with Event
 * and ComponentEvent keep the view in step with module state and open dialogs on click. OnClose
 * undoes what OnOpen set up: it stops the music and the no-ads timer and removes the triggers and
 * guide registrations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Resource;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Buddy;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.Activity;
using Hotfix.Game.UI.Arrow;
using Hotfix.Game.UI.Buddy;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.DailyAd;
using Hotfix.Game.UI.Guide;
using Hotfix.Game.UI.Hero;
using Hotfix.Game.UI.LevelUp;
using Hotfix.Game.UI.NoAds;
using Hotfix.Game.UI.Order;
using Hotfix.Game.UI.PhotoAlbum;
using Hotfix.Game.UI.Setting;
using Hotfix.Game.UI.Shop;
using Hotfix.Game.UI.Task;
using Hotfix.Game.UI.Task.DailyTask;
using Hotfix.Game.UI.Task.GameTask;
using Hotfix.Game.UI.Task.MainTask;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using Debug = UnityEngine.Debug;
using ResourceManager = Hotfix.Engine.Resource.ResourceManager;
using Timer = Hotfix.Engine.Base.Timer.Timer;

namespace Hotfix.Game.UI.Home {
    /// <summary>
    /// The string paths on the fields below name nodes in this prefab's hierarchy, so a node that
    /// is renamed or moved in the prefab no longer matches its field.
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/MainHomePage.prefab")]
    public class MainHomePage : HomePage {
        /// <summary>
        /// Holds the id returned by PlayMusicById in OnOpen. OnClose stops the music only when this
        /// id is above zero.
        /// </summary>
        private int _bgmId;

        [SubView("PanelBG/PanelTop/ResourcesWorker", resourceType: ResourceType.Worker)]
        public CoinAddCommon ResourcesWorker;

        // 能量
        [SubView("PanelBG/PanelTop/Head/ResourcesPower", resourceType: ResourceType.Power)]
        public CoinAddCommon PowerResources;

        // 神杖
        [SubView("PanelBG/PanelTop/ResourcesMagic", resourceType: ResourceType.Key)]
        public CoinCommon MagicResources;

        /// <summary>
        /// The subview showing the player's experience sits under the head area. Its icon, the next
        /// field, is where experience rewards fly to.
        /// </summary>
        [SubView("PanelBG/PanelTop/Head/ResourcesExpSubPanel")]
        public PlayerExpSubPanel ExpSubPanel;

        /// <summary>
        /// GetResourcesTargetPosition returns this for ResourceType.Exp. The five icon transforms
        /// that follow serve Gold, Diamond, Worker, Power and Key in the same way.
        /// </summary>
        [Component("PanelBG/PanelTop/Head/ResourcesExpSubPanel/Progress/Icon")]
        public Transform ImageBg;

        [Component("PanelBG/PanelTop/ResourcesGold/Progress/Icon")]
        public Transform Icon;

        [Component("PanelBG/PanelTop/ResourcesDiamond/Progress/Icon")]
        public Transform DiamondIcon;

        [Component("PanelBG/PanelTop/ResourcesWorker/Progress/Icon")]
        public Transform WorkerIcon;

        [Component("PanelBG/PanelTop/Head/ResourcesPower/Progress/Icon")]
        public Transform PowerIcon;

        [Component("PanelBG/PanelTop/ResourcesMagic/Progress/Icon")]
        public Transform MagicWandIcon;

        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonHero")]
        public Transform ButtonHero;

        /// <summary>
        /// OnOpen attaches this button to DragSpawning under the name "Shovel". ShovelUpdated
        /// toggles whether the button is interactable.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonShovel")]
        public Transform ButtonShovel;

        /// <summary>
        /// This is the target position for materials and material fly items. Its object is also
        /// registered under UiBlockType.OrderUi in the lock table.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood")]
        public Transform ButtonFood;

        /// <summary>
        /// RefreshOrderState shows this image only while an order is complete.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/ImageComplete")]
        public Transform ImageComplete;

        /// <summary>
        /// Shown only when an order is being made and no order is complete.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/ImageMaking")]
        public Transform ImageMaking;

        /// <summary>
        /// This badge container and the red-effect parent below are hidden whenever a complete
        /// order exists, so the complete image replaces them.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/BadgeParent")]
        public Transform BadgeParent;

        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/RedEffectParent")]
        public Transform RedEffectParent;

        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection")]
        public Transform ButtonCollection;

        [Component("PanelBG/PanelRightBottom/ButtonShop")]
        public Transform ButtonShop;

        [Component("PanelBG/ImageGoodsTaskContent/ButtonTask")]
        public Transform ButtonTask;

        /// <summary>
        /// CheckAndOpenTaskEffect writes "finished/total" here, for example "2/5".
        /// </summary>
        [Component("PanelBG/ImageGoodsTaskContent/ButtonTask/TextValue")]
        public UIText TextTaskValue;

        /// <summary>
        /// Plays the one-shot button animation when material fly items land or when material
        /// collection completes.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/Image")]
        public Transform ButtonFoodImage;

        /// <summary>
        /// Animated when an ExpBook fly item finishes its flight to the hero button.
        /// </summary>
        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonHero/Image")]
        public Transform ButtonHeroImage;

        [Component("PanelBG/PanelTop/Head/BG/Mask/Icon")]
        public UIImage HeadIcon;

        /// <summary>
        /// Shown while a Shop activity is valid. It is set once in OnOpen and then updated by
        /// OnActivityStateRefresh.
        /// </summary>
        [GameObject("PanelBG/PanelRightBottom/ButtonShop/ImagePower")]
        public GameObject ShopPowerObj;

        /// <summary>
        /// The merge tip panel. OnMergeTipsShow shows it after both goods icons have loaded, and
        /// OnMergeTipsHide hides it.
        /// </summary>
        [GameObject("PanelBG/PanelTips")]
        public GameObject PanelTips;

        [Component("PanelBG/PanelTips/GoodsContent1/ImageIcon1")]
        public UIImage ImageIcon1;

        [Component("PanelBG/PanelTips/GoodsContent2/ImageIcon2")]
        public UIImage ImageIcon2;

        /// <summary>
        /// The second attribute argument is a badge key string. Some badges share a key: the food
        /// badge and its red effect both use "HomeOrderButton", and several button badges are
        /// paired with a BG variant under the same key.
        /// </summary>
        [SubView("PanelBG/PanelTop/Head/ResourcesPower/Progress/Add/Badge", "HomeActionButton")]
        public BadgeViewV1 BadgeAction;

        [SubView("PanelBG/PanelTop/ButtonContent/ButtonMail/Badge", "HomeMailButton")]
        public BadgeViewV1 BadgeMail;

        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/BadgeParent/Badge", "HomeOrderButton")]
        public BadgeViewV1 BadgeFood;

        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/RedEffectParent/BadgeRed", "HomeOrderButton")]
        public BadgeViewV1 BadgeRedEffect;

        [Component("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood/BadgeBG")]
        public Transform BadgeFoodBG;

        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection/Badge", "HomePhotoAlbumButton")]
        public BadgeViewV1 BadgeCollection;

        [SubView("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection/BadgeBG", "HomePhotoAlbumButton")]
        public BadgeViewV1 BadgeCollectionBG;

        [SubView("PanelBG/PanelRightBottom/ButtonShop/Badge", "HomeShopButton")]
        public BadgeViewV1 BadgeShop;

        [SubView("PanelBG/PanelRightBottom/ButtonShop/BadgeBG", "HomeShopButton")]
        public BadgeViewV1 BadgeShopBG;

        /// <summary>
        /// CheckAndOpenTaskEffect toggles this badge together with ImageAvailable.
        /// </summary>
        [SubView("PanelBG/ImageGoodsTaskContent/ButtonTask/BadgeBG")]
        public BadgeViewV1 BadgeTaskBG;

        [SubView("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonHero/Badge", "HeroWindow")]
        public BadgeViewV1 BadgeHero;

        [SubView("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonHero/BadgeBG", "HeroWindow")]
        public BadgeViewV1 BadgeHeroBg;

        [SubView("PanelBG/PanelTop/Head/ResourcesPower/BadgeAdPower", "HomeAdPowerIcon")]
        public BadgeViewV1 BadgeAdPowerIcon;

        /// <summary>
        /// Its sprite switches between the original, saved in _oldSprite, and BadgeNoAdPowerIcon
        /// while a no-ads purchase is active.
        /// </summary>
        [Component("PanelBG/PanelTop/Head/ResourcesPower/BadgeAdPower/ImageAdvertising/Image")]
        public UIImage BadgeAdPowerImage;

        /// <summary>
        /// Holds every trigger added in RegisterPopupTriggers, so that UnregisterPopupTriggers can
        /// remove exactly those triggers from the module on close.
        /// </summary>
        private readonly List<IUniversalTrigger> _uts = new();
        /// <summary>
        /// The one-second no-ads countdown timer. StopTimer cancels and clears it before a new one
        /// is attached, so at most one of these timers is held at a time.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Asset paths loaded with LoadAssetAsync: the first while no-ads is active, the second
        /// when function value 2024 equals 2.
        /// </summary>
        private const string BadgeNoAdPowerIcon = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";
        private const string GameTaskIcon = "Assets/Bundles/UI/UIView/Home/Textures/CopyIcon5.png";

        [GameObject("PanelBG/ImageGoodsTaskContent/ButtonTask/ImageAvailable")]
        public GameObject ImageAvailable;

        /// <summary>
        /// These three objects are parents for the ArrowItem created in OnAddUIArrow, chosen by the
        /// task type.
        /// </summary>
        [GameObject("PanelBG/ArrowPosContainer/ShopArrow")]
        public GameObject ShopArrow;

        [GameObject("PanelBG/ArrowPosContainer/EnergyArrow")]
        public GameObject EnergyArrow;

        [GameObject("PanelBG/ArrowPosContainer/OrderArrow")]
        public GameObject OrderArrow;

        /// <summary>
        /// Fetched at field initialization. MainTaskItemEnabled and MainTaskItemDisabled use it for
        /// the per-task guide elements, while RegisterGuideElement fetches the module again itself.
        /// </summary>
        private GuideModule _guideModule = View.GetModule<GuideModule>();
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();

        /// <summary>
        /// Parent for the temporary TaskItem views that OnMainTaskAnimation creates and moves to
        /// TaskItemPos.
        /// </summary>
        [GameObject("PanelBG/PanelAnimation")]
        public GameObject PanelAnimation;

        [GameObject("PanelBG/PanelAnimation/TaskItemPos")]
        public GameObject TaskItemPos;

        /// <summary>
        /// Layout group whose ItemCount always follows _taskIds.Count. Item index i shows the task
        /// _taskIds[i].
        /// </summary>
        [SubView("PanelBG/PanelTask/VerticalScrollView/Viewport/Content")]
        public UILayoutGroup<MainTaskItem> MainTaskContent;

        /// <summary>
        /// ResetTaskBgSize sets this to TaskBgSize when at least one task is listed and to zero
        /// otherwise.
        /// </summary>
        [Component("PanelBG/PanelTask/ImageTaskBG")]
        public RectTransform ImageTaskBg;

        /// <summary>
        /// These three objects and many of the buttons below are entered into UiLockDic by
        /// InitUIDic.
        /// </summary>
        [GameObject("PanelBG/PanelTop/ResourcesMagic")]
        public GameObject MagicGameObject;

        [GameObject("PanelBG/PanelTop/ResourcesWorker")]
        public GameObject WorkerGameObject;

        [GameObject("PanelBG/PanelTop/Head/ResourcesPower")]
        public GameObject PowerGameObject;

        [GameObject("PanelBG/PanelTop/ButtonContent")]
        public GameObject ButtonContent;

        /// <summary>
        /// These panels are the groups that GMSetUiState and OnGuideUIOperate hide and show.
        /// </summary>
        [Component("PanelBG/PanelTop")]
        public Transform PanelTop;

        [Component("PanelBG/PanelRightBottom")]
        public Transform PanelRightBottom;

        [Component("PanelBG/ImageGoodsTaskContent")]
        public Transform ImageGoodsTaskContent;

        [Component("PanelBG/PanelGift")]
        public Transform PanelGift;

        [Component("PanelBG/PanelTask")]
        public Transform PanelTask;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonBuddy")]
        public RectTransform ButtonBuddy;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonAd")]
        public RectTransform ButtonAd;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonNoAds")]
        public RectTransform ButtonNoAds;

        /// <summary>
        /// This time background and its text show the no-ads countdown and are visible only while a
        /// no-ads purchase is active.
        /// </summary>
        [Component("PanelBG/PanelTop/ButtonContent/ButtonNoAds/TimeBg")]
        public UIImage ButtonNoAdsTimeBg;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonNoAds/TimeBg/Text")]
        public UIText ButtonNoAdsText;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonBottle")]
        public RectTransform ButtonBottle;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonBottle/TimeBg")]
        public UIImage ButtonBottleTimeBg;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonBottle/TimeBg/Text")]
        public UIText ButtonBottleText;

        /// <summary>
        /// OnOpen shows or hides this button from function values 2022 and 2024 and from the
        /// platform id.
        /// </summary>
        [Component("PanelBG/PanelTop/ButtonGameTask")]
        public Transform ButtonGameTask;

        [Component("PanelBG/PanelTop/ButtonGameTask/TimeBg")]
        public Transform ButtonGameTaskTimeBg;

        [SubView("PanelBG/PanelTop/ButtonGameTask/Badge")]
        public BadgeViewV1 BadgeGameTask;

        /// <summary>
        /// The steps that do not wait run first. Then base.OnOpen is awaited, then the head icon is
        /// loaded, and only after that are the buttons switched on or off from function values. The
        /// method always returns true once all of these are done.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context) {
            _bgmId = PlayMusicById(MusicIdDef.Home);
            RegisterPopupTriggers();
            CheckAndOpenTaskEffect();
            CheckAndOpenGameTaskEffect();
            RegisterGuideElement();
            // Makes the shovel button a drag source registered under the name "Shovel".
            global::Game.Scenes.DragSpawning.Attach(ButtonShovel, "Shovel");
            InitOrderComplete();
            InitMainTask();
            // The awaits below resume only after the base page has opened. UiLockDic is read later
            // in this method.
            await base.OnOpen(context);
            await RefreshHeadIcon();
            // Sets the initial state of the shop power marker. Later changes arrive through
            // OnActivityStateRefresh.
            ShopPowerObj.SetActive(ActivityModule.HasValidActivity(ActivityType.Shop, false));
            var configReader = GameApp.Instance().GetConfigReader();
            // ButtonAd is shown only when function value 2005 is exactly 1. Any other value,
            // including 2, hides it.
            if (FunctionUtils.GetIntValue(2005) != 1) {
                ButtonAd.gameObject.SetActive(false);
            }
            else {
                ButtonAd.gameObject.SetActive(true);
            }
            // When value 2006 is nonzero, the bottle button is shown only if the bottle state is
            // Enable, and otherwise it is left as it is. Zero hides it. The bottle events further
            // down act only when the value is exactly 1.
            if (FunctionUtils.GetIntValue(2006) != 0) {
                if (View.GetModule<AdBottleModule>().GetBottleState() == AdBottleState.Enable) {
                    ButtonBottle.gameObject.SetActive(true);
                }
            }
            else {
                ButtonBottle.gameObject.SetActive(false);
            }
            // Must run here so that the original power-badge sprite is saved before
            // RefreshNoAdsTimeUpdate can replace it.
            await InitNoAdsTimeUpdate();
            // Value 2022 equal to zero hides the game-task button. Otherwise the button is shown
            // unless UiLockDic holds a GameTask entry; value 2024 equal to 2 swaps its icon and
            // hides its time background; and a matching platform id hides it last, overriding the
            // earlier steps.
            if (FunctionUtils.GetIntValue(2022) == 0) {
                ButtonGameTask.gameObject.SetActive(false);
            }
            else {
                if (!UiLockDic.ContainsKey(UIDef.UiBlockType.GameTask)) {
                    ButtonGameTask.gameObject.SetActive(true);
                }
                if (FunctionUtils.GetIntValue(2024) == 2) {
                    var img = ButtonGameTask.GetComponent<UIImage>();
                    img.sprite = await LoadAssetAsync<Sprite>(GameTaskIcon);
                    ButtonGameTaskTimeBg.gameObject.SetActive(false);
                }
                if (GameApp.Instance().GetGameConfig().platformId == "mobileqqgame") {
                    ButtonGameTask.gameObject.SetActive(false);
                }
            }            
            return true;
        }

        /// <summary>
        /// Undoes OnOpen's side effects before the base close: the music, the no-ads timer, the
        /// popup triggers and the guide anchors.
        /// </summary>
        protected override bool OnClose() {
            if (_bgmId > 0) {
                StopMusic(_bgmId);
            }
            StopTimer();
            UnregisterPopupTriggers();
            UnRegisterGuideElement();
            return base.OnClose();
        }

        /// <summary>
        /// Adds this page's lockable objects to the base lock table, keyed by UiBlockType. OnOpen
        /// checks the GameTask entry before showing ButtonGameTask.
        /// </summary>
        protected override void InitUIDic() {
            base.InitUIDic();
            UiLockDic.Add(UIDef.UiBlockType.MagicUi, MagicGameObject);
            UiLockDic.Add(UIDef.UiBlockType.WorkerUi, WorkerGameObject);
            UiLockDic.Add(UIDef.UiBlockType.PowerUi, PowerGameObject);
            UiLockDic.Add(UIDef.UiBlockType.OrderUi, ButtonFood.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.CollectionUi, ButtonCollection.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.ShopUi, ButtonShop.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.GotoUi, ButtonGoTo.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.ShovelUi, ButtonShovel.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.TaskUi, ButtonTask.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.HeroUi, ButtonHero.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.ButtonContent, ButtonContent);
            UiLockDic.Add(UIDef.UiBlockType.ButtonFriend, ButtonBuddy.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.ButtonAd, ButtonAd.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.ButtonNoAds, ButtonNoAds.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.AdBottle, ButtonBottle.gameObject);
            UiLockDic.Add(UIDef.UiBlockType.GameTask, ButtonGameTask.gameObject);
        }

        /// <summary>
        /// Always adds a trigger that shows LevelUpDialog on a level-up of the current scene. The
        /// camera-move trigger is added only in scene 1 while the current level is below function
        /// value 2021. For example, with a value of 5, level 3 adds it and level 5 does not.
        /// </summary>
        private void RegisterPopupTriggers() {
            var triggerModule = View.GetModule<UniversalTriggerModule>();
            var sceneId = View.GetModule<SceneModule>().CurrentSceneId;
            var currentLevel = View.GetModule<SceneModule>().CurrentLevel;
            _uts.Add(triggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(sceneId),
                new UTHCreateNonOverlayableTopView<LevelUpDialog>(passTriggerAsViewParams: true,
                    priority: TriggerPriorityDef.ShowLevelUpgrade)));
            
            // 登入鏡頭運動
            var arg = FunctionUtils.GetIntValue(2021);
            if (sceneId == 1 && currentLevel < arg) {
                _uts.Add(triggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp,
                    new UTASceneLevelUp(sceneId, arg), new UTHFunctorAsync(OnLevelUpShowCamera,
                        priority: TriggerPriorityDef.SceneCameraMove)));
            }
        }
        /// <summary>
        /// Shows GuideCameraPanel, waits 1500 ms, plays the scene camera's animation, waits another
        /// 900 ms and then recycles the panel, about 2.4 s in total. The delays use the page's
        /// destroy token, not the trigger's token.
        /// </summary>
        private async UniTask OnLevelUpShowCamera(IUniversalTrigger trigger, CancellationToken token) {
            var cameraPanel = await View.CreateTopView<GuideCameraPanel>(GetDestroyCancellationToken());
            await UniTask.Delay(1500, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            AnimationUtils.ResetAndPlay(GameApp.Instance().SceneCamera.transform, true);
            await UniTask.Delay(900, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            cameraPanel?.Recycle();
        }

        /// <summary>
        /// Removes each trigger that was added on open, then clears the list so that a later open
        /// starts empty.
        /// </summary>
        private void UnregisterPopupTriggers() {
            var triggerModule = View.GetModule<UniversalTriggerModule>();
            foreach (var ut in this._uts) {
                triggerModule.RemoveTrigger(ut);
            }
            this._uts.Clear();
        }

        /// <summary>
        /// Resolves the user's head id to an NPC icon path. A blank path logs a warning and keeps
        /// the current sprite.
        /// </summary>
        private async UniTask RefreshHeadIcon() {
            var iconId = PlayerModule.GetUserHeadId();
            string iconPath = PlayerModule.GetNpcIconPath(iconId);
            if (string.IsNullOrWhiteSpace(iconPath)) {
                Debug.LogWarning("RefreshHeadIcon invalid iconPath!");
                return;
            }
            HeadIcon.sprite = await LoadAssetAsync<Sprite>(iconPath);
        }

        [Event(EventIdDef.ChangeUserIcon)]
        public async UniTaskVoid OnUserIconChanged(IEvent e) {
            await RefreshHeadIcon();
        }
      
        /// <summary>
        /// Each button handler follows the same pattern: it restarts the button's press animation,
        /// then awaits creation of a top view tied to the page's destroy token.
        /// </summary>
        [ComponentEvent("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonHero")]
        public async UniTaskVoid OnBtnHeroClick() {
            AnimationUtils.ResetAndPlay(ButtonHero, true);
            await View.CreateTopView<HeroPanel>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonShovel")]
        public async UniTaskVoid OnBtnShovelClick() {
            AnimationUtils.ResetAndPlay(ButtonShovel, true);
            await View.CreateTopView<ShovelTipDialog>(GetDestroyCancellationToken());
        }
        
        [ComponentEvent("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood")]
        public async UniTaskVoid OnBtnFoodClick() {
            AnimationUtils.ResetAndPlay(ButtonFood, true);
            await View.CreateTopView<TheOrderPanel>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonCollection")]
        public async UniTaskVoid OnBtnCollectClick() {
            AnimationUtils.ResetAndPlay(ButtonCollection, true);
            await View.CreateTopView<PhotoAlbumDialog>(GetDestroyCancellationToken());
        }
        
        /// <summary>
        /// After the shop panel is created, it switches to the default page for ShopType.Coin.
        /// </summary>
        [ComponentEvent("PanelBG/PanelRightBottom/ButtonShop")]
        public async UniTaskVoid OnBtnShopClick() {
            AnimationUtils.ResetAndPlay(ButtonShop, true);
            var shopPanel = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
            shopPanel.ChangePage(shopPanel.FindDefaultIndex(ShopType.Coin));
        }

        [ComponentEvent("PanelBG/ImageGoodsTaskContent/ButtonTask")]
        public async UniTaskVoid OnBtnTaskClick() {
            AnimationUtils.ResetAndPlay(ButtonTask, true);
            await View.CreateTopView<DailyTaskDialog>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelTop/ButtonContent/ButtonBuddy")]
        public async UniTaskVoid OnBtnBuddyClick() {
            AnimationUtils.ResetAndPlay(ButtonBuddy, true);
            await View.CreateTopView<BuddyPanel>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelTop/ButtonContent/ButtonAd")]
        public async UniTaskVoid OnBtnAdClick() {
            AnimationUtils.ResetAndPlay(ButtonAd, true);
            await View.CreateTopView<DailyAdDialog>(GetDestroyCancellationToken());
        }

        /// <summary>
        /// Function value 2020 equal to zero makes the click do nothing, without the animation. The
        /// click is logged only after NoAdsPanel has been created.
        /// </summary>
        [ComponentEvent("PanelBG/PanelTop/ButtonContent/ButtonNoAds")]
        public async UniTaskVoid OnBtnNoAdsClick() {
            var configReader = GameApp.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2020) == 0) {
                return;
            }
            AnimationUtils.ResetAndPlay(ButtonNoAds, true);
            await View.CreateTopView<NoAdsPanel>(GetDestroyCancellationToken());
            HotfixApp.Instance().GetModuleManager().GetModule<EventLogModule>().LogClickNoAds();
        }

        /// <summary>
        /// Unlike the other buttons, this opens no view. It dispatches SceneMoveToBottle so that
        /// the scene moves to the bottle, provided value 2006 is nonzero.
        /// </summary>
        [ComponentEvent("PanelBG/PanelTop/ButtonContent/ButtonBottle")]
        public void OnBtnBottleClick() {
            var configReader = GameApp.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2006) == 0) {
                return;
            }
            AnimationUtils.ResetAndPlay(ButtonBottle, true);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SceneMoveToBottle);
        }
      
        /// <summary>
        /// Does nothing when value 2022 is zero. This matches the visibility rule in OnOpen.
        /// </summary>
        [ComponentEvent("PanelBG/PanelTop/ButtonGameTask")]
        public async UniTaskVoid OnBtnGameTaskClick() {
            var configReader = GameApp.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2022) == 0) {
                return;
            }
            AnimationUtils.ResetAndPlay(ButtonGameTask, true);
            await View.CreateTopView<GameTaskDialog>(GetDestroyCancellationToken());
        }

        public override Vector3 GetMaterialTargetPosition() {
            return ButtonFood.position;
        }

        public override Vector3 GetHandBookTargetPosition() {
            return ButtonCollection.position;
        }
        /// <summary>
        /// Reports whether the collection button's own active flag is set. activeSelf ignores
        /// whether its parents are active.
        /// </summary>
        public override bool GetHandBookTargetState()
        {
            return ButtonCollection.gameObject.activeSelf;
        }
        /// <summary>
        /// Returns the world position of the icon where each resource flies to. Activity looks up
        /// the view for ActivityModule.GetIndex() in ActivityDic. A missing or null entry, like any
        /// other type, yields Vector3.zero.
        /// </summary>
        public override Vector3 GetResourcesTargetPosition(ResourceType resourceType) {
            switch (resourceType)
            {
                case ResourceType.Exp:
                    return ImageBg.transform.position;
                case ResourceType.Gold:
                    return Icon.transform.position;
                case ResourceType.Diamond:
                    return DiamondIcon.transform.position;
                case ResourceType.Power:
                    return PowerIcon.transform.position;
                case ResourceType.Worker:
                    return WorkerIcon.transform.position;
                case ResourceType.Key:
                    return MagicWandIcon.transform.position;
                case ResourceType.Activity:
                    if (!ActivityDic.TryGetValue(ActivityModule.GetIndex(), out var imageIconView) ||
                        imageIconView == null) {
                        return Vector3.zero;
                    }
                    return imageIconView.GetPosition();
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// The event context must be a GoodsTypeDef, and any other context logs an error. Material
        /// animates the food button image, ExpBook animates the hero button image, and other types
        /// play nothing.
        /// </summary>
        [Event(EventIdDef.RawFlyItemToUIComplete)]
        public void OnRawFlyItemToUIComplete(IEvent e) {
            GoodsTypeDef typeDef;
            if (e.GetContext() is GoodsTypeDef @goodsTypeDef) {
                typeDef = goodsTypeDef;
            } else {
                Debug.LogError("OnRawFlyItemToUIComplete invalid context!");
                return;
            }

            Transform imgTransform = null;
            switch (typeDef)
            {
                case GoodsTypeDef.Material:
                    imgTransform = ButtonFoodImage;
                    break;
                case GoodsTypeDef.ExpBook:
                    imgTransform = ButtonHeroImage;
                    break;
            }
            if (imgTransform != null) {
                AnimationUtils.ResetThenPlayByName(imgTransform, ButtonImageAnimationOnceName, true);
            }
        }
        
        /// <summary>
        /// Picks a world position by goods type, converts it into the page's local space and then
        /// drops z. For the default case this returns the local coordinates of the world origin,
        /// not a local zero.
        /// </summary>
        public override Vector3 GetFlyItemTargetPosition(GoodsTypeDef goodsTypeDef) {
            Vector3 targetVecPos;
            switch (goodsTypeDef) {
                case GoodsTypeDef.ExpBook:
                    targetVecPos = ButtonHero.position;
                    break;
                case GoodsTypeDef.Material:
                    targetVecPos = ButtonFood.position;
                    break;
                case GoodsTypeDef.UnlimitedPower:
                    targetVecPos = PowerGameObject.transform.position;
                    break;
                default:
                    targetVecPos = Vector3.zero;
                    break;
            }
            targetVecPos = Transform.InverseTransformPoint(targetVecPos);
            targetVecPos.z = 0;
            return targetVecPos;
        }

        [ComponentEvent("PanelBG/PanelTop/Head/BG")]
        public async UniTaskVoid OnBtnHeadClick() {
            await View.CreateTopView<SettingPanel>(GetDestroyCancellationToken());
        }

        /// <summary>
        /// targetUi 1 covers the top panel, 2 the goods-task area, task panel and activities, and 3
        /// the gift and right-bottom panels. Value 4 matches all three checks. Any other value
        /// changes nothing.
        /// </summary>
        protected override void GMSetUiState(int targetUi, bool isShow) {
            if (targetUi == 1 || targetUi == 4) {
                PanelTop.gameObject.SetActive(isShow);
            }

            if (targetUi == 2 || targetUi == 4) {
                ImageGoodsTaskContent.gameObject.SetActive(isShow);
                PanelTask.gameObject.SetActive(isShow);
                PanelActivityObj.SetActive(isShow);
            }

            if (targetUi == 3 || targetUi == 4) {
                PanelGift.gameObject.SetActive(isShow);
                PanelRightBottom.gameObject.SetActive(isShow);
            }
        }

        protected override int GetBindingDepth() {
            return 2;
        }

        [Event(EventIdDef.MaterialCollectComplete)]
        public void OnMaterialAddAnimation(IEvent e) {
            AnimationUtils.ResetThenPlayByName(ButtonFoodImage, ButtonImageAnimationOnceName, true);
        }

        [Event(EventIdDef.DailyTaskUpdateState)]
        public void OnTaskStateUpdate(IEvent e) {
            CheckAndOpenTaskEffect();
        }

        /// <summary>
        /// Reads the daily-task module. The badge and the available image both follow
        /// JudgeCurrentAvailable, and the counter shows finished over total.
        /// </summary>
        private void CheckAndOpenTaskEffect() {
            var module = View.GetModule<DailyTaskModule>();
            var isAvailable = module.JudgeCurrentAvailable();
            BadgeTaskBG.SetActive(isAvailable);
            ImageAvailable.SetActive(isAvailable);
            TextTaskValue.text = $"{module.GetCurrentFinishCount()}/{module.GetCurrentTaskCount()}";
        }

        [Event(EventIdDef.GameTaskUpdateState)]
        public void OnGameTaskStateUpdate(IEvent e) {
            CheckAndOpenGameTaskEffect();
        }

        /// <summary>
        /// The game-task badge follows CheckTaskCanRecv only. The button's own visibility is set in
        /// OnOpen.
        /// </summary>
        private void CheckAndOpenGameTaskEffect() {
            var module = View.GetModule<GameTaskModule>();
            var isAvailable = module.CheckTaskCanRecv();
            BadgeGameTask.SetActive(isAvailable);
        }

        private const int MainTaskItemMaxCount = 4;
        /// <summary>
        /// Task ids in display order for MainTaskContent. The second list holds ids whose items are
        /// still being flown in; they stay hidden until OnMainTaskItemUpdate with IsAddNewTask
        /// removes them.
        /// </summary>
        private readonly List<int> _taskIds = new();
        private readonly List<int> _addTaskIds = new();

        /// <summary>
        /// Background size used whenever at least one main task is listed.
        /// </summary>
        private static readonly Vector2 TaskBgSize = new Vector2(94.51f, 380.11f);
        /// <summary>
        /// The current guide arrow. Any previous arrow is recycled before a new one is chosen.
        /// </summary>
        private ArrowItem _arrowItem;

        /// <summary>
        /// TaskType 3 points at the order button and 11 at the energy button. Type 7 creates no
        /// arrow here and instead asks the scene to point to the next area. Every other type points
        /// at the shop.
        /// </summary>
        [Event(EventIdDef.AddUIArrow)]
        public async UniTaskVoid OnAddUIArrow(IEvent e) {
            DailyTaskFindType taskType = (DailyTaskFindType)(e.GetContext());
            if (_arrowItem) _arrowItem.Recycle();
            switch (taskType.TaskType) {
                case 3:
                    _arrowItem = await CreateSubView<ArrowItem>(OrderArrow.transform);
                    break;
                case 7:
                    GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.PointToSceneNextAreaArrow);
                    break;
                case 11:
                    _arrowItem = await CreateSubView<ArrowItem>(EnergyArrow.transform);
                    break;
                default:
                    _arrowItem = await CreateSubView<ArrowItem>(ShopArrow.transform);
                    break;
            }
        }
        
        /// <summary>
        /// A complete order wins: it shows ImageComplete and BadgeFoodBG and hides both badge
        /// parents and ImageMaking. With no complete order, the badge parents show and ImageMaking
        /// follows HasMakingOrder.
        /// </summary>
        private void RefreshOrderState() {
            var module = View.GetModule<OrderModule>();

            var hasCompleteOrder = module.HasCompleteOrder();
            ImageComplete.gameObject.SetActive(hasCompleteOrder);
            BadgeParent.gameObject.SetActive(!hasCompleteOrder);
            RedEffectParent.gameObject.SetActive(!hasCompleteOrder);
            var hasMakingOrder = module.HasMakingOrder();
            ImageMaking.gameObject.SetActive(hasMakingOrder && !hasCompleteOrder);
            BadgeFoodBG.gameObject.SetActive(hasCompleteOrder);
        }

        [Event(EventIdDef.OrderStateChanged)]
        public void OnOrderStateChanged(IEvent e) {
            RefreshOrderState();
        }

        [Event(EventIdDef.PlaceOrderSuccess)]
        public void OnPlaceOrderSuccess(IEvent e) {
            RefreshOrderState();
        }
        
        [Event(EventIdDef.OrderMaterialRefresh)]
        public void OnOrderMaterialRefresh(IEvent e) {
            RefreshOrderState();
        }

        /// <summary>
        /// Acts only when value 2006 is exactly 1, so a receipt hides the bottle button.
        /// </summary>
        [Event(EventIdDef.AdBottleReceived)]
        public void OnAdBottleReceived(IEvent e) {
            var configReader = GameApp.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2006) != 1) {
                return;
            }
            ButtonBottle.gameObject.SetActive(false);
        }

        /// <summary>
        /// Likewise requires value 2006 to be exactly 1 before the bottle button is shown again.
        /// </summary>
        [Event(EventIdDef.AdBottleCreated)]
        public void OnAdBottleCreated(IEvent e) {
            var configReader = GameApp.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2006) != 1) {
                return;
            }
            ButtonBottle.gameObject.SetActive(true);
        }
   
        /// <summary>
        /// Ignores non-shop activities. An open activity shows the marker when the server time fits
        /// its class: Local checks only now &lt; CloseTime, while Sever and SeverNoLimit need
        /// OpenTime &lt;= now &lt; CloseTime. Any other class always shows it. Every case that
        /// breaks out hides the marker, for example Sever with open 100, close 200 and now 200.
        /// </summary>
        protected override void OnActivityStateRefresh(ActivityObj actObj)
        {
            if (actObj.ActType != ActivityType.Shop)
                return;

            if (actObj.State == ActivityStateType.Open)
            {
                var currentTimeStamp = HotfixApp.Instance().GetNetworkManager()
                    .GetGameServerStamp();

                switch (actObj.ActClass)
                {
                    case ActivityClass.Local:
                        if (currentTimeStamp >= actObj.CloseTime)
                            break;
                        ShopPowerObj.SetActive(true);
                        return;
                    case ActivityClass.Sever:
                        if (currentTimeStamp < actObj.OpenTime || currentTimeStamp >= actObj.CloseTime)
                            break;
                        ShopPowerObj.SetActive(true);
                        return;
                    case ActivityClass.SeverNoLimit:
                        if (currentTimeStamp < actObj.OpenTime || currentTimeStamp >= actObj.CloseTime)
                            break;
                        ShopPowerObj.SetActive(true);
                        return;
                    default:
                        ShopPowerObj.SetActive(true);
                        return;
                }
            }
            ShopPowerObj.SetActive(false);
        }

        /// <summary>
        /// Saves the badge's original sprite first so that RefreshNoAdsTimeUpdate can restore it
        /// when no-ads ends.
        /// </summary>
        protected async UniTask InitNoAdsTimeUpdate() {
            _oldSprite = BadgeAdPowerImage.sprite;
            await RefreshNoAdsTimeUpdate();
        }

        /// <summary>
        /// With an active purchase, it updates the text at once, replaces any running timer with a
        /// one-second one, shows the countdown and swaps the badge sprite. Without one, it stops
        /// the timer, hides the countdown and restores the saved sprite.
        /// </summary>
        private async UniTask RefreshNoAdsTimeUpdate() {
            if (PlayerModule.HasBuyNoAds(out long expireTime)) {
                OnNoAdsRefreshTime();
                StopTimer();
                _timer = AttachTimer(1f, OnNoAdsRefreshTime);
                _isBegin = true;
                ButtonNoAdsTimeBg.transform.gameObject.SetActive(true);
                BadgeAdPowerImage.sprite = await LoadAssetAsync<Sprite>(BadgeNoAdPowerIcon);
            }
            else {
                StopTimer();
                _isBegin = false;
                ButtonNoAdsTimeBg.transform.gameObject.SetActive(false);
                BadgeAdPowerImage.sprite = _oldSprite;
            }
        }
        private Sprite _oldSprite;

        private bool _isBegin;

        /// <summary>
        /// Cancels the running timer and clears the field, so that AttachTimer is never left with a
        /// second timer alongside the first.
        /// </summary>
        private void StopTimer() {
            if (_timer != null) {
                _timer?.Cancel();
                _timer = null;
            }
        }

        /// <summary>
        /// Remaining time is NoAdsExpireTime minus the server time. A positive value is formatted
        /// into the button text. Zero or less re-runs RefreshNoAdsTimeUpdate and dispatches
        /// NoAdsEnd.
        /// </summary>
        private void OnNoAdsRefreshTime() {
            var currentTimeStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            if (PlayerModule.NoAdsExpireTime - currentTimeStamp > 0) {
                ButtonNoAdsText.text = TimeFormatUtils.TimeStampFormatNormal2(
                    PlayerModule.NoAdsExpireTime - currentTimeStamp);
            }
            else {
                RefreshNoAdsTimeUpdate().Forget();
                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.NoAdsEnd);
                return;
            }
        }

        /// <summary>
        /// 收到免广告通知
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.NoAdsBegin)]
        public async UniTaskVoid OnNoAdsBegin(IEvent e) {
            await RefreshNoAdsTimeUpdate();
        }

        /// <summary>
        /// Applies the current order state once on open. After that, the order events keep it
        /// updated.
        /// </summary>
        public void InitOrderComplete(){
            RefreshOrderState();
        }
        /// <summary>
        /// 合成消息
        /// </summary>
        [Event(EventIdDef.MergeTipsShow)]
        public async UniTaskVoid OnMergeTipsShow(IEvent e) {
            // Each check returns silently, leaving the panel as it was: a wrong context type, a
            // non-positive id, a missing config or either goods of GoodType 20.
            if (!(e.GetContext() is MergeTipsContext context)) {
                return;
            }

            if (context.GoodsId <= 0 || context.NextGoodsId <= 0) {
                return;
            }

            var goodsConfig = GoodsUtils.GetGoodsConfig(context.GoodsId);
            var nextGoodsConfig = GoodsUtils.GetGoodsConfig(context.NextGoodsId);
            if (goodsConfig == null || nextGoodsConfig == null) {
                return;
            }
            if (goodsConfig.GoodType == 20 || nextGoodsConfig.GoodType == 20) {
                return;
            }

            // Goods icon sprites live under the objects bundle folder, joined with the config's
            // Resource path.
            var spritePath1 = PathUtils.Combine("Assets/Bundles/Objects/", goodsConfig.Resource);
            var spritePath2 = PathUtils.Combine("Assets/Bundles/Objects/", nextGoodsConfig.Resource);

            ImageIcon1.sprite = await LoadAssetAsync<Sprite>(spritePath1);
            ImageIcon2.sprite = await LoadAssetAsync<Sprite>(spritePath2);

            // IconScale is a percentage multiplied by 0.8. For example, 125 gives 1.25 × 0.8 =
            // 1.0, and 0 or below falls back to 0.8.
            float scale = goodsConfig.IconScale > 0 ? goodsConfig.IconScale / 100f : 1f;
            scale *= 0.8f;
            
            ImageIcon1.transform.localScale = new Vector2(scale, scale);
            scale = nextGoodsConfig.IconScale > 0 ? nextGoodsConfig.IconScale / 100f : 1f;
            scale *= 0.8f;
            ImageIcon2.transform.localScale = new Vector2(scale, scale);

            PanelTips.SetActive(true);
        }
        
        [Event(EventIdDef.MergeTipsHide)]
        public void OnMergeTipsHide(IEvent e) {
            PanelTips.SetActive(false);
        }

        /// <summary>
        /// Hooks the layout group's item callbacks so that each visible item is bound to _taskIds
        /// by index.
        /// </summary>
        private void InitMainTask() {
            MainTaskContent.SetItemEnabledAction(MainTaskItemEnabled);
            MainTaskContent.SetItemDisabledAction(MainTaskItemDisabled);
        }
        
        /// <summary>
        /// Syncs the item count with _taskIds and rebuilds the items, which fires the enable
        /// callbacks again.
        /// </summary>
        private void ResetMainTaskLayoutGroup() {
            MainTaskContent.ItemCount = _taskIds.Count;
            MainTaskContent.ForceRebuildItems(false);
        }
        
        private void ResetTaskBgSize() {
            ImageTaskBg.sizeDelta = _taskIds.Count >= 1 ? TaskBgSize : Vector2.zero;
        }
        
        /// <summary>
        /// Null ids are ignored. On scene entry the ids are merged into _taskIds through
        /// AddMainHomeTask and the list is rebuilt. For new tasks, only the ids are dropped from
        /// _addTaskIds, and no rebuild is triggered here.
        /// </summary>
        [Event(EventIdDef.MainTaskItemUpdate)]
        public void OnMainTaskItemUpdate(IEvent e) {
            var data = (MainTaskRefreshData) e.GetContext();
            if (data.Ids == null) {
                return;
            }
            if (data.IsEnterScene) {
                // 进入场景或者动画完成前的初始化
                View.GetModule<MainTaskModule>().AddMainHomeTask(this._taskIds, data.Ids, true);
                ResetTaskBgSize();
                ResetMainTaskLayoutGroup();
            }
            else if (data.IsAddNewTask) {
                foreach (var id in data.Ids) {
                    _addTaskIds.Remove(id);
                }
            }
        }
        
        /// <summary>
        /// A non-int context is ignored. List.Remove drops the first matching id, and then the
        /// background and the items are resized.
        /// </summary>
        [Event(EventIdDef.MainTaskFinished)]
        public void OnMainTaskFinished(IEvent e) {
            int id;
            if (e.GetContext() is int context) {
                id = context;
            }
            else {
                return;
            }
            _taskIds.Remove(id);
            ResetTaskBgSize();
            ResetMainTaskLayoutGroup();
        }
        
        /// <summary>
        /// Marks the incoming ids as adding, so their list items start hidden, and rebuilds the
        /// list. Then, from the last id to the first, it spawns a flying TaskItem at its source
        /// transform, or at transform 0 when index i has none, waits 300 ms and moves it to
        /// TaskItemPos. Three ids take about 900 ms plus load time.
        /// </summary>
        [Event(EventIdDef.MainTaskItemMoveAnimation)]
        public async UniTaskVoid OnMainTaskAnimation(IEvent e) {
            var data = (MainTaskRefreshData) e.GetContext();
            _addTaskIds.Clear();
            _addTaskIds.AddRange(data.Ids);
                
            // 需要先刷新布局，在处理动画，防止动画显示错位
            View.GetModule<MainTaskModule>().AddMainHomeTask(this._taskIds, data.Ids, false);
            ResetTaskBgSize();
            ResetMainTaskLayoutGroup();
                
            for (var i = data.Ids.Count - 1; i >= 0; i--) {
                var item = await CreateSubView<TaskItem>(this.PanelAnimation.transform, data.Ids[i]);
                item.SetTextName(false);
                item.SetPosition(data.Transforms.ContainsKey(i) ? data.Transforms[i] : data.Transforms[0]);
                var targetPos = TaskItemPos.transform.position;
                await UniTask.Delay(300, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
                item.PlayMoving(targetPos);
            }
        }
        
        /// <summary>
        /// Opens the item for the task at its index and stops if Open fails. The item stays hidden
        /// while its id is still in _addTaskIds. It then registers a guide element named "TaskItem"
        /// plus the id, for example "TaskItem12".
        /// </summary>
        private async UniTaskVoid MainTaskItemEnabled(MainTaskItem item, int index) {
            var taskId = _taskIds[index];
            if (!await item.Open(taskId)) {
                return;
            }
            item.SetShowState(!_addTaskIds.Contains(taskId));

            var name = $"{"TaskItem"}{taskId}";
            _guideModule.RegisterElement(name, item.GetTransform());
        }

        /// <summary>
        /// The index is checked because _taskIds can shrink before an item is disabled. The name
        /// built here must match the one registered in MainTaskItemEnabled.
        /// </summary>
        private void MainTaskItemDisabled(MainTaskItem item, int index) {
            if (_taskIds.Count > index) {
                var name = $"{"TaskItem"}{_taskIds[index]}";
                _guideModule.UnRegisterElement(name);            
            }
        }
        
        /// <summary>
        /// The event context is cast directly to bool and sets whether the shovel button can be
        /// pressed.
        /// </summary>
        [Event(EventIdDef.ShovelUpdated)]
        public void ShovelUpdated(IEvent e) { 
            bool isAvailable = (bool)e.GetContext();
            ButtonShovel.GetComponent<UIButton>().interactable = isAvailable;
        }

        /// <summary>
        /// Registers the guide names "ButtonShop", "ButtonHero" and "HomeGoToButton".
        /// UnRegisterGuideElement must remove the same three names.
        /// </summary>
        private void RegisterGuideElement() {
            var guideModule = View.GetModule<GuideModule>();
            guideModule.RegisterElement("ButtonShop", ButtonShop.transform);
            guideModule.RegisterElement("ButtonHero", ButtonHero.transform);
            guideModule.RegisterElement("HomeGoToButton", ButtonGoTo.transform);
        }
        
        private void UnRegisterGuideElement() {
            var guideModule = View.GetModule<GuideModule>();
            guideModule.UnRegisterElement("ButtonShop");
            guideModule.UnRegisterElement("ButtonHero");
            guideModule.UnRegisterElement("HomeGoToButton");
        }

        /// <summary>
        /// First it resets to a baseline, with the page hidden and every sub-panel active. A
        /// message that does not hide simply shows the page again. Otherwise All keeps the page
        /// hidden, LeftAndRight hides the task, right-bottom and gift panels, and Top hides the
        /// top, goods-task and activity panels.
        /// </summary>
        [Event(EventIdDef.GuideUIOperate)]
        public void OnGuideUIOperate(IEvent e) {
            if (!(e.GetContext() is GuideHideMainHomePageMessage message)) {
                return;
            }

            Transform.gameObject.SetActive(false);
            PanelTask.gameObject.SetActive(true);
            PanelRightBottom.gameObject.SetActive(true);
            PanelGift.gameObject.SetActive(true);
            PanelTop.gameObject.SetActive(true);
            ImageGoodsTaskContent.gameObject.SetActive(true);
            PanelActivityObj.SetActive(true);
            
            if (!message.IsHide) {                
                Transform.gameObject.SetActive(true);
                return;
            }
            
            switch (message.UIPosition) {
                case HideUIPosition.All:
                    Transform.gameObject.SetActive(false);
                    break;
                case HideUIPosition.LeftAndRight:
                    PanelTask.gameObject.SetActive(false);
                    PanelRightBottom.gameObject.SetActive(false);
                    PanelGift.gameObject.SetActive(false);
                    Transform.gameObject.SetActive(true);
                    break;
                case HideUIPosition.Top:
                    PanelTop.gameObject.SetActive(false);
                    ImageGoodsTaskContent.gameObject.SetActive(false);
                    PanelActivityObj.SetActive(false);
                    Transform.gameObject.SetActive(true);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
