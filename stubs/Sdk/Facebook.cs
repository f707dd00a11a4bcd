// Stand-in for the Facebook SDK (Facebook.Unity): no network. Init succeeds on the next frame; a login
// answers "cancelled, not logged in" unless a test has set FB.StandInLoginToken (stand-in's own member).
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
        /// <summary>Stand-in's own: when set, the next login succeeds with this token.</summary>
        public static AccessToken StandInLoginToken { get; set; }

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

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null,
            FacebookDelegate<ILoginResult> callback = null)
        {
            Later(() =>
            {
                AccessToken.CurrentAccessToken = StandInLoginToken;
                callback?.Invoke(new LoginResult(StandInLoginToken));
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
