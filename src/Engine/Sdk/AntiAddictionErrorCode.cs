/*
 * Anti-addiction result codes: 500 marks a successful login, the thousands cover logout, user
 * switch and play limits, 9002 real-name certification, and negative values unknown or duplicated
 * calls.
 */
namespace Hotfix.Engine.Sdk
{
    public static class AntiAddictionErrorCode
    {
        public const int LoginSuccess = 500;
        public const int UserLogout = 1000;
        public const int SwitchUser = 1001;
        public const int CurrentUserCannotPlay = 1030;
        public const int CurrentUserTimeLimited = 1050;
        public const int CloseOnRealNameCertification = 9002;
        public const int UnknownError = -1000;
        public const int DuplicatedCall = -1001;
    }
}
