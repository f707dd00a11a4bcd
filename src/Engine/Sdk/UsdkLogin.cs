/*
 * Adapts the USDK login, which reports results through a global callback event, to the awaitable
 * IThirdLogin contract. Init subscribes OnCallBack, and Deactivate unsubscribes it and cancels any
 * pending login. Login first reuses account data from an existing USDK session. Otherwise TryLogin
 * creates a completion source, calls UsdkApi.Login and waits until OnCallBack completes or cancels
 * that source. The last successful LoginResultData is cached for GetUid and GetSession, and
 * _isProcess stops a second Login from starting while one is pending.
 */
using System;
using System.Threading;
using System.Timers;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using LitJson;
using Usdk;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using Timer = System.Timers.Timer;

namespace Hotfix.Engine.Sdk
{
    public class UsdkLogin : IThirdLogin
    {
        private static LogTag Tag = new LogTag("UsdkLogin");
        private UniTaskCompletionSource<LoginResultData> _loginSource;
        /// <summary>
        /// The token of the current login, checked by OnCallBack. Until the first Login it is the
        /// default token, which is never cancelled.
        /// </summary>
        private CancellationToken _cancellationToken;
        private bool _isProcess;
        private LoginResultData _loginResult;

        public UniTask<bool> Init()
        {
            UsdkApi.GetCallBack().onCallBack += OnCallBack;
            return UniTask.FromResult(true);
        }

        private void OnCallBack(int arg1, string arg2)
        {
            Logger.Info(Tag, "Login callback, result: {0}, params: {1}", arg1, arg2);
            // After the caller cancels, callbacks are ignored until the next Login stores a fresh
            // token.
            if (_cancellationToken.IsCancellationRequested)
            {
                Logger.Warning(Tag, "Login already canceled by outer logic.");
                return;
            }

            // Codes other than the four login results fall through the switch and change nothing.
            var callBack = (UsdkCallBackErrorCode) arg1;
            switch (callBack)
            {
                case UsdkCallBackErrorCode.Login_Completed:
                {
                    _isProcess = false;
                    try
                    {
                        // If a completed result's payload does not parse, the source is cancelled,
                        // so the awaiting Login throws instead of returning a result.
                        var loginResult = JsonMapper.ToObject<LoginResultData>(arg2);
                        loginResult.result = UsdkCallBackErrorCode.Login_Completed;
                        _loginSource?.TrySetResult(loginResult);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(Tag, "Login result process failed: {0}", e.ToString());
                        _loginSource?.TrySetCanceled();
                    }

                    break;
                }

                case UsdkCallBackErrorCode.Login_Failure:
                {
                    var res = new LoginResultData
                    {
                        result = UsdkCallBackErrorCode.Login_Failure,
                    };

                    _loginSource?.TrySetResult(res);
                    _isProcess = false;
                    break;
                }
                case UsdkCallBackErrorCode.Login_Cancel:
                {
                    var res = new LoginResultData
                    {
                        result = UsdkCallBackErrorCode.Login_Cancel,
                    };

                    _loginSource?.TrySetResult(res);
                    _isProcess = false;
                    return;
                }

                // Quit cancels and drops the source, so the awaiting Login ends with cancellation
                // rather than a ThirdLoginReturn.
                case UsdkCallBackErrorCode.Login_Quit:
                    _loginSource?.TrySetCanceled();
                    _loginSource = null;
                    _isProcess = false;
                    break;
            }
        }

        public void Deactivate()
        {
            UsdkApi.GetCallBack().onCallBack -= OnCallBack;
            _loginSource?.TrySetCanceled();
            _loginSource = null;
        }

        public bool CheckLogin()
        {
            return UsdkApi.IsAccountLoggedIn();
        }

        public async UniTask<ThirdLoginReturn> Login(CancellationToken cancellationToken)
        {
            // A busy call returns a failure with IsProcess set instead of waiting for the pending
            // login.
            if (_isProcess)
            {
                return new ThirdLoginReturn(false, "Is Processing...", "", "", "", true);
            }

            _isProcess = true;
            // An existing USDK session with a token and a user id is returned without showing any
            // login UI.
            var hasLinked = TryGetAccountDataIfAlreadyLogin();
            if (hasLinked != null)
            {
                _isProcess = false;
                return hasLinked;
            }

            _cancellationToken = cancellationToken;
            // Cancellation cancels whichever source is current at that moment.
            _cancellationToken.Register(v =>
            {
                _loginSource?.TrySetCanceled();
            }, null);
            
            var appId = Singleton<GameApp>.Instance().GetGameConfig().appId;
            LoginResultData result;
            try
            {
                result = await TryLogin();
            }
            finally
            {
                _isProcess = false;
            }
            _loginResult = result;
            // For example, a Login_Cancel callback yields Success false with "Login canceled.",
            // and a completed one yields the user id, the token and the configured app id.
            switch (_loginResult.result)
            {
                case UsdkCallBackErrorCode.Login_Completed:
                    return new ThirdLoginReturn(true, "Login success.", _loginResult.userId, _loginResult.token, appId);

                case UsdkCallBackErrorCode.Login_Cancel:
                    return new ThirdLoginReturn(false, "Login canceled.");
                case UsdkCallBackErrorCode.Login_Failure:
                    return new ThirdLoginReturn(false, "Login failed.");
                default:
                    return new ThirdLoginReturn(false, "Not supported result.");
            }
        }

        private ThirdLoginReturn TryGetAccountDataIfAlreadyLogin()
        {
            if (!UsdkApi.IsAccountLoggedIn())
            {
                return null;
            }

            var accoutData = UsdkApi.GetAccountData();
            if (string.IsNullOrEmpty(accoutData))
            {
                return null;
            }

            try
            {
                var loginResult = JsonMapper.ToObject<LoginResultData>(accoutData);
                // Data that lacks a token or user id, or fails to parse, makes Login fall back to
                // an interactive login.
                if (loginResult == null || string.IsNullOrEmpty(loginResult.token) || string.IsNullOrEmpty(loginResult.userId))
                {
                    return null;
                }

                _loginResult = loginResult;
                _loginResult.result = UsdkCallBackErrorCode.Login_Completed;
                var appId = Singleton<GameApp>.Instance().GetGameConfig().appId;
                return new ThirdLoginReturn(true, "Already login.", _loginResult.userId, _loginResult.token, appId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async UniTask<LoginResultData> TryLogin()
        {
            // Any source left from an earlier attempt is cancelled before it is replaced, so its
            // awaiter does not hang.
            _loginSource?.TrySetCanceled();
            _loginSource = new UniTaskCompletionSource<LoginResultData>();
            UsdkApi.Login(string.Empty);
            var result = await _loginSource.Task;
            // Cleared after completion, so later callbacks find no source and their ?. calls do
            // nothing.
            _loginSource = null;
            return result;
        }

        public string GetUid()
        {
            // Empty until a login has succeeded or a cached session was read.
            return _loginResult?.userId ?? string.Empty;
        }

        public string GetSession()
        {
            return _loginResult?.token ?? string.Empty;
        }

        public void LoginOut()
        {
            UsdkApi.Logout(string.Empty);
        }

        public void Update()
        {
        }
    }

    public class LoginResultData
    {
        public UsdkCallBackErrorCode result { get; set; }
        public string userId { get; set; }
        public string userName { get; set; }
        public string token { get; set; }
    }
}
