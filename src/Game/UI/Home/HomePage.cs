/*
 * Home screen UI item that, when it opens, sets up several game modules. It raises an other-scene
 * bubble cue, builds activity entries and time-limited gift entries for the current scene, shows
 * or hides the daily gift entry, applies UI lock states, and starts a timer that refreshes the
 * daily gift countdown. Activity, gift and dialog entries can also be created later by handlers
 * marked with Event attributes, and these check the same scene and state conditions as the open
 * path. OnClose cancels the timer, recycles activity views and removes the unlock triggers that
 * the open path registered, so the dictionaries and trigger list start empty on the next open.
 * Subclasses supply lock targets and target positions through virtual hooks that return defaults
 * here.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.UIDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Mail;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.UI;
using Hotfix.Game.UI.Activity;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Mail;
using Hotfix.Game.UI.PhotoAlbum;
using Hotfix.Game.UI.Setting;
using Hotfix.Game.UI.TimeLimitGift;
using Hotfix.Game.UI.Travel;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Home
{
    public class HomePage : UIItem
    {
        #region ModuleDef

        /// <summary>
        /// Modules are resolved once per instance through View.GetModule in field initializers and
        /// used for the page's whole lifetime.
        /// </summary>
        protected readonly SceneModule SceneModule = View.GetModule<SceneModule>();
        protected readonly PlayerModule PlayerModule = View.GetModule<PlayerModule>();
        protected readonly ActivityModule ActivityModule = View.GetModule<ActivityModule>();
        protected readonly UniversalTriggerModule TriggerModule = View.GetModule<UniversalTriggerModule>();
        private readonly MailModule _mailModule = View.GetModule<MailModule>();
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly UiBlockingModule _blockingModule = View.GetModule<UiBlockingModule>();
        private readonly DailyGiftModule _dailyGiftModule = View.GetModule<DailyGiftModule>();
        private readonly TimeLimitGiftModule _timeLimitGiftModule = View.GetModule<TimeLimitGiftModule>();

        #endregion

        /// <summary>
        /// Animation state name played on the go-to icon when other-scene drops finish.
        /// </summary>
        protected const string ButtonImageAnimationOnceName = "TongYongSuoFangOnce";

        [SubView("PanelBG/PanelTop/ResourcesGold", resourceType: ResourceType.Gold)]
        public CoinAddCommon GoldResources;

        [SubView("PanelBG/PanelTop/ResourcesDiamond", resourceType: ResourceType.Diamond)]
        public CoinAddCommon DiamondResources;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonSetting")]
        public RectTransform ButtonSetting;

        [Component("PanelBG/PanelTop/ButtonContent/ButtonMail")]
        public RectTransform ButtonMail;

        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo")]
        public Transform ButtonGoTo;

        [Component("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo/Image")]
        public Transform GotoIcon;

        [GameObject("PanelBG/PanelActivity")] public GameObject PanelActivityObj;

        /// <summary>
        /// Badge attached to the go-to button; the extra arguments are passed to the SubView
        /// attribute as given.
        /// </summary>
        [SubView("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo/Badge", 0u, 0u, false, "HomeGotoButton")]
        public BadgeViewV1 BadgeGoto;
        
        #region ActivityDef

        /// <summary>
        /// Activity views keyed by activity id; an existing key stops CreateActivityContent from
        /// building a second view for the same activity.
        /// </summary>
        protected readonly Dictionary<int, ActivityContent> ActivityDic = new Dictionary<int, ActivityContent>();
        /// <summary>
        /// Lockable UI objects keyed by block type, read by InitUIBocking and OnUnlockUI.
        /// </summary>
        protected readonly Dictionary<UiBlockType, GameObject> UiLockDic = new Dictionary<UiBlockType, GameObject>();
        /// <summary>
        /// Triggers registered for still-locked UI, kept so that OnClose can remove any that have
        /// not fired.
        /// </summary>
        private readonly List<Modules.UniversalTriggers.Triggers.IUniversalTrigger> _triggers = new List<Modules.UniversalTriggers.Triggers.IUniversalTrigger>();

        /// <summary>
        /// Order matters here. InitUIDic must run before InitUIBocking, because the lock pass only
        /// touches entries already in UiLockDic. SetTime runs once before StartTimer, so the
        /// countdown shows right away instead of waiting for the first tick. InitGift is awaited,
        /// so gift views exist before base.OnOpen runs, while activity views are fire-and-forget
        /// and may finish later.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            CheckOtherSceneBubble();
            InitActivity();
            await InitGift();
            InitUIDic();
            InitUIBocking();
            SetTime();
            StartTimer();
            return await base.OnOpen(context);
        }

        /// <summary>
        /// Null entries are skipped when recycling because CreateSubView results are stored in
        /// ActivityDic as returned.
        /// </summary>
        protected override bool OnClose()
        {
            StopTimer();
            foreach (var value in ActivityDic.Values)
            {
                if (value != null) value.Recycle();
            }

            // Each registered trigger is removed from the module so its callback can no longer
            // reach this closed page.
            foreach (var o in _triggers)
            {
                TriggerModule.RemoveTrigger(o);
            }

            _triggers.Clear();
            ActivityDic.Clear();
            return base.OnClose();
        }

        #endregion


        #region DailyGift

        [GameObject("PanelBG/PanelGift/DailyGiftContent")]
        public GameObject DailyGiftContent;

        [Component("PanelBG/PanelGift/DailyGiftContent/ImageBG/TimeBG/TimeContent/Text")]
        public UIText DailyGiftTime;

        [GameObject("PanelBG/PanelGift/ScrollView/Viewport/ObjectGroup")]
        public GameObject PanelGiftContent;

        [Component("PanelBG/PanelGift/ScrollView")]
        public RectTransform GiftScrollView;

        private void DailyGiftEnable()
        {
            // With no gift entries in the scroll content, the daily gift entry sits at x -53; with
            // at least one child it moves to x -154. The y value is -50 in both cases.
            var vector = PanelGiftContent.transform.childCount <= 0
                ? new Vector3(-53f, -50f, 0f)
                : new Vector3(-154f, -50f, 0f);
            DailyGiftContent.transform.localPosition = vector;
            DailyGiftContent.SetActive(true);
        }

        private void DailyGiftDisable()
        {
            // Only deactivates when the entry is active, so repeated timer calls do nothing while
            // it is already hidden.
            if (!DailyGiftContent.activeSelf) return;
            DailyGiftContent.SetActive(false);
        }

        /// <summary>
        /// Hides the daily gift and returns when FunctionUtils.GetIntValue(2004) is not 1.
        /// Otherwise it clears the module's recorded content buttons and recreates a view for each
        /// gift in Using state, one at a time, before it decides whether the daily gift is visible.
        /// </summary>
        private async UniTask InitGift()
        {
            var funConf = Singleton<GameApp>.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2004) != 1)
            {
                DailyGiftDisable();
                return;
            }

            _timeLimitGiftModule.ContentBtn.Clear();
            foreach (var info in _timeLimitGiftModule.TimeLimitGiftDic)
            {
                if (info.Value.State != TimeLimitGiftState.Using) continue;
                await CreatGiftContent(info.Value);
            }

            if (_dailyGiftModule.DailyGiftAvailable())
            {
                DailyGiftEnable();
            }
            else
            {
                DailyGiftDisable();
            }
        }

        /// <summary>
        /// Handles gifts created while the page is open, behind the same function check as
        /// InitGift; the creation is not awaited.
        /// </summary>
        [Event(EventIdDef.CreatGiftContent)]
        public void CreatGiftContentEvent(IEvent e)
        {
            var funConf = Singleton<GameApp>.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2004) != 1) return;
            var info = (TimeLimitGiftObj) e.GetContext();
            CreatGiftContent(info).Forget();
        }

        /// <summary>
        /// Once-type gifts, and gifts whose scene list does not include the current scene, are
        /// skipped. Remaining time is ContinueTime minus the server time elapsed since StartTime.
        /// For example, ContinueTime 3600, StartTime 1000 and stamp 4700 give 3600 - 3700 = -100,
        /// so the gift is ended and removed from the module instead of being shown.
        /// </summary>
        private async UniTask CreatGiftContent(TimeLimitGiftObj info)
        {
            if (info.GiftClass == TimeLimitGiftClass.OnceGift) return;
            var sceneId = SceneModule.CurrentSceneId;
            if (!SceneUtils.CheckSceneIdIn(info.GiftScene, sceneId)) return;
            var gameServerStamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if ((info.ContinueTime - (gameServerStamp - info.StartTime)) <= 0)
            {
                _timeLimitGiftModule.GiftOver(info.GiftId);
                _timeLimitGiftModule.RemoveGift(info.GiftId);
                return;
            }

            // The prefab path is the gift's Icon appended to the fixed time-limit gift prefab
            // folder.
            var path = PathUtils.Combine("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/",info.Icon);
            var subView =
                await CreateSubView<TimeLimitGiftContent>(PanelGiftContent.transform, path, false, info);

            // When no sub view comes back, no content button is recorded for the gift.
            if (subView == null)
            {
                return;
            }

            // Moves the new entry to the end of the group so gifts appear in creation order, then
            // records the gift id as a content button in the module.
            subView.SetAsLastSibling();
            _timeLimitGiftModule.AddContentBtn(info.GiftId);
        }

        #endregion

        #region ActivityDef

        /// <summary>
        /// Starts creation for every known activity without awaiting; CreateActivityContent does
        /// the filtering by scene, duplicate id and state.
        /// </summary>
        private void InitActivity()
        {
            foreach (var actInfo in ActivityModule.ActDic)
            {
                CreateActivityContent(actInfo.Value).Forget();
            }
        }

        /// <summary>
        /// If any bubble has IsOtherSceneFlag set, dispatches CreateOtherSceneBubble once with the
        /// go-to icon's screen position from the UI camera.
        /// </summary>
        private void CheckOtherSceneBubble()
        {
            var bubble = _bubbleModule.GetAllBubbleData();
            if (bubble == null) return;
            foreach (var bub in bubble)
            {
                if (!bub.IsOtherSceneFlag) continue;
                var gotoPosition = Singleton<GameApp>.Instance().UICamera.WorldToScreenPoint(GetGotoPosition());
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CreateOtherSceneBubble,
                    gotoPosition);
                break;
            }
        }

        #endregion

        #region UIEvents

        #region ClickEvents

        [ComponentEvent("PanelBG/PanelTop/ButtonContent/ButtonSetting")]
        public async UniTaskVoid OnBtnSettingClick()
        {
            AnimationUtils.ResetAndPlay(ButtonSetting);
            await CreateTopView<SettingPanel>(GetDestroyCancellationToken());
        }

        private MailPanel _mailPanel;

        /// <summary>
        /// _mailPanel stops a second mail panel from being opened. The mail list is loaded first,
        /// and the GameObject check stops panel creation if the page's object is gone after that
        /// await.
        /// </summary>
        [ComponentEvent("PanelBG/PanelTop/ButtonContent/ButtonMail")]
        public async UniTaskVoid OnBtnMailClick()
        {
            if (_mailPanel != null) return;
            AnimationUtils.ResetAndPlay(ButtonMail);
            await _mailModule.InitMailList();
            if (GameObject == null) return;
            var mailPanel = await CreateTopView<MailPanel>(GetDestroyCancellationToken());
            _mailPanel = mailPanel;
        }

        [ComponentEvent("PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo")]
        public async UniTaskVoid OnBtnGoToClick()
        {
            AnimationUtils.ResetAndPlay(ButtonGoTo);
            await CreateTopView<TravelDialog>(GetDestroyCancellationToken());
        }

        [ComponentEvent("PanelBG/PanelGift/DailyGiftContent/ImageBG")]
        public async UniTaskVoid OnBtnDailyGiftClick()
        {
            await CreateTopView<DailyGiftWindow>(GetDestroyCancellationToken());
        }

        [Event(EventIdDef.DropOtherSceneDataFinish)]
        public void OnBubbleDropOtherSceneFinish(IEvent e)
        {
            AnimationUtils.ResetThenPlayByName(GotoIcon, ButtonImageAnimationOnceName);
        }

        [Event(EventIdDef.CreatActivityContent)]
        public void OnCreatActivityContent(IEvent e)
        {
            var actInfo = e.GetContext() as ActivityObj;
            CreateActivityContent(actInfo).Forget();
        }

        [Event(EventIdDef.GMSetUiState)]
        public void OnGMSetUiState(IEvent e)
        {
            // The event context is unpacked as an (int, bool) tuple of target UI and visibility.
            var (targetUi, isShow) = ((int, bool)) e.GetContext();
            GMSetUiState(targetUi, isShow);
        }

        #endregion

        #region ActivityEvents

        /// <summary>
        /// Ignores events whose context is not an int id or whose id is unknown to ActivityModule.
        /// For an activity in Over state, the id is dropped from ActivityDic before the virtual
        /// hook runs.
        /// </summary>
        [Event(EventIdDef.ActivityRefresh)]
        public void OnActivityStateRefresh(IEvent e)
        {
            int key;
            var o = e.GetContext();
            if (o is int i)
            {
                key = i;
            }
            else
            {
                return;
            }

            if (!ActivityModule.ActDic.TryGetValue(key, out var info))
                return;
            if (info.State == ActivityStateType.Over)
            {
                ActivityDic.Remove(key);
            }

            OnActivityStateRefresh(info);
        }

        /// <summary>
        /// Hook for subclasses; empty here.
        /// </summary>
        protected virtual void OnActivityStateRefresh(ActivityObj actObj)
        {
        }

        /// <summary>
        /// The checks run in this order. There must be no existing view, and the current scene must
        /// be in the activity's scene list. For scene ids of 4 or above, when a current scene
        /// exists, its int property 108 must equal the activity id. The module must then allow
        /// creation, and the state must not be Over and the type not ActGift. For example, with
        /// sceneId 5 and property 108 = 12, only activity 12 gets through.
        /// </summary>
        private async UniTaskVoid CreateActivityContent(ActivityObj info)
        {
            var sceneId = SceneModule.CurrentSceneId;
            if (ActivityDic.ContainsKey(info.ActivityId) || !info.SceneIds.Contains(sceneId)) return;
            if (sceneId >= 4)
            {
                var scene = SceneModule.CurrentScene;
                if (scene != null)
                {
                    var propertyInt = scene.GetIntProperty(108);
                    if (propertyInt != info.ActivityId) return;
                }
            }

            if (!ActivityModule.CheckCreateActivity(info))
            {
                return;
            }

            if (info.State == ActivityStateType.Over) return;
            if (info.ActType == ActivityType.ActGift ) return;
            var parent = PanelActivityObj.transform as RectTransform;
            // Activity views are parented under the activity panel, using the activity's own
            // prefab path and the activity as context.
            var content = await CreateSubView<ActivityContent>(parent, prefab: info.PrefabPath, context: info);
            ActivityDic.Add(info.ActivityId, content);

            // Activity elves are requested only for open activities that have bubbles and whose
            // activity scene is the current scene.
            if (info.State == ActivityStateType.Open && info.BubbleDic.Count > 0)
            {
                var actSceneId = info.GetActivitySceneId();
                if (sceneId == actSceneId)
                {
                    Singleton<GameApp>.Instance().GetEventDispatcher()
                        .DispatchEvent(EventIdDef.CreateAllActivityElf, info);
                }
            }
        }

        #endregion

        #region TargetPosMethods

        /// <summary>
        /// These target hooks return Vector3.zero or false here; subclasses override them to give
        /// real values.
        /// </summary>
        public virtual Vector3 GetResourcesTargetPosition(ResourceType resourceType)
        {
            return Vector3.zero;
        }

        public virtual Vector3 GetFlyItemTargetPosition(GoodsTypeDef goodsTypeDef)
        {
            return Vector3.zero;
        }

        /// <summary>
        /// World position of the go-to icon, which CheckOtherSceneBubble converts to screen space.
        /// </summary>
        public Vector3 GetGotoPosition()
        {
            return GotoIcon.position;
        }

        public virtual Vector3 GetMaterialTargetPosition()
        {
            return Vector3.zero;
        }

        public virtual Vector3 GetHandBookTargetPosition()
        {
            return Vector3.zero;
        }

        public virtual bool GetHandBookTargetState()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Subclass hook for the GMSetUiState event; empty here.
        /// </summary>
        protected virtual void GMSetUiState(int targetUi, bool isShow)
        {
        }

        #endregion

        #region Timers

        private Timer _timer;

        private void StartTimer()
        {
            // Attaches a timer that calls SetTime, and keeps the handle so that StopTimer can
            // cancel it.
            _timer = AttachTimer(1, SetTime, null, true);
        }

        private void StopTimer()
        {
            if (_timer == null) return;
            Timer.Cancel(_timer);
        }

        /// <summary>
        /// Hides the daily gift when it is unavailable, or when disappear time minus server stamp
        /// is negative. Otherwise it shows the entry with the formatted remaining time. For
        /// example, disappear time 10000 with stamp 9400 shows 600, while stamp 10001 gives -1 and
        /// hides the entry. DailyGiftEnable runs on every tick, so the entry's position follows the
        /// current gift count.
        /// </summary>
        private void SetTime()
        {
            var funConf = Singleton<GameApp>.Instance().GetConfigReader();
            if (FunctionUtils.GetIntValue(2004) != 1) return;
            if (!_dailyGiftModule.DailyGiftAvailable())
            {
                DailyGiftDisable();
                return;
            }

            var gameServerStamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var time = _dailyGiftModule.GetDisappearTime() - gameServerStamp;
            if (time >= 0)
            {
                DailyGiftEnable();
                DailyGiftTime.text = TimeFormatUtils.TimeStampFormatCommon(time);
            }
            else
            {
                DailyGiftDisable();
            }
        }

        #endregion

        #region OpenBlock

        /// <summary>
        /// Only clears the lock targets; in this form no targets are registered, so InitUIBocking
        /// changes nothing unless an override fills UiLockDic.
        /// </summary>
        protected virtual void InitUIDic()
        {
            UiLockDic.Clear();
        }

        /// <summary>
        /// Handles each lock state of the current scene whose id maps to an object. An unlocked
        /// object is shown; a locked one is hidden and given an unlock trigger.
        /// </summary>
        private void InitUIBocking()
        {
            var allLockState = _blockingModule.GetAllLockState(SceneModule.CurrentSceneId);
            foreach (var state in allLockState)
            {
                if (!UiLockDic.TryGetValue((UiBlockType) state.Id, out var obj)) continue;
                obj.SetActive(state.IsUnLocked());
                if (state.IsUnLocked()) continue;
                RegisterUiTrigger(state);
            }
        }

        /// <summary>
        /// Builds trigger arguments from the state's trigger type and condition. Unsupported types
        /// return without registering anything, so that UI stays hidden. localId is copied so the
        /// callback captures only the id.
        /// </summary>
        private void RegisterUiTrigger(UiLockState state)
        {
            var localId = state.Id;
            UniversalTriggerArgs args;
            switch (state.TriggerType)
            {
                case TriggerTypeDef.GetNewGoods:
                    args = new UTAGetNewGoods(state.Condition);
                    break;
                case TriggerTypeDef.ActiveSpecifiedArea:
                    args = new UTAActiveSpecifiedArea(state.Condition);
                    break;
                case TriggerTypeDef.SceneLevelUp:
                    args = new UTASceneLevelUp(SceneModule.CurrentSceneId, state.Condition);
                    break;
                case TriggerTypeDef.GetMainTask:
                    args = new UTAGetMainTask(state.Condition);
                    break;
                default:
                    return;
            }

            _triggers.Add(TriggerModule.AddTrigger(state.TriggerType, args,
                trigger => { OnUnlockUI(trigger, localId); }));
        }

        /// <summary>
        /// Returns without changes when the id has no live object, leaving the trigger registered.
        /// Otherwise it shows the object, records the unlock in the blocking module, and removes
        /// the trigger from both the module and _triggers.
        /// </summary>
        private void OnUnlockUI(Modules.UniversalTriggers.Triggers.IUniversalTrigger trigger, int id)
        {
            var uiId = (UiBlockType) id;
            if (!UiLockDic.TryGetValue(uiId ,out var obj) || obj == null)
                return;
            obj.SetActive(true);
            _blockingModule.ChangeLockState(uiId, true);
            TriggerModule.RemoveTrigger(trigger);
            _triggers.Remove(trigger);
        }

        #endregion

        #region ShowPGInfoDialog

        private PhotoGoodsInfoDialog _photoGoodsInfoDialog;

        /// <summary>
        /// Returns if a dialog is already held, or if the photo album reports state -1 for the
        /// goods id read from property 201. Otherwise it opens a photo goods dialog for the entity
        /// and keeps it.
        /// </summary>
        [Event(EventIdDef.PressShowHandBookInfo)]
        public async UniTaskVoid OnShowHandBookInfo(IEvent e)
        {
            if (_photoGoodsInfoDialog) return;
            var goodsEntity = e.GetContext() as GoodsEntity;
            var goodId = goodsEntity.GetIntProperty(201);
            if (View.GetModule<PhotoAlbumModule>().TryGetState(goodId) == -1)
                return;

            if (_photoGoodsInfoDialog)
                _photoGoodsInfoDialog.Recycle();

            var goodsInfoDialog = await CreateTopView<PhotoGoodsInfoDialog>(GetDestroyCancellationToken(), goodsEntity);
            _photoGoodsInfoDialog = goodsInfoDialog;
        }

        /// <summary>
        /// Recycles the held photo goods dialog when it is still alive.
        /// </summary>
        [Event(SysEventIdDef.ClosePhotoGoodsInfoDialog)]
        public void OnClosePhotoGoodsInfoDialog(IEvent e)
        {
            if (_photoGoodsInfoDialog)
                _photoGoodsInfoDialog.Recycle();
        }

        #endregion
    }
}
