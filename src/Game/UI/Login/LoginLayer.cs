/*
 * Runs the login screen: it picks which login controls to show, enforces the privacy-agreement
 * checkbox, and drives guest or SDK-based login through to the home state. OnOpen sets up the logo
 * and privacy widgets, then calls InitLogin. InitLogin reads the configured channel, or the login
 * way stored from the last session, and shows one of three layouts: the play button only, guest
 * plus other-login, or a single channel panel. It may also start an automatic login. Button
 * handlers and the ThirdLoginSuccess event all pass through ThirdPartyLogin or GuestLoginPlay.
 * These share the isLogining flag and the _loginWay field, and each ends either in a HomeState
 * change or in an error dialog.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Game.Constant;
using Game.Network;
using System;
using System.Threading;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Sdk;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.GameStates;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Dialog;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;

using LogTagDef = Game.Constant.LogTagDef;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Login
{
    /// <summary>
    /// The view is built from this prefab, and each [Component] field below is bound by its path
    /// under that prefab, so renaming a prefab node breaks the binding. The layer declares its
    /// login background music through the attribute.
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/Login/Prefabs/LoginLayer.prefab")]
    [UIView("Layer", false, true)]
    [BackgroundMusic(MusicIdDef.Login)]
    public class LoginLayer : UILayer
    {
        /// <summary>
        /// Module handles are resolved once, when the field is initialised, and reused by every
        /// login path.
        /// </summary>
        private readonly LoginModule _loginModule = GetModule<LoginModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        /// <summary>
        /// Chooses what the play button does: guest login when GUEST, otherwise the SDK login for
        /// this way. InitLogin, ThirdLoginSuccess and a failed third-party login all overwrite it.
        /// </summary>
        private CLoginWay _loginWay;  //登录方式
        /// <summary>
        /// One PlayerPrefs key holds the privacy-read state for both toggles. 1 means read, and any
        /// other value means not read.
        /// </summary>
        private const string kPrivacyReadPerfKey = "PrivacyReadPerfKey";
        /// <summary>
        /// Re-entry guard shared by GuestLoginPlay and ThirdPartyLogin. While it is true, a second
        /// login attempt returns false at once. Every exit path resets it.
        /// </summary>
        private bool isLogining;

        /// <summary>
        /// Holds the machine code sent to the server on both guest and third-party login, so it is
        /// read even when the field is hidden.
        /// </summary>
        [Component("SafeArea/InputField")] public UIInputField InputField; //账号
        [Component("SafeArea/PlayBtn")] public Transform BtnPlay; // 开始游戏按钮
        [Component("SafeArea/iOSLoginPannel")] public Transform iOSOtherLogin; // IOS 其他登录方式
        [Component("SafeArea/AndroidLoginPannel")] public Transform androidOtherLogin; // AndRoid  其他登录方式
        [Component("SafeArea/TapTapLoginPanel")] public Transform taptapLogin; // TapTap 登录
        [Component("SafeArea/HuaWeiLoginPanel")] public Transform huaweiLogin; // 华为 登录
        [Component("SafeArea/OppoLoginPanel")] public Transform oppoLogin; // Oppo 登录
        [Component("SafeArea/VivoLoginPanel")] public Transform vivoLogin; // Vivo 登录
        [Component("SafeArea/XiaomiLoginPanel")] public Transform xiaomiLogin; // 小米 登录
        [Component("SafeArea/MeizuLoginPanel")] public Transform meizuLogin; // 魅族 登录
        [Component("SafeArea/UWPLoginPanel")] public Transform uwpLogin; // UWP 登录
        [Component("SafeArea/MgLoginPanel")] public Transform mgLogin; // MG 登录
        [Component("SafeArea/QuickLoginPanel")] public Transform quickLogin; // Quick 登录
        [Component("SafeArea/QuickHwOppoLoginPanel")] public Transform quickHwOppoLogin; // Quick Hw Oppo 登录
        [Component("SafeArea/QuickHwVivoLoginPanel")] public Transform quickHwVivoLogin; // Quick Hw Vivo 登录
        [Component("SafeArea/QuickHwXiaomiLoginPanel")] public Transform quickHwXiaomiLogin; // Quick Hw Xiaomi 登录
        [Component("SafeArea/QuickHwOnestoreLoginPanel")] public Transform quickHwOnestoreLogin; // Quick Hw Onestore 登录
        
        [Component("SafeArea/ImageTitle")] public Transform Logo_Chinese;    // 中文logo
        [Component("SafeArea/ImageTitle_MergeFuture")] public Transform Logo_Chinese_MergeFuture;    // MergeFuture中文logo
        [Component("SafeArea/ImageTitle_English")] public Transform Logo_English;    //英文 logo
        
        [Component("SafeArea/Nppa")] public Transform nppa;    // 防沉迷
        [Component("SafeArea/Nppa_MergeFuture")] public Transform nppa_MergeFuture; // 防沉迷 文字背景框
        [Component("SafeArea/Nppa_New")] public Transform nppa_New; // 防沉迷 

        [Component("SafeArea/Privacy")] public Transform privacy;
        [Component("SafeArea/Privacy2")] public Transform privacy2;
        [Component("SafeArea/Privacy/ToggleRead")] public UIToggle toggleRead;
        [Component("SafeArea/Privacy2/ToggleRead")] public UIToggle toggleRead2;
        [Component("SafeArea/Privacy2/ButtonPrivacy/Text")] public UIText privacy2Text;

		/// <summary>
		/// The privacy toggle that the read and validate methods consult. OnOpen points it at
		/// toggleRead2, and that must happen before ReadPrivacyState runs or it would be null.
		/// </summary>
		public UIToggle toggle;
        /// <summary>
        /// Order matters here: toggle is assigned and the pref is written before ReadPrivacyState
        /// reads them, and InitLogin runs last so that it sees the final widget states.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // A release value of 0 shows the account input field. Any other value hides it. In
            // both cases the field is filled with the stored login info, because the login calls
            // read it.
            if(GameApp.Instance().GetGameConfig().release == 0) {
                // 测试服
                InputField.gameObject.SetActive(true);
                var loginInfo1 = LoginModule.GetLoginInfo();
                InputField.text = loginInfo1;
            } else {
                // 正式服
                InputField.gameObject.SetActive(false);
                var loginInfo = LoginModule.GetLoginInfo();
                InputField.text = loginInfo;
            }


			// Fixed presentation: the Chinese logo and the Privacy2 block are shown, and the other
			// logo, every nppa variant and the first privacy block are hidden.
			Logo_Chinese.gameObject.SetActive(true);
			Logo_English.gameObject.SetActive(false);
			Logo_Chinese_MergeFuture.gameObject.SetActive(false);
			nppa.gameObject.SetActive(false);
			nppa_New.gameObject.SetActive(false);
			nppa_MergeFuture.gameObject.SetActive(false);
			privacy.gameObject.SetActive(false);
			privacy2.gameObject.SetActive(true);
            toggle = toggleRead2;
            // The read flag is stored as 1 on every open, so ReadPrivacyState below always turns
            // the toggle on at this point.
            PlayerPrefs.SetInt(kPrivacyReadPerfKey, 1); 

            ReadPrivacyState();
            //被踢或者初次
            InitLogin();
            Logger.Info(LogTagDef.View, "On LoginLayer Open");
            return true;
        }
        
        // 隐私协议
        private void ReadPrivacyState()
        {
            // A missing key reads as the int default 0, so the toggle is off unless the stored
            // value is exactly 1.
            var read = PlayerPrefs.GetInt(kPrivacyReadPerfKey, default);
            Logger.Info(LogTagDef.View, "Read player privacy read state: {0}", read);
            toggle.isOn = read == 1;
        }
        
        private bool ValidateAndAlertPrivacyReadState()
        {
            // The checkbox is only enforced on channels that ChannelDef treats as USDK logins.
            // Other channels pass even when the toggle is off.
            if (ChannelDef.IsUSDKLogin(GameApp.Instance().GetGameConfig().channel) && !toggle.isOn)
            {
                // Shows a localized text notification and returns false, so callers abort before
                // any SDK or server call.
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_LOGIN_PLEASE_READ_PRIVACY_FIRST");
                return false;
            }
            return true;
        }
        
        [ComponentEvent("SafeArea/Privacy/ToggleRead", ViewDef.ViewEventType.ToggleValueChange)]
        public void ToggleReadChange(bool value)
        {
            // Save is called right after the write so the choice survives a process kill.
            // Toggle2ReadChange writes the same key, so the last toggle changed wins.
            PlayerPrefs.SetInt(kPrivacyReadPerfKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }

        [ComponentEvent("SafeArea/Privacy2/ToggleRead", ViewDef.ViewEventType.ToggleValueChange)]
        public void Toggle2ReadChange(bool value)
        {
            PlayerPrefs.SetInt(kPrivacyReadPerfKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
        
        [ComponentEvent("SafeArea/AndroidLoginPannel/OtherLogin")]
        public async UniTaskVoid OnOtherClick()
        {
            Logger.Info(LogTagDef.View, "OnOtherLoginWay Open");
            // Opens the LoginWays view on top. The destroy token cancels the open if this layer
            // goes away first.
            await CreateTopView<LoginWays>(GetDestroyCancellationToken());
        }

        [ComponentEvent("SafeArea/iOSLoginPannel/OtherLogin")]
        public async UniTaskVoid iOSOnOtherClick()
        {
            Logger.Info(LogTagDef.View, "iOSOnOtherClick Open");
            await CreateTopView<LoginWays>(GetDestroyCancellationToken());
        }

        [ComponentEvent("SafeArea/iOSLoginPannel/AppleLogin")]
        public async UniTaskVoid appleLoginClick()
        {
            Logger.Info(LogTagDef.View, "appleLogin");
            // One exact channel string selects the APPLECN way. Every other channel, on this
            // button, uses APPLE.
            if (GameApp.Instance().GetGameConfig().channel == "AppStoreCN")
            {
                await ThirdPartyLoginBtnClick(CLoginWay.APPLECN);
            }
            else
            {
                await ThirdPartyLoginBtnClick(CLoginWay.APPLE);
            }
        }

        /// <summary>
        ///     TapTapLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/TapTapLoginPanel/TapTapLogin")]
        public async UniTaskVoid TapTapLoginClick()
        {
            Logger.Info(LogTagDef.View, "TapTapLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.TAPTAP);
        }

        /// <summary>
        ///     HuaWeiLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/HuaWeiLoginPanel/HuaWeiLogin")]
        public async UniTaskVoid HuaWeiLoginClick()
        {
            Logger.Info(LogTagDef.View, "HuaWeiLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.HUAWEI);

        }

        /// <summary>
        ///     OppoLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/OppoLoginPanel/OppoLogin")]
        public async UniTaskVoid OppoLoginClick()
        {
            Logger.Info(LogTagDef.View, "OppoLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.OPPO);
        }

        /// <summary>
        ///     VivoLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/VivoLoginPanel/VivoLogin")]
        public async UniTaskVoid VivoLoginClick()
        {
            Logger.Info(LogTagDef.View, "VivoLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.VIVO);
        }

        /// <summary>
        /// XiaomiLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/XiaomiLoginPanel/XiaomiLogin")]
        public async UniTaskVoid XiaomiLoginClick()
        {
            Logger.Info(LogTagDef.View, "XiaomiLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.XIAOMI);
        }

        /// <summary>
        /// MeizuLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/MeizuLoginPanel/MeizuLogin")]
        public async UniTaskVoid MeizuLoginClick()
        {
            Logger.Info(LogTagDef.View, "MeizuLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.MEIZU);
        }

        /// <summary>
        /// UWPLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/UWPLoginPanel/UWPLogin")]
        public async UniTaskVoid UWPLoginClick()
        {
            Logger.Info(LogTagDef.View, "UWPLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.UWP);
        }

        /// <summary>
        /// MgLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/MgLoginPanel/MgLogin")]
        public async UniTaskVoid MgLoginClick()
        {
            Logger.Info(LogTagDef.View, "MgLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.MG);
        }

        /// <summary>
        /// QuickLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/QuickLoginPanel/QuickLogin")]
        public async UniTaskVoid QuickLoginClick()
        {
            Logger.Info(LogTagDef.View, "QuickLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.QUICK);
        }

        /// <summary>
        /// QuickHw OppoLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/QuickHwOppoLoginPanel/QuickLogin")]
        public async UniTaskVoid QuickHwOppoLoginClick()
        {
            Logger.Info(LogTagDef.View, "QuickHwOppoLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.QUICKHW_OPPO);
        }

        /// <summary>
        /// QuickHw VivoLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/QuickHwVivoLoginPanel/QuickLogin")]
        public async UniTaskVoid QuickHwVivoLoginClick()
        {
            Logger.Info(LogTagDef.View, "QuickHwVivoLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.QUICKHW_VIVO);
        }

        /// <summary>
        /// QuickHw XiaomiLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/QuickHwXiaomiLoginPanel/QuickLogin")]
        public async UniTaskVoid QuickHwXiaomiLoginClick()
        {
            Logger.Info(LogTagDef.View, "QuickHwXiaomiLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.QUICKHW_XIAOMI);
        }

        /// <summary>
        /// QuickHw OnestoreLogin Button Click
        /// </summary>
        [ComponentEvent("SafeArea/QuickHwOnestoreLoginPanel/QuickLogin")]
        public async UniTaskVoid QuickHwOnestoreLoginClick()
        {
            Logger.Info(LogTagDef.View, "QuickHwOnestoreLogin");
            await ThirdPartyLoginBtnClick(CLoginWay.QUICKHW_ONESTORE);
        }
        
        [ComponentEvent("SafeArea/Privacy/ButtonPrivacy")]
        public void OnButtonPrivacyClicked()
        {
            // The URL is read from the SDK manager's "privacy" section, with an empty default.
            // When nothing is configured the click does nothing.
            var privacyUrl = Singleton<HotfixApp>.Instance().GetSdkManager().GetStringValue("privacy", "privacyUrl", "");
            if (string.IsNullOrEmpty(privacyUrl))
            {
                return;
            }
            Application.OpenURL(privacyUrl);
        }
        
        [ComponentEvent("SafeArea/Privacy2/ButtonPrivacy")]
        public void OnButtonPrivacy2Clicked()
        {
            // Same lookup as the first privacy button, wired to the Privacy2 block that OnOpen
            // shows.
            var privacyUrl = Singleton<HotfixApp>.Instance().GetSdkManager().GetStringValue("privacy", "privacyUrl", "");
            if (string.IsNullOrEmpty(privacyUrl))
            {
                return;
            }
            Application.OpenURL(privacyUrl);
        }

        /// <summary>
        /// guest login 进入游戏大厅
        /// </summary>
        /// <returns>true:login success</returns>
        private async UniTask<bool> GuestLoginPlay()
        {
            // Three server steps run in order: get the game server, guest-login with the machine
            // code, then enter scene 1. Each step stops the chain on failure.
            Logger.Info("调用游客登录 isLogining: {0}", isLogining);
            if (isLogining)
            {
                return false;
            }
            isLogining = true;


            // The machine code is captured before the first await, so edits made during the
            // request are not used.
            var machineCode = InputField.text;
            var response = await _loginModule.PlatformGetGameServer();
            // GameObject being null means the view was destroyed while awaiting. The error path
            // runs in that case too and the chain stops.
            if (!response.Ok || GameObject == null)
            {
                await EnterSceneLogError(response);
                isLogining = false;
                return false;
            }

            response = await _loginModule.GameServerGuestLogin(machineCode);
            if (!response.Ok || GameObject == null)
            {
                await EnterSceneLogError(response);
                isLogining = false;
                return false;
            }

            response = await _sceneModule.EnterScene(1);
            if (!response.Ok || GameObject == null)
            {
                await EnterSceneLogError(response);
                isLogining = false;
                return false;
            }

            // The GUEST way is only stored after all three steps succeed, so InitLogin offers the
            // guest layout again next time.
            LoginModule.SetLoginWayInStorage(CLoginWay.GUEST);
            HomeStateContext context = new HomeStateContext(1);
            // Switching to HomeState with context 1 hands control to the game state manager. This
            // layer returns true, but the state change is what leaves the screen.
            Singleton<HotfixApp>.Instance().GetGameStateManager()
                .ChangeState(GameStateName.HomeState, context);
            isLogining = false;
            return true;
        }

        /// <summary>
        /// third party login 进入游戏大厅
        /// </summary>
        /// <param name="loginWay">third party login way</param>
        /// <param name="uid">uid</param>
        /// <param name="token">token</param>
        /// <returns>true:login success</returns>
        private async UniTask<bool> ThirdPartyLogin(CLoginWay loginWay, string uid, string token, string appid)
        {
            // Validates SDK credentials with the server. It is reached from
            // ThirdPartyLoginBtnClick after SDK login, and directly from ThirdLoginSuccess when
            // the SDK reports success by event.
            Logger.Info("第三方登录成功，服务器校验 isLogin: {0}", isLogining);
            if (isLogining)
            {
                return false;
            }
            isLogining = true;
            var machineCode = InputField.text;
            var response = await _loginModule.PlatformGetGameServer();
			if (!response.Ok || GameObject == null)
			{
				await EnterSceneLogError(response);
                isLogining = false;
                return false;
			}
            
            // The server check takes the machine code along with the SDK uid, token and appid,
            // plus the login way.
            response = await _loginModule.ThridLogin(machineCode, uid, token, appid, loginWay);
            if (!response.Ok || GameObject == null)
            {
                //主动登出第三方sdk,方便后续重新调起第三方sdk的登录界面
                var channel = GameApp.Instance().GetGameConfig().channel;
                // Except on two named channels, the SDK session is logged out so the next attempt
                // opens the SDK login UI again instead of reusing the rejected session. The
                // null-conditional skips logout when no SDK object exists for this way.
                if (channel != "oppo" && channel != "vivo")
                {
                    Singleton<HotfixApp>.Instance().GetSdkManager().GetCurrentObj(loginWay)?.LoginOut();
                }

                // The stored way is reset to GUEST before InitLogin rebuilds the panels. For
                // example, on a non-USDK channel InitLogin then reads GUEST and shows the play and
                // other-login buttons. On a USDK channel, InitLogin takes the way from the channel
                // name instead.
                _loginWay = CLoginWay.GUEST;
                LoginModule.SetLoginWayInStorage(_loginWay);

                //刷新登录界面
                InitLogin();

                // The dialog comes after the panel refresh, so the fallback layout is already in
                // place behind it.
                await EnterSceneLogError(response);
                isLogining = false;
                return false;
            }

            response = await _sceneModule.EnterScene(1);
            if (!response.Ok || GameObject == null)
            {
                await EnterSceneLogError(response);
                isLogining = false;
                return false;
            }

            // Only after scene entry succeeds are the login way and third-party uid saved.
            // InitLogin relies on that stored way to skip the choice screen next launch.
            LoginModule.SetLoginWayInStorage(loginWay);
            _loginModule.SetThirdUserId(uid);
            HomeStateContext context = new HomeStateContext(1);
            Singleton<HotfixApp>.Instance().GetGameStateManager()
                .ChangeState(GameStateName.HomeState, context);
            isLogining = false;
            return true;
        }

        /// <summary>
        /// Shared entry for every SDK login button, the play button when _loginWay is not GUEST,
        /// and auto-login. The order is privacy check, SDK object lookup, SDK login, then server
        /// login.
        /// </summary>
        private async UniTask<bool> ThirdPartyLoginBtnClick(CLoginWay loginWay)
        {
            if (!ValidateAndAlertPrivacyReadState())
            {
                Logger.Warning(LogTagDef.View, "Player has not read privacy agreement.");
                return false;
            }
            
            Logger.Info("调用第三方登录: {0}", loginWay);
            // A null SDK object means no login is available for this way. The user gets the
            // generic login-failed notice.
            var obj = Singleton<HotfixApp>.Instance().GetSdkManager().GetCurrentObj(loginWay);
            if (obj == null)
            {
                Logger.Info("Error Login in GetCurrentObj");
                Singleton<HotfixApp>.Instance().GetUIManager()
                    .AddTextNotificationId("ID_LOGIN_LOSE");
                return false;
            }
            // Attaches a timer that calls SdkUpdate, with 0.1 as its time argument, so the SDK
            // manager is updated while the SDK login below is awaited.
            AttachTimer(0.1f, SdkUpdate ,null,true,false); 
            // Awaits the SDK's own login UI. The destroy token cancels it if this layer is
            // destroyed.
            var loginResult = await obj.Login(GetDestroyCancellationToken());
            if (!loginResult.Success)
            {
                Logger.Info("Error Login in obj.Login");
                // When IsProcess is set on a failed result, the failure notice is suppressed.
                // Either way the method returns false.
                if (!loginResult.IsProcess)
                {
                    Singleton<HotfixApp>.Instance().GetUIManager()
                        .AddTextNotificationId("ID_LOGIN_LOSE");
                }
                return false;
            }

            // The result of the server-side login becomes this method's result, so false can come
            // from the SDK step or from any server step.
            return await ThirdPartyLogin(loginWay, loginResult.UserId, loginResult.Token, loginResult.Appid);

        }

        // SdkUpdate
        private void SdkUpdate()
        {
            // Timer callback that updates the SDK manager. It is only attached from
            // ThirdPartyLoginBtnClick.
            Singleton<HotfixApp>.Instance().GetSdkManager().Update();
        }
        /// <summary>
        /// enter scene error handler
        /// </summary>
        /// <param name="response">response</param>
        /// <returns></returns>
        private async UniTask EnterSceneLogError(Response response)
        {
            // Successful responses are ignored, so callers can pass any response without checking
            // it first.
            if (response.Ok)
            {
                return;
            }

            // With a response code present, a dialog shows the localized text for that code, and
            // clicking it quits the application. The method waits until the dialog is recycled
            // before logging.
            if (response.RespCode != "")
            {
                DialogContext contextmsg = new DialogContext(LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS"), LocalizationUtils.GetLocalizedText(response.RespCode), "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
                MessageDialogHigh dialogViewmsg =
                    await View.CreateTopView<MessageDialogHigh>(default(CancellationToken), contextmsg);

                dialogViewmsg.SetClickListener(
                    () =>
                    {
                        ApplicationUtils.Quit();
                        return false;
                    }
                );
                await dialogViewmsg.WaitForRecycle();
            }

            // The error log records the player UID, RespRet and NetworkOk, and is written whether
            // or not a dialog was shown.
            var n = Singleton<HotfixApp>.Instance().GetNetworkManager();
            Logger.Error(LogTagDef.View, "Enter Scene Field, Uid:{0} Code:{1} NetworkOk:{2}",
                n.GetPlayerUID(), response.RespRet, response.NetworkOk);
        }

        /// <summary>
        /// Generic login-failure dialog using the ID_200005 text, shown after a failed play-button
        /// login. Clicking it quits the application.
        /// </summary>
        private async UniTask EnterSceneError()
        {
            DialogContext context = new DialogContext(LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS"), LocalizationUtils.GetLocalizedText("ID_200005"), "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            MessageDialogHigh dialogView =
                await View.CreateTopView<MessageDialogHigh>(default(CancellationToken), context);

            dialogView.SetClickListener(
                () =>
                {
                    ApplicationUtils.Quit();
                    return false;
                }
            );
            await dialogView.WaitForRecycle();
        }

        [ComponentEvent("SafeArea/PlayBtn", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid PlayGameBtnClick()
        {
            // The privacy check runs before the loading panel is shown, so a refusal leaves the
            // screen untouched.
            if (!ValidateAndAlertPrivacyReadState())
            {
                Logger.Warning(LogTagDef.View, "Player has not read privacy agreement.");
                return;
            }

            bool loginResult = true;
            IUIManager ui = Singleton<HotfixApp>.Instance().GetUIManager();
            // The loading panel is turned on and waiting is disabled before either login path
            // starts. Nothing in this method turns the panel back off; a successful login leaves
            // through the state change.
            ui.ShowLoadingPanel(true);
            ui.SetWaitingEnable(false);
            // _loginWay decides the path. For example, after InitLogin reset it to GUEST because a
            // stored SDK session was invalid, the play button performs a guest login.
            if (_loginWay == CLoginWay.GUEST)
            {
                loginResult = await GuestLoginPlay();
            }
            else
            {
                loginResult = await ThirdPartyLoginBtnClick(_loginWay);
            }
            // Any false result leads to the quit dialog, including the immediate false that
            // GuestLoginPlay or ThirdPartyLogin return while isLogining is already set.
            if (!loginResult)
            {
                await EnterSceneError();
            }
        }
        /// <summary>
        /// Subscribed to the ThirdLoginSuccess event. The layout switches to play-only before the
        /// context is checked, so a context of the wrong type still changes the visible buttons.
        /// </summary>
        [Event(EventIdDef.ThirdLoginSuccess)]
        public async UniTaskVoid ThirdLoginSuccess(IEvent e)
        {
            ShowPlayLogin();
            if (e.GetContext() is not ThirdLoginReturn obj)
            {
                return;
            }

            // The way from the event is stored, so a later play-button press repeats the login
            // through the same SDK way.
            _loginWay = obj.LoginWay;
            await ThirdPartyLogin(_loginWay, obj.UserId, obj.Token, obj.Appid);
        }
		
        /// <summary>
        /// 根据登录方式初始化登录界面
        /// </summary>
        private void InitLogin()
        {
            // 两种登录方式都不显示
            ShowNoneWaysLogin();
            // Channel configuration decides the branch. USDK channels take their login way from
            // the channel name. Other channels use the way stored by the last successful login,
            // with GUEST as the choice screen.
            var channel = GameApp.Instance().GetGameConfig().channel;
            // 使用USDK
            if (ChannelDef.IsUSDKLogin(channel))
            {
                Logger.Info("根据渠道名称显示登录方式: {0}", channel);
                //根据渠道名称获取登录方式
                _loginWay = ChannelDef.ChannelNameToLoginWay(channel);
                // An existing SDK session skips straight to the play button. Otherwise the channel
                // either starts auto-login or shows only its own panel.
                if (Singleton<HotfixApp>.Instance().GetSdkManager().GetCurrentObj(_loginWay).CheckLogin())
                {
                    Logger.Info("已经登录, channel: {0}, 直接显示开始游戏按钮", channel);
                    ShowPlayLogin();
                }
                else
                {
                    Logger.Info("未登录, channel: {0}", channel);
                    // 检查是否需要自动登录
                    var needAutoLogin = IsAutoLoginChannel(channel);
                    if (needAutoLogin)
                    {
                        Logger.Info("渠道 {0} 配置了自动登录，自动触发第三方登录", channel);
                        // 自动触发第三方登录
                        AutoThirdPartyLogin(_loginWay).Forget();
                    }
                    else
                    {
                        ShowLoginByChannelName(channel);
                    }
                }
            }
            else
            {
                // 自绘登录按钮
                _loginWay = LoginModule.GetLoginWayInStorage();
                if (_loginWay == CLoginWay.GUEST)
                {
                    Logger.Info("显示两种登陆方式");
                    // 显示两种登陆方式,访客和第三方登录
                    ShowTwoWaysLogin();
                }
                else
                {
                    // A stored non-guest way whose SDK session is no longer valid falls back to
                    // GUEST. That way the play button does a guest login instead of calling a dead
                    // session.
                    if (!Singleton<HotfixApp>.Instance().GetSdkManager().GetCurrentObj(_loginWay).CheckLogin())
                    {
                        Logger.Info("第三方登陆信息无效，显示两种登陆方式");
                        _loginWay = CLoginWay.GUEST;
                        // 显示两种登陆方式,访客和第三方登录
                        ShowTwoWaysLogin();
                    }
                    else
                    {
                        Logger.Info("第三方登录信息有效，只显示一种登陆方式，就是开始游戏");
                        // 本地的第三方信息有效，只显示也给登陆方式，就是开始游戏
                        ShowPlayLogin();
                    }
                }
            }
        }

        /// <summary>
        /// 两种方式都不显示，应用于【正在检查渠道登陆模块】
        /// </summary>
        private void ShowNoneWaysLogin()
        {
            // Hides the play button and all fourteen login panels. Every InitLogin starts here, so
            // the Show methods below only need to turn on what they want.
            Logger.Info("in ShowNoneWaysLogin........................");
            BtnPlay.gameObject.SetActive(false);
            iOSOtherLogin.gameObject.SetActive(false);
            androidOtherLogin.gameObject.SetActive(false);
            taptapLogin.gameObject.SetActive(false);
            huaweiLogin.gameObject.SetActive(false);
            oppoLogin.gameObject.SetActive(false);
            vivoLogin.gameObject.SetActive(false);
            xiaomiLogin.gameObject.SetActive(false);
            meizuLogin.gameObject.SetActive(false);
            uwpLogin.gameObject.SetActive(false);
            mgLogin.gameObject.SetActive(false);
            quickLogin.gameObject.SetActive(false);
            quickHwOppoLogin.gameObject.SetActive(false);
            quickHwVivoLogin.gameObject.SetActive(false);
            quickHwXiaomiLogin.gameObject.SetActive(false);
            quickHwOnestoreLogin.gameObject.SetActive(false);
        }

        /// <summary>
        /// 根据渠道名称显示对应的登录方式
        /// </summary>
        /// <param name="channelName">渠道名称</param>
        private void ShowLoginByChannelName(string channelName)
        {
            // Each channel panel is shown only when the channel string matches exactly, case
            // included. An unmatched channel leaves every panel hidden, and the play button is
            // always hidden here.
            taptapLogin.gameObject.SetActive(channelName == "taptap");
            huaweiLogin.gameObject.SetActive(channelName == "huawei");
            oppoLogin.gameObject.SetActive(channelName == "oppo");
            vivoLogin.gameObject.SetActive(channelName == "vivo");
            xiaomiLogin.gameObject.SetActive(channelName == "xiaomi");
            meizuLogin.gameObject.SetActive(channelName == "meizu");
            uwpLogin.gameObject.SetActive(channelName == "UWP");
            mgLogin.gameObject.SetActive(channelName == "mg");
            quickLogin.gameObject.SetActive(channelName == "quick");
            quickHwOppoLogin.gameObject.SetActive(channelName == "quickhw_oppo");
            quickHwVivoLogin.gameObject.SetActive(channelName == "quickhw_vivo");
            quickHwXiaomiLogin.gameObject.SetActive(channelName == "quickhw_xiaomi");
            quickHwOnestoreLogin.gameObject.SetActive(channelName == "quickhw_onestore");
            BtnPlay.gameObject.SetActive(false);
        }

        /// <summary>
        /// 两种方式都显示，应用于【原始登陆】
        /// </summary>
        private void ShowTwoWaysLogin()
        {
            // Only turns the play button and the Android other-login panel on. It relies on
            // ShowNoneWaysLogin having hidden everything else. If BtnPlay were null, the SetActive
            // call below would throw after the log line.
            Logger.Info("in ShowTowWaysLogin........................" + BtnPlay);
            if (BtnPlay == null)
            {
                Logger.Info("_playBtn is nullllll22222222222...............");
            }

            BtnPlay.gameObject.SetActive(true);
            androidOtherLogin.gameObject.SetActive(true);
        }

        /// <summary>
        /// 进入游戏需要点击开始游戏，应用于【已经登录第三方渠道】
        /// </summary>
        private void ShowPlayLogin()
        {
            // Shows the play button and hides both other-login panels and all twelve channel
            // panels. This is the layout for an already valid SDK session.
            Logger.Info("in ShowPlayLogin........................");
            BtnPlay.gameObject.SetActive(true);
            androidOtherLogin.gameObject.SetActive(false);
            iOSOtherLogin.gameObject.SetActive(false);
            taptapLogin.gameObject.SetActive(false);
            huaweiLogin.gameObject.SetActive(false);
            oppoLogin.gameObject.SetActive(false);
            vivoLogin.gameObject.SetActive(false);
            xiaomiLogin.gameObject.SetActive(false);
            meizuLogin.gameObject.SetActive(false);
            uwpLogin.gameObject.SetActive(false);
            mgLogin.gameObject.SetActive(false);
            quickLogin.gameObject.SetActive(false);
            quickHwOppoLogin.gameObject.SetActive(false);
            quickHwVivoLogin.gameObject.SetActive(false);
            quickHwXiaomiLogin.gameObject.SetActive(false);
            quickHwOnestoreLogin.gameObject.SetActive(false);
        }

        /// <summary>
        /// 判断渠道是否需要自动登录
        /// </summary>
        /// <param name="channelName">渠道名称</param>
        /// <returns>是否需要自动登录</returns>
        private bool IsAutoLoginChannel(string channelName)
        {
            // 配置需要自动登录的渠道
            return channelName == "quickhw_oppo" ||
                   channelName == "quickhw_vivo";
        }

        /// <summary>
        /// 自动第三方登录
        /// </summary>
        /// <param name="loginWay">登录方式</param>
        /// <returns></returns>
        private async UniTaskVoid AutoThirdPartyLogin(CLoginWay loginWay)
        {
            // Waits one frame before starting, then runs the same path as a button press. A false
            // result or any exception falls back to showing that channel's own login panel, so the
            // user can retry by hand.
            Logger.Info("开始自动第三方登录，登录方式：{0}", loginWay);
            
            // 稍微延迟，确保程序完全启动
            await UniTask.NextFrame();
            
            IUIManager ui = Singleton<HotfixApp>.Instance().GetUIManager();
            
            try
            {
                var result = await ThirdPartyLoginBtnClick(loginWay);
                if (!result)
                {
                    Logger.Warning("自动第三方登录失败，显示登录按钮供用户选择");
                    // 登录失败，显示登录按钮供用户选择
                    ShowLoginByChannelName(GameApp.Instance().GetGameConfig().channel);
                }
            }
            catch (Exception e)
            {
                Logger.Error("自动第三方登录异常：{0}", e.Message);
                // 发生异常，显示登录按钮供用户选择
                ShowLoginByChannelName(GameApp.Instance().GetGameConfig().channel);
            }
        }
    }
}
