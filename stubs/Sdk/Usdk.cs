// Stand-in for the Usdk platform SDK (sign-in, review, role report): no network. A login answers
// Login_Cancel on the next frame unless a test has set UsdkApi.StandInAccountData (stand-in's own
// member: the account JSON, e.g. {"userId":"u1","token":"t1"}), then it answers Login_Completed.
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

        /// <summary>Stand-in's own: when set, the next login succeeds with this account JSON.</summary>
        public static string StandInAccountData { get; set; }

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
            _accountData = StandInAccountData;
            if (_accountData != null)
            {
                CallBack.Raise(UsdkCallBackErrorCode.Login_Completed, _accountData);
            }
            else
            {
                CallBack.Raise(UsdkCallBackErrorCode.Login_Cancel, string.Empty);
            }
        }
    }
}
