// Stand-in for the Facebook SDK (Facebook.Unity): no network. Init succeeds on the next frame; a login signs the
// player in on the next frame with a stand-in account of this device (there is no sign-in dialog to cancel).
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
        bool Cancelled { get; }
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
    }

    public static class FB
    {
        public static string AppId { get; } = "stand-in-facebook-app";
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            Later(() =>
            {
                IsInitialized = true;
                onInitComplete?.Invoke();
            }).Forget();
        }

        /// <summary>
        /// Does nothing in this stub; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// The permissions are ignored here, and the login never fails or is cancelled.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null,
            FacebookDelegate<ILoginResult> callback = null)
        {
            Later(() =>
            {
                var device = UnityEngine.SystemInfo.deviceUniqueIdentifier;
                AccessToken.CurrentAccessToken = new AccessToken("stand-in-token-" + device, "fb-" + device);
                callback?.Invoke(new LoginResult(AccessToken.CurrentAccessToken));
            }).Forget();
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        private static async UniTaskVoid Later(System.Action action)
        {
            await UniTask.NextFrame();
            action();
        }

        private class LoginResult : ILoginResult
        {
            public LoginResult(AccessToken token)
            {
                AccessToken = token;
            }

            public bool Cancelled => AccessToken == null;
            public AccessToken AccessToken { get; }
        }
    }
}
