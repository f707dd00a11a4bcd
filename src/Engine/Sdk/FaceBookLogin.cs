/*
 * Wraps the Facebook Unity SDK behind IThirdLogin and turns its callback-based init and login into
 * awaitable UniTasks. Init starts FB.Init, and FbInitCallback later completes the pending init
 * source. Login answers at once from an existing access token, or else asks for the public_profile
 * permission and lets AuthCallback complete the login source. Both flows share the _isProcess
 * flag, so a login is refused while an init or another login is pending. A successful login caches
 * the user id and token string for GetUid and GetSession.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Facebook.Unity;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using vFrame.Core.Utils;

namespace Hotfix.Engine.Sdk
{
    public class FaceBookLogin : IThirdLogin
    {
        private UniTaskCompletionSource<bool> _uniInit;
        private UniTaskCompletionSource<ThirdLoginReturn> _uniLogin;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set while FB.Init or an interactive login is pending. It is cleared by the matching
        /// callback or by an early return.
        /// </summary>
        private bool _isProcess;

        private string _uid;
        private string _session;

        public FaceBookLogin()
        {
            _isProcess = false;
        }

        public UniTask<bool> Init()
        {
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            // While a process is pending, the caller gets the existing init source. If that source
            // has not completed yet, it completes now with false, and the later callback's
            // TrySetResult is ignored.
            if (_isProcess)
            {
                _uniInit.TrySetResult(false);
                return _uniInit.Task;
            }

            _isProcess = true;
            _uniInit = new UniTaskCompletionSource<bool>();
            if (!FB.IsInitialized)
            {
                FB.Init(FbInitCallback, FbOnHideUnity);
                return _uniInit.Task;
            }

            _isProcess = false;
            FB.ActivateApp();
            _uniInit.TrySetResult(true);

            return _uniInit.Task;
        }

        public void Deactivate()
        {
            // A second call, or a call before Init, does nothing.
            if (_cts == null) return;
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }

        private void FbInitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                _uniInit.TrySetResult(true);
            }
            else
            {
                _uniInit.TrySetResult(false);
            }

            _isProcess = false;
        }

        private void FbOnHideUnity(bool a)
        {
        }

        public bool CheckLogin()
        {
            if (!FB.IsInitialized)
            {
                return false;
            }

            if (AccessToken.CurrentAccessToken != null)
            {
                return true;
            }

            return false;
        }

        public UniTask<ThirdLoginReturn> Login(CancellationToken cancellationToken)
        {
            var uniLogin = new UniTaskCompletionSource<ThirdLoginReturn>();
            // Cancelling the caller's token cancels only this call's task. A later AuthCallback
            // result for it is then dropped by TrySetResult.
            cancellationToken.Register(() =>
            {
                uniLogin.TrySetCanceled(cancellationToken);
            });

            // The busy check comes before _uniLogin is replaced, so the pending login keeps its
            // own source.
            if (_isProcess)
            {
                uniLogin.TrySetResult(new ThirdLoginReturn(false, "Fb login is processing"));
                return uniLogin.Task;
            }

            _uniLogin = uniLogin;

            if (FB.IsInitialized == false)
            {
                _uniLogin.TrySetResult(new ThirdLoginReturn(false, "FB not Installed"));
                return _uniLogin.Task;
            }

            // The waiting panel shown here is hidden either on the existing-token path below or in
            // AuthCallback.
            HotfixApp.Instance().GetUIManager().ShowWaitingPanel();
            _isProcess = true;
            var currentToken = AccessToken.CurrentAccessToken;
            var isLogin = currentToken != null;

            UnityEngine.Debug.Log("检查FaceBook权限");
            if (isLogin)
            {
                UnityEngine.Debug.Log("FaceBook已经登录过了，跳过权限检查");
                _isProcess = false;
                HotfixApp.Instance().GetUIManager().HideWaitingPanel();
                // The cached uid and session are taken from the existing token.
                _uid = currentToken.UserId;
                _session = currentToken.TokenString;
                _uniLogin.TrySetResult(new ThirdLoginReturn(true, "", currentToken.UserId, currentToken.TokenString, FB.AppId));
                return _uniLogin.Task;
            }

            var perms = new List<string> {"public_profile"};
            FB.LogInWithReadPermissions(perms, AuthCallback);
            return _uniLogin.Task;
        }

        private void AuthCallback(ILoginResult result)
        {
            _isProcess = false;
            HotfixApp.Instance().GetUIManager().HideWaitingPanel();

            // Success is judged by FB.IsLoggedIn, not by the result object. Any outcome without a
            // login, errors included, is therefore reported as a user cancel.
            if (FB.IsLoggedIn)
            {
                var token = AccessToken.CurrentAccessToken;
                _uid = token.UserId;
                _session = token.TokenString;
                _uniLogin.TrySetResult(new ThirdLoginReturn(true, "", token.UserId, token.TokenString, FB.AppId));
            }
            else
            {
                _uniLogin.TrySetResult(new ThirdLoginReturn(false, "User Cancel Login"));
            }
        }

        public string GetUid()
        {
            return _uid;
        }

        public string GetSession()
        {
            return _session;
        }

        public void LoginOut()
        {
            FB.LogOut();
        }

        public void Update()
        {
        }
    }
}
