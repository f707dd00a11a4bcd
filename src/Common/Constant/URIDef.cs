/*
 * Request path constants for platform register and login, server list, notice and game login; each
 * begins with a slash.
 */
namespace Hotfix.Common.Constant
{
    public static class URIDef
    {
        public const string PlatformRegister = "/rushregister";
        public const string PlatformLogin = "/rushlogin";
        public const string ServerList = "/serverlist";
        public const string GetOutNotice = "/getoutnotice";
        public const string Login = "/login";
    }
}
