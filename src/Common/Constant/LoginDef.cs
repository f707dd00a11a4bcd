/*
 * String names for login methods and sales channels, plus two checks on a channel name. LoginDef
 * holds the login-method names. ChannelDef holds the channel names and two methods, IsUSDKLogin
 * and ChannelNameToLoginWay, both of which switch on exact string matches against its constants.
 * Most channel strings equal the matching login-method string, but the Apple pair differs:
 * ChannelDef uses "AppStore" and "AppStoreCN" where LoginDef uses "apple" and "applecn". Comparing
 * a login-method value with a channel value therefore fails for Apple.
 */
using Game.Constant;
using vFrame.Core.Loggers;

namespace Hotfix.Common.Constant
{
    public class LoginDef
    {
        /// <summary>上次登录方式</summary>
        public const string LoginWayKey = "LoginWayKey";

        public const string GuestWay = "guest";
        public const string FbWay = "facebook";
        public const string AppleWay = "apple";
        public const string TapTapWay = "taptap";
        public const string HuaWeiWay = "huawei";
        public const string OppoWay = "oppo";
        public const string VivoWay = "vivo";
        public const string AppleCnWay = "applecn";
        public const string XiaomiWay = "xiaomi";
        public const string MeizuWay = "meizu";
        public const string YybWay = "yyb";
        public const string UWPWay = "UWP";
        public const string MgWay = "mg";
        public const string QuickWay = "quick";
        public const string QuickHwOppoWay = "quickhw_oppo";
        public const string QuickHwVivoWay = "quickhw_vivo";
        public const string QuickHwXiaomiWay = "quickhw_xiaomi";
        public const string QuickHwOnestoreWay = "quickhw_onestore";
    }

    public static class ChannelDef
    {
        public const string Guest = "guest";
        public const string Facebook = "facebook";
        public const string Apple = "AppStore";
        public const string TapTap = "taptap";
        public const string HuaWei = "huawei";
        public const string Oppo = "oppo";
        public const string Vivo = "vivo";
        public const string AppleCn = "AppStoreCN";
        public const string Xiaomi = "xiaomi";
        public const string Meizu = "meizu";
        public const string Yyb = "yyb";
        public const string UWP = "UWP";
        public const string Mg = "mg";
        public const string Quick = "quick";
        public const string QuickHw_Oppo = "quickhw_oppo";
        public const string QuickHw_Vivo = "quickhw_vivo";
        public const string QuickHw_Xiaomi = "quickhw_xiaomi";
        public const string QuickHw_Onestore = "quickhw_onestore";

        /// <summary>
        /// Returns true for every ChannelDef channel except Guest, Facebook, Apple and AppleCn. Any
        /// other input, including null, falls to default and gives false. For example, "taptap"
        /// gives true, while "TapTap" gives false because a string switch compares ordinally and is
        /// case-sensitive. "AppStore" also gives false.
        /// </summary>
        public static bool IsUSDKLogin(string channelName)
        {
            switch (channelName)
            {
                case TapTap:
                case HuaWei:
                case Oppo:
                case Vivo:
                case Xiaomi:
                case Meizu:
                case Yyb:
                case UWP:
                case Mg:
                case Quick:
                case QuickHw_Oppo:
                case QuickHw_Vivo:
                case QuickHw_Xiaomi:
                case QuickHw_Onestore:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps each channel for which IsUSDKLogin is true to the CLoginWay member of the same
        /// name. Every other input returns CLoginWay.GUEST instead of failing: Facebook, Apple,
        /// AppleCn, a misspelled name or null. A wrong channel string therefore yields GUEST
        /// without any error.
        /// </summary>
        public static CLoginWay ChannelNameToLoginWay(string channelName)
        {
            // The cases here match those in IsUSDKLogin one for one. A channel added to only one
            // switch would give true from IsUSDKLogin but GUEST here, so the two lists must change
            // together.
            switch (channelName)
            {
                case TapTap:
                    return CLoginWay.TAPTAP;
                case HuaWei:
                    return CLoginWay.HUAWEI;
                case Oppo:
                    return CLoginWay.OPPO;
                case Vivo:
                    return CLoginWay.VIVO;
                case Xiaomi:
                    return CLoginWay.XIAOMI;
                case Meizu:
                    return CLoginWay.MEIZU;
                case Yyb:
                    return CLoginWay.YYB;
                case UWP:
                    return CLoginWay.UWP;
                case Mg:
                    return CLoginWay.MG;
                case Quick:
                    return CLoginWay.QUICK;
                case QuickHw_Oppo:
                    return CLoginWay.QUICKHW_OPPO;
                case QuickHw_Vivo:
                    return CLoginWay.QUICKHW_VIVO;
                case QuickHw_Xiaomi:
                    return CLoginWay.QUICKHW_XIAOMI;
                case QuickHw_Onestore:
                    return CLoginWay.QUICKHW_ONESTORE;
                default:
                    return CLoginWay.GUEST;
            }
        }
    }
}
