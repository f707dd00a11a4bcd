/*
 * A window of third-party login options. On open it shows either the Twitter or the Apple entry
 * depending on the runtime platform and enables the Facebook button. Each login shows the waiting
 * panel, runs the SDK login object for its way, and on failure hides the waiting panel and shows a
 * login-failed notice. On success it stamps the way on the result, broadcasts a third-party login
 * success event and closes. Closing waits for the exit animation to finish, then recycles.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using vFrame.Core.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Game;
using UnityEngine;
using Hotfix.Engine.Sdk;
using vFrame.UI;
using Game.Constant;


namespace Hotfix.Game.UI.Login
{
    [Asset("Assets/Bundles/UI/UIView/Login/Prefabs/OtherLoginnDialog.prefab")]
    [UIView("Window")]
    public class LoginWays:UIPanel
    {
        #region const

        private const string CloseAnimationName = "TongYongXiaoShi";
        #endregion

        #region 组件/物体/事件
        [Component("SafeArea/OterLoginPop/Content/Twitter" )]
        public Transform twitter;
        [Component("SafeArea/OterLoginPop/Content/Apple" )]
        public Transform apple;
        
        [Component("SafeArea/OterLoginPop/Content/FB" )]
        public UIButton fb;
        /// <summary>
        /// The path "/" binds the panel root, whose animation plays the close clip.
        /// </summary>
        [Component("/" )]
        public Animation animation;
        #endregion

        #region 构造/析构/Override

        protected override UniTask<bool> OnOpen(object context)
        {
            // On iPhone or macOS players the Twitter entry is shown; on every other platform the
            // Apple entry is shown.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                twitter.gameObject.SetActive(true);
            }
            else
            {
                apple.gameObject.SetActive(true);
            }

            fb.interactable = true;
            
            return UniTask.FromResult(true);
        }

        #endregion

        #region 事件响应

        [ComponentEvent("SafeArea/OterLoginPop/Content/Apple")]
        public async UniTaskVoid AppleLogin()
        {
            Debug.Log("点击苹果登录");
            HotfixApp.Instance().GetUIManager().ShowWaitingPanel();
            
            var way = CLoginWay.APPLE;
            // The "AppStoreCN" channel swaps in the CN Apple login way, and that way is then
            // stamped on the result.
            if (Singleton<GameApp>.Instance().GetGameConfig().channel == "AppStoreCN")
            {
                way = CLoginWay.APPLECN;
            }
            
            var loginObj = HotfixApp.Instance().GetSdkManager().GetCurrentObj(way);
            // If no SDK object exists for the way, the waiting panel is hidden and a notice is
            // shown before returning, so the login is never attempted.
            if (loginObj==null)
            {
                HotfixApp.Instance().GetUIManager().HideWaitingPanel();
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_LOGIN_LOSE");
                return;
            }
            
            // Attaches a 0.1-second timer that calls SdkUpdate, so the SDK manager keeps getting
            // Update calls while the login is awaited.
            AttachTimer(0.1f, SdkUpdate,null,true);
            
            var result = await loginObj.Login(GetDestroyCancellationToken());
            if (!result.Success)
            {
                HotfixApp.Instance().GetUIManager().HideWaitingPanel();
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_LOGIN_LOSE");
                return;
            }

            Debug.Log("Apple 登录成功!!!");
            HotfixApp.Instance().GetUIManager().HideWaitingPanel();
            // Sets the way on the result before the event goes out, so listeners see which login
            // produced it.
            result.LoginWay = way;
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ThirdLoginSuccess,result); 
            await CloseSelf();
        }


        private void SdkUpdate()
        {
            HotfixApp.Instance().GetSdkManager().Update();
        }

        [ComponentEvent("SafeArea/OterLoginPop/Content/FB")]
        public async UniTaskVoid FacebookLogin()
        {
            HotfixApp.Instance().GetUIManager().ShowWaitingPanel();
            var result =await HotfixApp.Instance().GetSdkManager().GetCurrentObj(CLoginWay.FACEBOOK).Login(GetDestroyCancellationToken());
            if (!result.Success)
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_LOGIN_LOSE");
                HotfixApp.Instance().GetUIManager().HideWaitingPanel();
                return;
            }
            
            Debug.Log("FaceBook 登录成功!!!");
            HotfixApp.Instance().GetUIManager().HideWaitingPanel();
            result.LoginWay = CLoginWay.FACEBOOK;
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ThirdLoginSuccess,result);
            await CloseSelf();
        }

        /// <summary>
        /// Both the close button and the panel root close the window.
        /// </summary>
        [ComponentEvent("SafeArea/OterLoginPop/Close")]
        [ComponentEvent("/")]
        public async UniTaskVoid OnCloseBtnClick()
        {
            await CloseSelf();
        }

        /// <summary>
        /// Recycle runs only after the close animation completes; the wait uses the destroy token,
        /// so it is cut short if the panel is destroyed.
        /// </summary>
        private async UniTask  CloseSelf()
        {
            await animation.PlayUntilFinished(CloseAnimationName, GetDestroyCancellationToken());
            Recycle();
        }

        #endregion


    }
}
