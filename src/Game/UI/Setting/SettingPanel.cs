/*
 * Runs a settings window with two tabs, one for settings and one for a community list. OnOpen
 * reads the player UID from the network manager and loads toggle, name, icon, language and
 * account-binding state from the setting, player and login modules. It also subscribes to
 * localization changes, and OnClose removes that handler. Third-party binding runs through the SDK
 * manager's login object, then LoginModule.BindPlatform, then stores the login way. Logout asks
 * for confirmation first. Bubble ids handed back by the invite-code dialog are kept so that
 * CloseSelf can move each bubble to the scene before the close animation and Recycle.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Setting;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using DG.Tweening;
using Game.Common;
using UnityEngine.Networking;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.UI;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Sdk;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.UI.Dialog;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;
using Logger = vFrame.Core.Loggers.Logger;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Hotfix.Game.UI.Setting
{
    [Asset("Assets/Bundles/UI/UIView/Setting/Prefabs/SettingPanel.prefab", false)]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Window", false, false)]
    public class SettingPanel : UIPanel
    {
        #region UI Component

        [Component("SafeArea/Setting/ButtonHeadBG/Mask/Icon")]
        public vFrame.UI.UIImage Icon;

        [Component("SafeArea/Setting/MusicSetting/ToggleMusic")]
        public vFrame.UI.UIToggle MusicToggle;

        [Component("SafeArea/Setting/MusicSetting/ToggleSound")]
        public vFrame.UI.UIToggle SoundToggle;

        [Component("SafeArea/Setting/MusicSetting/ToggleCollect")]
        public vFrame.UI.UIToggle CollectToggle;

        [Component("SafeArea/Setting/TextAccountTip")]
        public vFrame.UI.UIText AccountTipText;

        [Component("SafeArea/Setting/ButtonLanguage/Text")]
        public vFrame.UI.UIText LanguageText;

        [Component("SafeArea/Setting/SNSLogin/ButtonFB")]
        public vFrame.UI.UIButton ButtonFb;

        [Component("SafeArea/Setting/InputName")]
        public vFrame.UI.UIInputField InputName;

        [Component("SafeArea/Setting/InputId")]
        public vFrame.UI.UIInputField InputUserId;

        [Component("SafeArea/ImageBG")]
        public vFrame.UI.UIButtonGroup SettingGroup;
        [GameObject("SafeArea/ImageBG/Tab${range}", 0, 1)]
        public List<GameObject> SettingTabs; // the group's tabs: settings, community

        /// <summary>
        /// Items are filled by OnCommunityItemOpen, which gives each item the community entry from
        /// the setting module at the item's own index.
        /// </summary>
        [SubView("SafeArea/Community/ScrollView/Viewport/Content")]
        public UILayoutGroup<CommunityItem> CommunityGroup;

        [GameObject("SafeArea/Setting")]
        public GameObject SettingObj;

        [GameObject("SafeArea/Community")]
        public GameObject CommunityObj;

        [Component("SafeArea/Community/Text")]
        public vFrame.UI.UIText CommunityText;

        [GameObject("SafeArea/Setting/SNSLogin")]
        public GameObject SNSLoginBtnGroup;

        [GameObject("SafeArea/Setting/SNSLogout")]
        public GameObject SNSLogoutBtnGroup;

        [GameObject("SafeArea/Setting/SNSLogout/ButtonFBLogout")]
        public GameObject FBLogoutBtn;

        [GameObject("SafeArea/Setting/SNSLogout/ButtonAppleLogout")]
        public GameObject AppleLogoutBtn;

        [GameObject("SafeArea/Setting/SNSLogout/ButtonUSDKLogout")]
        public GameObject USDKLogoutBtn;

        [GameObject("SafeArea/Setting/SNSLogin/ButtonApple")]
        public GameObject AppleLoginBtn;

        [GameObject("SafeArea/Setting/ButtonDeleteAccount")]
        public GameObject ButtonDeleteAccount;

        [GameObject("SafeArea/Setting/BottomPrivacy")]
        public GameObject BottomPrivacy;

        [GameObject("SafeArea/Setting/BottomPrivacy/ButtonPrivacyClause")]
        public GameObject ButtonPrivacyClause;

        [Component("SafeArea/BubblePos")] public Transform BubblePos;
        
        
        [Component("SafeArea/EffectPos")] public Transform EffectPos;

        #endregion
        /// <summary>
        /// Runs as a field initializer, so the UI manager must already exist when the panel object
        /// is constructed, not only when it opens.
        /// </summary>
        protected readonly RectTransform UIObject =
            HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object");

        #region Modules

        /// <summary>
        /// Each module is fetched once when the panel is constructed, and the same instance is used
        /// for the panel's whole life.
        /// </summary>
        private readonly SettingModule _settingModule = GetModule<SettingModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        private readonly LoginModule _loginModule = GetModule<LoginModule>();
        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();

        #endregion

        /// <summary>
        /// Stays null if the network manager is not the Game.Network type. It is formatted into the
        /// ID field and copied by the copy button.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Holds ids of bubbles added through the invite-code dialog. OnUiBubbleClick closes the
        /// panel only for ids in this list, and CloseSelf moves every listed bubble to the scene
        /// and then replaces the list.
        /// </summary>
        List<ulong> _bubbleIdList = new List<ulong>();


        #region Method

        /// <summary>
        /// The UID is read before InitUI because InitUI calls ModifyLanguageButtonText, which
        /// formats _userId into the ID field. The OnLocalize subscription made here is undone in
        /// OnClose.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            var networkManager = HotfixApp.Instance().GetNetworkManager() as global::Game.Network.NetworkManager;
            if (networkManager != null)
            {
                _userId = networkManager.GetPlayerUID();
            }
            Logger.Info("IsCoolectOn OnOpen");
            _loginWay = LoginModule.GetLoginWayInStorage();
            InitUI();
            GameApp.Instance().GetLocalization().OnLocalize += ModifyLanguageButtonText;
            return await base.OnOpen(context);
        }

        /// <summary>
        /// Set by CloseSelf before its first await, so a close button press and a bubble click
        /// arriving together run the close sequence only once.
        /// </summary>
        private bool _isClickClose;

        /// <summary>
        /// Non-null while the goods-collect confirmation popup is open. OnCollectChange ignores
        /// toggle changes until the popup's close callback clears it.
        /// </summary>
        GoodsCollectPopup _collectPopup;

        private CLoginWay _loginWay;

        private void InitUI()
        {
            MusicToggle.isOn = _settingModule.IsSoundOn();
            SoundToggle.isOn = _settingModule.IsSoundEffectOn();
            CollectToggle.isOn = _settingModule.IsGoodsCollectOn();
            ModifyLanguageButtonText(""); //初始化语言按钮文本
            InputName.text = _playerModule.GetUserName(); //初始化昵称
            RefreshUserIcon();
            SettingGroup.onSelectedChanged.AddListener(OnGroupSelected);
            // Invoking the event directly runs OnGroupSelected(0) at once, which shows the
            // settings page and hides the community page without waiting for a user selection.
            SettingGroup.onSelectedChanged.Invoke(0); // 设置界面

            // The order is enable action, then item count, then rebuild; OnChangeLanguage repeats
            // this same sequence after clearing the items.
            CommunityGroup.SetItemEnabledAction(OnCommunityItemOpen);
            CommunityGroup.ItemCount = _settingModule.GetCommunityCount();
            CommunityGroup.ForceRebuildItems(false);

            var channel = GameApp.Instance().GetGameConfig().channel;
            // The delete-account button appears only for the "AppStoreCN" channel. The privacy
            // footer is always shown, with its clause button hidden.
            ButtonDeleteAccount.SetActive(channel == "AppStoreCN");
            BottomPrivacy.SetActive(true);
            ButtonPrivacyClause.SetActive(false);
        }

        /// <summary>
        /// The string argument is ignored, so the same method serves both as the OnLocalize handler
        /// and as the startup call from InitUI. Each call re-reads the language title, reformats
        /// the localized ID text and refreshes the account-binding area.
        /// </summary>
        private void ModifyLanguageButtonText(string obj)
        {
            LanguageText.text = LanguageDef.LanguageTitleDic[_settingModule.GetCurrentLanguage()];
            InputUserId.text = LocalizationUtils.GetLocalizedText("ID_SETTING_TEXT_USER_ID", _userId);

            // 刷新绑定平台字符
            CheckSnsLogin();
        }

        #region Facebook Login

        private void CheckSnsLogin()
        {
            // The stored login way is the only input. GUEST shows the login buttons, and any other
            // value shows the logout group.
            CLoginWay loginWay = LoginModule.GetLoginWayInStorage();
            Logger.Info(LogTagDef.UI, $"CheckSnsLogin - loginWay: {loginWay.ToString()}");
            if (loginWay == CLoginWay.GUEST)
            {
                ShowNotSnsLogin();
                return;
            }

            ShowSnsLogin(loginWay);
        }

        private void ShowNotSnsLogin()
        {
            ResetSNSBtn();
            SNSLoginBtnGroup.SetActive(true);
            SNSLogoutBtnGroup.SetActive(false);
            // The Apple login button is shown only when running as an iPhone player; on every
            // other platform it stays hidden.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AppleLoginBtn.SetActive(true);
                return;
            }

            AppleLoginBtn.SetActive(false);
        }

        private void ShowSnsLogin(CLoginWay loginWay)
        {
            // Only FACEBOOK and APPLE reveal a specific logout button. Any other way, for example
            // APPLECN, leaves the logout group visible with all three buttons hidden by
            // ResetSNSBtn. The account text shows the third-party user id held by the login
            // module.
            ResetSNSBtn();
            SNSLoginBtnGroup.SetActive(false);
            SNSLogoutBtnGroup.SetActive(true);
            var thirdUserId = _loginModule.GetThirdUserId();
            AccountTipText.text = LocalizationUtils.GetLocalizedText("ID_BANK_NUMBER", thirdUserId);
            switch (loginWay)
            {
                case CLoginWay.FACEBOOK:
                    FBLogoutBtn.SetActive(true);
                    break;
                case CLoginWay.APPLE:
                    AppleLogoutBtn.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Unlike ShowSnsLogin, this leaves the login group and the account tip text untouched and
        /// reveals only the USDK logout button.
        /// </summary>
        private void ShowUSDKLogout()
        {
            ResetSNSBtn();
            SNSLogoutBtnGroup.SetActive(true);
            USDKLogoutBtn.SetActive(true);
        }


        /// <summary>
        /// Hides all three logout buttons so each Show method starts from the same state before
        /// enabling one.
        /// </summary>
        private void ResetSNSBtn()
        {
            FBLogoutBtn.SetActive(false);
            AppleLogoutBtn.SetActive(false);
            USDKLogoutBtn.SetActive(false);
        }

        #endregion

        #region Update User Icon

        // 刷新头像
        private void RefreshUserIcon()
        {
            // The head id is mapped to an icon path. An empty or whitespace path logs a warning
            // and keeps whatever sprite was already shown.
            var iconPath = _playerModule.GetNpcIconPath(_playerModule.GetUserHeadId());
            if (string.IsNullOrWhiteSpace(iconPath))
            {
                UnityEngine.Debug.LogWarning("RefreshUserIcon invalid iconPath!iconPath is empty");
                return;
            }

            Icon.sprite = this.LoadAsset<Sprite>(iconPath);
        }

        #endregion

        #region Select Group

        /// <summary>
        /// Index 0 shows settings and 1 shows community; any other index hides both pages.
        /// </summary>
        private void OnGroupSelected(int selectedIndex)
        {
            Logger.Info("OnGroupSelected selected");
            SettingObj.SetActive(selectedIndex == 0);
            CommunityObj.SetActive(selectedIndex == 1);
        }

        #endregion

        #region Community

        public async UniTaskVoid OnCommunityItemOpen(CommunityItem item, int index)
        {
            // Each item is opened with the entry at its own index, so the module's community count
            // and order must match the ItemCount set on the group.
            await item.Open(_settingModule.GetCommunity(index));
        }

        #endregion

        #region Event

        #region PlayerModule

        [Event(EventIdDef.ChangeUserIcon)]
        public void OnUserIconChanged(IEvent e)
        {
            RefreshUserIcon();
        }

        [Event(EventIdDef.GameLanguageChange)]
        public void OnChangeLanguage(IEvent e)
        {
            // The list is cleared and rebuilt from the module's current count and entries, using
            // the same sequence as InitUI.
            CommunityGroup.ClearItems();
            CommunityGroup.SetItemEnabledAction(OnCommunityItemOpen);
            CommunityGroup.ItemCount = _settingModule.GetCommunityCount();
            CommunityGroup.ForceRebuildItems(false);
        }

        #endregion

        #region Icon

        [ComponentEvent("SafeArea/Setting/ButtonHeadBG")]
        public async UniTaskVoid OnButtonUserIconClick()
        {
            // The icon dialog opens as a child of this panel. The displayed icon changes only when
            // the ChangeUserIcon event calls RefreshUserIcon.
            await CreateSubView<SettingIconDialog>(Transform);
        }

        #endregion

        #region Setting

        [ComponentEvent("SafeArea/Setting/InputName/ButtonEdit")]
        public void OnButtonEditNameClick()
        {
        }

        [ComponentEvent("SafeArea/Setting/InputName", ViewDef.ViewEventType.InputFieldEndEdit)]
        public async UniTaskVoid OnInputNameEndEdit(string content)
        {
            // Raycasts on the input are blocked while the name is saved, so the field cannot be
            // edited again mid-request.
            InputName.image.raycastTarget = false;
            await _playerModule.SetUserName(content);
            // The panel may be closed during the await; when GameObject is gone the method stops
            // without touching the input.
            if (GameObject == null)
            {
                return;
            }

            // Shows the name the player module now holds rather than the typed content, then
            // re-enables input.
            InputName.text = _playerModule.GetUserName();
            InputName.image.raycastTarget = true;
        }

        [ComponentEvent("SafeArea/Setting/InputId/ButtonCopy")]
        public async UniTaskVoid OnButtonCopyUserIdClick()
        {
            // The UID is copied only after the tip view has been created, because the copy follows
            // that await.
            await View.CreateTopView<TipDialog>(GetDestroyCancellationToken(),
                (object)LocalizationUtils.GetLocalizedText("ID_SETTING_COPY_UID"));
            GUIUtility.systemCopyBuffer = _userId;
        }

        #endregion

        #region Sns Login

        [ComponentEvent("SafeArea/Setting/SNSLogin/ButtonFB")]
        public async UniTaskVoid OnButtonFbClick()
        {
            await ThirdLogin(CLoginWay.FACEBOOK);
        }

        [ComponentEvent("SafeArea/Setting/SNSLogin/ButtonApple")]
        public async UniTaskVoid OnAppleBtnClick()
        {
            // The "AppStoreCN" channel binds with APPLECN and every other channel with APPLE; the
            // Apple logout button uses the same mapping.
            var channel = GameApp.Instance().GetGameConfig().channel;
            if (channel == "AppStoreCN")
            {
                await ThirdLogin(CLoginWay.APPLECN);
            }
            else
            {
                await ThirdLogin(CLoginWay.APPLE);
            }
        }

        public async UniTask ThirdLogin(CLoginWay loginWay)
        {
            // Without an SDK login object for this way, a login-failure notification is shown and
            // nothing else happens.
            var thirdLogin = HotfixApp.Instance().GetSdkManager().GetCurrentObj((loginWay));
            if (thirdLogin == null)
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_LOGIN_LOSE");
                return;
            }

            // Attaches a 0.1-second timer that calls SdkUpdate, so the SDK manager gets Update
            // calls while the login below is awaited.
            AttachTimer(0.1f, SdkUpdate);
            var loginResult = await thirdLogin.Login(GetDestroyCancellationToken());
            if (!loginResult.Success)
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_LOGIN_LOSE");
                return;
            }

            var channelName = LoginModule.GetChannelNameByWay(loginWay);
            var res = await _loginModule.BindPlatform(loginResult.Appid, loginResult.UserId, loginResult.Token,
                loginWay);
            // When the server bind fails, the SDK is logged out so its session does not stay
            // signed in to an account that was not bound; no notification is shown.
            if (!res.Ok)
            {
                thirdLogin.LoginOut();
                return;
            }

            // The third-party id and login way are stored before CheckSnsLogin, which reads both
            // to switch to the logout view and fill the account text.
            _loginModule.SetThirdUserId(loginResult.UserId);
            LoginModule.SetLoginWayInStorage(loginWay);
            CheckSnsLogin();
        }

        private void SdkUpdate()
        {
            HotfixApp.Instance().GetSdkManager().Update();
        }

        [ComponentEvent("SafeArea/Setting/SNSLogout/ButtonFBLogout")]
        public async UniTaskVoid OnButtonFbLogoutClick()
        {
            await SnsLogoutClick(CLoginWay.FACEBOOK);
        }

        [ComponentEvent("SafeArea/Setting/SNSLogout/ButtonAppleLogout")]
        public async UniTaskVoid OnButtonAppleLogoutClick()
        {
            var channel = GameApp.Instance().GetGameConfig().channel;
            if (channel == "AppStoreCN")
            {
                await SnsLogoutClick(CLoginWay.APPLECN);
            }
            else
            {
                await SnsLogoutClick(CLoginWay.APPLE);
            }
        }

        [ComponentEvent("SafeArea/Setting/SNSLogout/ButtonUSDKLogout")]
        public async UniTaskVoid OnButtonUSDKLogoutClick()
        {
            var loginWay = ChannelDef.ChannelNameToLoginWay(GameApp.Instance().GetGameConfig().channel);
            await SnsLogoutClick(loginWay);
        }

        public async UniTask SnsLogoutClick(CLoginWay loginWay)
        {
            // Opens a confirm dialog on top. The red button only returns true, and the green
            // button performs the logout.
            var popup = await View.CreateTopView<SimpleDialogPanel>(GetDestroyCancellationToken(),
                new DialogContext(LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS"),
                    LocalizationUtils.GetLocalizedText("ID_DIALOG_CONTENT_TEXT_LOGOUT"), "ID_BUTTON_CANCLE",
                    "ID_BUTTON_CONFIRM"));
            popup.SetRedButtonClickListener(() => { return true; });
            popup.SetGreenButtonClickListener(() =>
            {
                var thirdLogin = HotfixApp.Instance().GetSdkManager().GetCurrentObj((loginWay));
                if (thirdLogin == null)
                {
                    // Returns false without logging out or dispatching anything when no SDK object
                    // exists for the way.
                    return false;
                }

                // The steps run in this order: SDK logout, the UserLogout event, storing GUEST,
                // then clearing the third-login flag.
                thirdLogin.LoginOut();

                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UserLogout, null);
                LoginModule.SetLoginWayInStorage(CLoginWay.GUEST);
                _loginModule.SetThirdLogin(false);

                // The application quits unless the stored login way reads OPPO or VIVO.
                if (LoginModule.GetLoginWayInStorage() != CLoginWay.OPPO &&
                    LoginModule.GetLoginWayInStorage() != CLoginWay.VIVO)
                {
                    ApplicationUtils.Quit();
                }

                return true;
            });
        }

        #endregion

        #region Music

        [ComponentEvent("SafeArea/Setting/MusicSetting/ToggleMusic", ViewDef.ViewEventType.ToggleValueChange)]
        public void OnMusicChange(bool isOn)
        {
            _settingModule.MusicChange(isOn);
        }

        [ComponentEvent("SafeArea/Setting/MusicSetting/ToggleSound", ViewDef.ViewEventType.ToggleValueChange)]
        public void OnSoundChange(bool isOn)
        {
            Logger.Info("IsCoolectOn3333333");
            _settingModule.SoundChange(isOn);
        }

        /// <summary>
        /// Example: collect is on in the module and the user unchecks the toggle. The toggle is
        /// forced back on and the confirmation popup opens, while the module setting is left
        /// unchanged. In every other case the current toggle value is saved directly to the module.
        /// </summary>
        [ComponentEvent("SafeArea/Setting/MusicSetting/ToggleCollect", ViewDef.ViewEventType.ToggleValueChange)]
        public async void OnCollectChange(bool isOn)
        {
            if (_collectPopup != null)
            {
                return;
            }

            Logger.Info("isOn: {0}, CollectToggle.isOn: {1}, IsCoolectOn: {2}", isOn, CollectToggle.isOn,
                _settingModule.IsGoodsCollectOn());
            if (_settingModule.IsGoodsCollectOn() && !CollectToggle.isOn && !isOn)
            {
                CollectToggle.isOn = true;
            }

            if (_settingModule.IsGoodsCollectOn() && !isOn)
            {
                Logger.Info("IsCoolectOn2222");
                var popup = await View.CreateTopView<GoodsCollectPopup>(GetDestroyCancellationToken());
                _collectPopup = popup;
                if (_collectPopup != null)
                {
                    _collectPopup.SetCloseFunc(OnGoodsCollectPopupPanelClose);
                }
            }
            else
            {
                _settingModule.GoodsCollectChange(CollectToggle.isOn);
            }
        }

        public void CollectChange(bool isOn)
        {
            // Sets the toggle and the module together. This is reached from the
            // SettingGoodsCollect event, which carries the outcome decided outside this panel.
            CollectToggle.isOn = isOn;
            _settingModule.GoodsCollectChange(isOn);
        }

        private int OnGoodsCollectPopupPanelClose()
        {
            // Clearing the field lets OnCollectChange react to the toggle again.
            _collectPopup = null;
            return 0;
        }

        [Event(EventIdDef.SettingGoodsCollect)]
        public void SettingGoodsCollect(IEvent e)
        {
            // Unboxing the context to bool throws InvalidCastException if the event carries
            // anything else.
            bool isOn = (bool) e.GetContext();
            CollectChange(isOn);
        }

        #endregion

        #region Language

        [ComponentEvent("SafeArea/Setting/ButtonLanguage")]
        public async UniTaskVoid OnBtnLanguageClick()
        {
            await CreateSubView<SetiingLanguageDialog>(Transform);
        }

        #endregion

        #region Privacy

        [ComponentEvent("SafeArea/Setting/BottomPrivacy/ButtonPrivacyClause")]
        public void OnBtnPrivacyClauseClick()
        {
            //打开隐私条款
            string url = HotfixApp.Instance().GetSdkManager().GetStringValue("privacy", "serviceUrl", "");
            // The URL comes from the SDK manager's "privacy" values with an empty default; an
            // empty URL opens nothing.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            UnityEngine.Application.OpenURL(url);
        }

        [ComponentEvent("SafeArea/Setting/BottomPrivacy/ButtonPrivacyPolicy")]
        public void OnBtnPrivacyPolicyClick()
        {
            //打开隐私政策
            string url = HotfixApp.Instance().GetSdkManager().GetStringValue("privacy", "privacyUrl", "");
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            UnityEngine.Application.OpenURL(url);
        }

        #endregion

        #region Account Deletion

        [ComponentEvent("SafeArea/Setting/ButtonDeleteAccount")]
        public async UniTaskVoid OnButtonDeleteAccountClicked()
        {
            // Opens the account-deletion confirmation on top of this panel; nothing else happens
            // here.
            var panel = await View.CreateTopView<AccountDeletionConfirmDialog>(GetDestroyCancellationToken());
        }


        [ComponentEvent("SafeArea/Setting/ButtonInviteCode")]
        public async UniTaskVoid OnButtonInviteCodeClick()
        {
            Logger.Info("OnButtonInviteCodeClick");
            // The context passes the bubble and effect anchor transforms to the dialog. SetHandler
            // makes every bubble id it reports go to OnAddBubble.
            SettingDataContext context = new SettingDataContext(BubblePos, EffectPos);
            var dialog = await CreateSubView<InviteCodeDialog>(Transform, context);
            dialog.SetHandler(OnAddBubble);
        }

        public void OnAddBubble(ulong bubbleId)
        {
            _bubbleIdList.Add(bubbleId);
        }

        [Event(EventIdDef.OnUiBubbleClick)]
        public async UniTaskVoid OnUiBubbleClick(IEvent e)
        {
            var context = e.GetContext();
            // Only a ulong context naming a bubble from this panel's list closes it; any other
            // context is ignored.
            if (context is ulong bubbleId)
            {
                if (_bubbleIdList.Contains(bubbleId))
                {
                    await CloseSelf();
                }
            }
        }
        #endregion

        #region Close Btn

        private async UniTask CloseSelf()
        {
            // Returns at once if a close is already running or the panel's GameObject is gone.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            foreach (var bubbleId in _bubbleIdList)
            {
                _bubbleModule.MoveBubbleToScene(bubbleId);
            }

            // The list is replaced before the animation starts, so ids added later are not moved
            // by this close.
            _bubbleIdList = new List<ulong>();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            // Recycle runs only after the close animation completes.
            Recycle();
        }

        /// <summary>
        /// 关闭按钮2选1
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/ButtonClose")]
        [ComponentEvent("/")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await CloseSelf();
        }

        #endregion

        #endregion

        protected override bool OnClose()
        {
            // Removes the handler added in OnOpen, so localization changes after close no longer
            // write to this panel's texts.
            GameApp.Instance().GetLocalization().OnLocalize -= ModifyLanguageButtonText;
            return base.OnClose();
        }

        #endregion
    }
}
