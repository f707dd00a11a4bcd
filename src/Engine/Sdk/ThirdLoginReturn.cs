/*
 * Carries the outcome of a third-party login back to callers and logs it when created. The token
 * is left out of the log line.
 */
using Hotfix.Common.Constant;
using vFrame.Core.Loggers;

namespace Hotfix.Engine.Sdk
{
    public class ThirdLoginReturn
    {
        public bool Success;
        public bool IsProcess;
        public string UserId;
        public string Token;
        public string Message;
        public string Appid;
        /// <summary>
        /// The constructor does not set this, so it keeps the enum's default unless a caller
        /// assigns it.
        /// </summary>
        public CLoginWay LoginWay;

        public ThirdLoginReturn(bool success, string message, string userId = "", string token = "", string appid = "", bool isProcess = false)
        {
            Logger.Info("ThirdLoginReturn, success: {0}, message: {1}, userId: {2}, appId: {3}", success, message, userId, appid);
            
            Success = success;
            UserId = userId;
            Token = token;
            Message = message;
            Appid = appid;
            IsProcess = isProcess;
        }
    }
}
