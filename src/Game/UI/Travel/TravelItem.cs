/*
 * Draws one destination entry in the travel list and handles its button. SetData must run before
 * UpdateView: it resolves the scene id from the item index, reads the scene config and works out
 * the unlock state. UpdateView then switches info blocks, tags, button art and materials by scene
 * id and state. The button shows a lock notice, opens the find dialog or switches scene. Activity
 * entries run a countdown that, when it ends, recomputes the unlock state and redraws the item;
 * closing cancels the timer and removes the guide registration.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game.Network;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.Travel;
using Hotfix.Game.UI.Common.Badge;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using UIText = vFrame.UI.UIText;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.Travel
{
    public class TravelItem : UIItem
    {

        [GameObject("ImageSelected")]
        public GameObject ImageSelected;
        
        [GameObject("TagArea")]
        public GameObject TagObj;
        
        [GameObject("TagArea/ImagePowerIcon")]
        public GameObject ImagePowerIcon;
        
        [GameObject("TagArea/ImageBoxIcon")]
        public GameObject ImageBoxIcon;
        
        [GameObject("TextInfo")]
        public GameObject TextInfo;
        
        [GameObject("LockTextInfo")]
        public GameObject LockTextObj;
        
        [GameObject("TimeInfo")]
        public GameObject TimeInfo;
        
        [GameObject("ImageInfo")]
        public GameObject ImageInfo;
        
        [Component("Button")]
        public UIImage Button;
        
        [GameObject("ImageName/ImageGray")]
        public GameObject ImageGray;
        
        [GameObject("ImageTag")]
        public GameObject ImageTag;

        [GameObject("ImageLock")]
        public GameObject ImageLock;

        [Component("ImageBG")]
        public UIImage ImageBg;

        [Component("ImageName/TextName")]
        public UIText TextName;
        
        [Component("Button/TextIsLocked")]
        public UIText TextButtonInfo;
        
        [Component("TextInfo/TextIntroduce")]
        public UIText TextIntroduce;
        
        [Component("LockTextInfo/TextLock")]
        public UIText TextLock;
        
        [Component("TimeInfo/TextTime")]
        public UIText TextTime;

        [Component("ImageInfo/ImageCondition${range}",1,3)]
        public List<UIImage> ImageConditionList;

        [SubView("TagArea/Badge")]
        public BadgeViewV1 Badge;
        
        private readonly ShopModule _shopModule = GetModule<ShopModule>();

        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        
        private readonly TravelModule _travelModule = GetModule<TravelModule>();
        
        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();
        
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        
        private readonly PlayerSyncModule _playerSyncModule = GetModule<PlayerSyncModule>();
        
        private readonly SceneSwitchModule _sceneSwitchModule = GetModule<SceneSwitchModule>();

        /// <summary>
        /// One-based position in the list, set by SetData; it also keys the guide element name.
        /// </summary>
        private int _index;
        private int _sceneId;
        private bool _isUnlock;
        /// <summary>
        /// Drives the button label, button sprite, gray material and click action; SetData sets
        /// Proceed or Locked, and UpdateView can turn a locked scene 3 into LearnMore.
        /// </summary>
        private TravelState _state;
        private XlsxConvert.Auto.SceneConf.SceneConf_Scene_Record _sceneRecord;
        /// <summary>
        /// Server timestamp the countdown runs to: the activity's open time before it opens,
        /// otherwise its close time.
        /// </summary>
        private long _endTime;
        private Timer _timer;

        public void SetData(object context)
        {
            // The context must be a boxed int; any other value makes this cast throw.
            _index = (int)context;
            InitSceneId();
            _sceneRecord = _travelModule.GetSceneConfig(_sceneId);
            _isUnlock = _travelModule.IsTravelUnlock(_sceneRecord.Type, _sceneRecord.Condition);
            _state = _isUnlock ? TravelState.Proceed : TravelState.Locked;
        }

        private void InitSceneId()
        {
            // Indexes 1 to 3 map straight to scene ids 1 to 3. Index 4 and above take the island
            // activity's scene, or 4 when that lookup gives null; for example, index 4 with no
            // activity info gives scene 4.
            if (_index < 4)
            {
                _sceneId = _index;
                return;
            }
            
            var data = _activityModule.GetActivityIslandInfo();
            _sceneId = data?.GetIslandActivitySceneId() ?? 4;
        }

        public void UpdateView()
        {
            // An empty name clears the text instead of localizing an empty key.
            TextName.text = string.IsNullOrEmpty(_sceneRecord.Name) ? "" : LocalizationUtils.GetLocalizedText(_sceneRecord.Name);
            TextIntroduce.text = LocalizationUtils.GetLocalizedText(_sceneRecord.Describe);
            SetLockText();
            // The scene id picks the info blocks: 1 and 3 show the text, 2 adds the condition
            // images, and 4 and 5 show the countdown instead; OpenInfo hides all of them while
            // locked.
            switch (_sceneId)
            {
                case 1:
                    OpenInfo(true, false, false);
                    UpdateMain();
                    break;
                case 2:
                    OpenInfo(true, false, true);
                    UpdateMystery();
                    break;
                case 3:
                    // Scene 3 hides the whole item unless the module reports its bay open. A
                    // locked scene 3 becomes LearnMore, so its button opens the find dialog
                    // instead of a lock notice and it skips the gray material.
                    GameObject.SetActive(_travelModule.IsOpenParadiseBay());
                    OpenInfo(true, false, false);
                    if (!_isUnlock)
                    {
                        _state = TravelState.LearnMore;
                    }
                    break;
                case 4:
                case 5:
                    OpenInfo(false, true, false);
                    UpdateActivity();
                    TimeStart();
                    break;
            }
            
            // No go button for the scene the player is already in; the tag image shows in its
            // place.
            var isShowGoto =  _sceneModule.CurrentSceneId != _sceneId;
            Button.gameObject.SetActive(isShowGoto);
            ImageTag.SetActive(!isShowGoto);

            if (isShowGoto)
            {
                // The localization key ends with the numeric value of the state, so reordering
                // TravelState changes which text each state shows.
                TextButtonInfo.SetLocalizeId($"ID_TRAVEL_BUTTON_{(int)_state}");
                var buttonResPath = GetButtonPath();
                // GetButtonPath gives an empty string for states without art, and the current
                // sprite is then left as it is.
                if (buttonResPath != string.Empty)
                {
                    var image = this.LoadAsset<Sprite>(buttonResPath);
                    Button.sprite = image;
                }
            }

            // Only activity scenes, id 4 or above, show the selected highlight.
            var isShowBG = _sceneId >= 4;
            ImageSelected.SetActive(isShowBG);
            // Only the Locked state gets the gray material and the gray overlay; LearnMore and
            // Proceed use the normal material.
            ImageBg.material = this.LoadAsset<Material>(_state == TravelState.Locked ? "Assets/Bundles/UI/UIView/Travel/Materials/TravelGray.mat" : "Assets/Bundles/UI/UIView/Travel/Materials/TravelNormal.mat");
            ImageGray.SetActive(_state == TravelState.Locked);
            RegisterGuideElement();
        }

        private void SetLockText()
        {
            // The numeric lock type goes through its string form into TravelLockType. A level lock
            // shows the level message with the condition as its argument; any other type shows the
            // record's own text, or nothing when that text is blank.
            if (Enum.TryParse(_sceneRecord.Type.ToString(), out TravelLockType typeStr) && typeStr == TravelLockType.LevelLock)
                {
                TextLock.text = LocalizationUtils.GetLocalizedText("ID_TRAVEL_LEVEL_LOCK", _sceneRecord.Condition);
                }
                else
                {
                    TextLock.text = string.IsNullOrWhiteSpace(_sceneRecord.Text) ? "" : LocalizationUtils.GetLocalizedText(_sceneRecord.Text);
                }
        }

        private void UpdateMain()
        {
            // No tag while already on the main scene. Elsewhere the box icon shows when scene 1
            // has a free special gift left or one of its bubbles is flagged for another scene.
            if (_sceneModule.CurrentSceneId == 1)
            {
                TagObj.SetActive(false);
                return;
            }
            var state = _shopModule.GetFreeGiftNum(1, ShopType.SpecialCommodity) > 0;
            var badgeId = BadgeUtils.CombineBadgeId("GotoListItem", 1);
            TagObj.SetActive(true);
            Badge.SetContext(badgeId);
            ImagePowerIcon.SetActive(false);
            ImageBoxIcon.SetActive(state || HasOtherSceneBubble(1));
        }

        private void UpdateMystery()
        {
            // On the mystery scene itself only the text info shows.
            if (_sceneModule.CurrentSceneId == 2)
            {
                TagObj.SetActive(false);
                TextInfo.SetActive(true);
                ImageInfo.SetActive(false);
                return;
            }
            var isSaleBtnOpen = _shopModule.GetFreeGiftNum(2, ShopType.SpecialCommodity) > 0;
            var isBubbleOpen = HasOtherSceneBubble(2);
            var badgeId = BadgeUtils.CombineBadgeId("GotoListItem", 2);
            TagObj.SetActive(_isUnlock);
            Badge.SetContext(badgeId);
            ImagePowerIcon.SetActive(false);
            ImageBoxIcon.SetActive(false);
            
            // When unlocked, the text info and the condition images exclude each other: the images
            // show if a free gift or an other-scene bubble exists. Image 2 marks the bubble, image
            // 3 the free gift, and image 1 stays hidden, so the list needs at least three entries.
            TextInfo.SetActive(_isUnlock && !isSaleBtnOpen && !isBubbleOpen);
            ImageInfo.SetActive(_isUnlock && (isSaleBtnOpen || isBubbleOpen));
            ImageConditionList[0].gameObject.SetActive(false);
            ImageConditionList[1].gameObject.SetActive(isBubbleOpen);
            ImageConditionList[2].gameObject.SetActive(isSaleBtnOpen);
        }
        
        /// <summary>
        /// Activity entries show no tag or icons.
        /// </summary>
        private void UpdateActivity()
        {
            TagObj.SetActive(false);
            ImagePowerIcon.SetActive(false);
            ImageBoxIcon.SetActive(false);
        }

        /// <summary>
        /// True as soon as any bubble of the given scene has IsOtherSceneFlag set; a null list
        /// counts as none.
        /// </summary>
        private bool HasOtherSceneBubble(int sceneId)
        {
            var list = _bubbleModule.GetBubbleDataBySceneId(sceneId);
            if (list == null)
            {
                return false;
            }
            foreach (var item in list)
            {
                if (item.IsOtherSceneFlag)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Locked items show the lock text and icon and hide all three info blocks, whatever the
        /// flags say.
        /// </summary>
        private void OpenInfo(bool isOpenTextInfo, bool isOpenTimeInfo, bool isOpenImageInfo)
        {
            LockTextObj.SetActive(!_isUnlock);
            ImageLock.SetActive(!_isUnlock);
            TextInfo.SetActive(_isUnlock && isOpenTextInfo);
            TimeInfo.SetActive(_isUnlock && isOpenTimeInfo);
            ImageInfo.SetActive(_isUnlock && isOpenImageInfo);
        }

        /// <summary>
        /// Maps each state to a button sprite path; unknown states give the empty string that
        /// UpdateView skips.
        /// </summary>
        private string GetButtonPath()
        {
            switch (_state)
            {
                case TravelState.Locked:
                    return "Assets/Bundles/UI/UICommon/Buttons/Texures/CopyBtn2.png";
                case TravelState.Proceed:
                    return "Assets/Bundles/UI/UICommon/Buttons/Texures/CopyBtn4.png";
                case TravelState.LearnMore:
                    return "Assets/Bundles/UI/UICommon/Buttons/Texures/CopyBtn1.png";
                default: return "";
            }
        }

        /// <summary>
        /// Non-activity scenes pass 0 to the scene switch; activity scenes pass the island activity
        /// id, or 0 when there is no activity info.
        /// </summary>
        private int GetActivityId()
        {
            if (_sceneId < 4)
            {
                return 0;
            }

            var data = _activityModule.GetActivityIslandInfo();
            return data?.ActivityId ?? 0;
        }

        [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick,SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonClick()
        {
            // Locked shows the record's text as a notification if it has one. LearnMore opens the
            // find dialog on top, bound to this item's destroy token. Proceed and any other state
            // switch to the scene with its activity id.
            switch (_state)
            {
                case TravelState.Locked:
                    if (string.IsNullOrEmpty(_sceneRecord.Text))
                    {
                        break;
                    }
                    
                    Singleton<HotfixApp>.Instance()
                        .GetUIManager()
                        .AddTextNotificationId(_sceneRecord.Text);

                    break;
                case TravelState.LearnMore:
                    await CreateTopView<TravelFindDialog>(GetDestroyCancellationToken());
                    break;
                default:
                    var activityId = GetActivityId();
                    await _sceneSwitchModule.ChangeScene(_sceneId, activityId);
                    break;
            }
        }

        public void RegisterGuideElement()
        {
            // The key uses the item index, so each item registers under its own name; UpdateView
            // calls this on every redraw and OnClose removes it.
            GetModule<GuideModule>().RegisterElement($"SceneItemGoToButton_{_index}", Button.transform);
        }

        public void UnRegisterGuideElement()
        {
            GetModule<GuideModule>().UnRegisterElement($"SceneItemGoToButton_{_index}");
        }

        protected override bool OnClose()
        {
            // Stops the countdown before the base close so SetTime no longer runs for a closed
            // item.
            _timer?.Cancel();
            _timer = null;
            UnRegisterGuideElement();
            return base.OnClose();
        }

        private void TimeStart()
        {
            // Any earlier countdown is cancelled first, so redraws never stack timers;
            // non-activity scenes stop here.
            _timer?.Cancel();
            if (_sceneId < 4)
            {
                return;
            }
            
            var data = _activityModule.GetActivityIslandInfo();
            if (data == null)
            {
                return;
            }
            // A stamp of zero or less, or one already past on the server clock, leaves no timer
            // running.
            _endTime = data.State == EmActivityOpenState.EmActivityOpenState_TO_OPEN ? data.OpenTime : data.CloseTime;
            if (_endTime <= 0)
            {
                return;
            }
            var networkManager = Singleton<HotfixApp>.Instance().GetNetworkManager();
            var leftTime = _endTime - networkManager.GetGameServerStamp();
            if (leftTime <= 0)
            {
                return;
            }
            // SetTime runs now so the text is filled before the one-second timer first fires.
            SetTime();
            _timer = AttachTimer(1f, SetTime, null, true);
        }

        private void SetTime()
        {
            var networkManager = Singleton<HotfixApp>.Instance().GetNetworkManager();
            var leftTime = _endTime - networkManager.GetGameServerStamp();
            
            // When time runs out, the unlock state is recomputed and the item redrawn. That redraw
            // calls TimeStart, which cancels again and stops because the time has passed. For
            // example, an end of 1000 against a server stamp of 1003 gives -3, which is shown as
            // 0.
            if (leftTime <= 0)
            {
                _timer?.Cancel();
                _isUnlock = _travelModule.IsTravelUnlock(_sceneRecord.Type, _sceneRecord.Condition);
                _state = _isUnlock ? TravelState.Proceed : TravelState.Locked;
                UpdateView();
            }
            
            TextTime.text = TimeFormatUtils.TimeStampFormatNormal(leftTime < 0 ? 0 : leftTime);
        }
    }
}
