// Stand-in for the Usdk platform SDK (sign-in, review, role report): no network. A login signs the player in
// on the next frame with a stand-in account of this device (there is no sign-in dialog to cancel) and answers
// Login_Completed with the account JSON ({"userId":...,"token":...}).
using System;
using Cysharp.Threading.Tasks;

namespace Usdk
{
    public enum UsdkCallBackErrorCode
    {
        Login_Completed = 1,
        Login_Failure = 2,
        Login_Cancel = 3,
        Login_Quit = 4,
        ReviewCompleted = 20,
        RewiewNotCompleted = 21,
        ReviewSucc = 22,
        ReviewCancel = 23
    }

    public class UsdkCallBack
    {
        /// <summary>Every SDK answer: (UsdkCallBackErrorCode as int, payload).</summary>
        public event Action<int, string> onCallBack;

        internal void Raise(UsdkCallBackErrorCode code, string payload)
        {
            onCallBack?.Invoke((int)code, payload);
        }
    }

    public static class UsdkApi
    {
        private static readonly UsdkCallBack CallBack = new UsdkCallBack();
        private static string _accountData;

        public static UsdkCallBack GetCallBack()
        {
            return CallBack;
        }

        public static bool IsAccountLoggedIn()
        {
            return _accountData != null;
        }

        public static string GetAccountData()
        {
            return _accountData;
        }

        public static void Login(string param)
        {
            AnswerLogin().Forget();
        }

        public static void Logout(string param)
        {
            _accountData = null;
        }

        public static void SubmitRoleInfo(string roleInfo)
        {
            Console.WriteLine("[Usdk] SubmitRoleInfo " + roleInfo);
        }

        private static async UniTaskVoid AnswerLogin()
        {
            await UniTask.NextFrame();
            var device = UnityEngine.SystemInfo.deviceUniqueIdentifier;
            _accountData = "{\"userId\":\"usdk-" + device + "\",\"token\":\"stand-in-token-" + device + "\"}";
            CallBack.Raise(UsdkCallBackErrorCode.Login_Completed, _accountData);
        }
    }
}
