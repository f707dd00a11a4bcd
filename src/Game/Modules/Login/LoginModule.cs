/*
 * Handles account login against two servers: a guest login on the hall server that yields account
 * sessions, a lookup of the game server address, and guest or third-party logins on the game
 * server that set up the network session, random seed, ad settings and player data. The chosen
 * login way and a machine code persist in PlayerPrefs between runs, and static helpers map the
 * login way to storage strings, channel names and platform codes. A game server reply that
 * succeeds can still be rejected by anti-addiction validation or a force-update flag before any
 * session state is applied. Accepted game logins report account events through EventLogModule and
 * dispatch UserLogin.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Game.Constant;
using Game.Network;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using Hotfix.Engine.Sdk;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Player;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Login
{
    public class LoginModule : ModuleBase
    {
        /// <summary>
        /// PlayerPrefs key under which SaveLoginInfo stores the machine code and GetLoginInfo reads
        /// it back.
        /// </summary>
        private const string PrefsKeyName = "MachineCode";
        /// <summary>
        /// Computed once per module instance and sent as GroupID in both game server login
        /// requests.
        /// </summary>
        private readonly UInt32 _groupId = GroupIdUtils.GetGroupId();

        /// <summary>
        /// Set true by ThridLogin only after every acceptance check has passed; callers can also
        /// set it through SetThirdLogin.
        /// </summary>
        private bool _isBindThird; //是否已绑定
        private string _thirdUserId;
        /// <summary>
        /// Filled only by PlatformGuestLogin from the hall reply; ThridLogin falls back to
        /// _accountId and _accountGameSession when it gets a null user id or token.
        /// </summary>
        private string _accountId;
        private string _accountSession;
        private string _accountGameSession;
        /// <summary>
        /// The three ad fields are copied from AdInfo on each accepted game server login and stay
        /// null until then.
        /// </summary>
        public string _adKey;
        public string _adUnitA;
        public string _adUnitB;
        private string _appId;//下线之前使用的三方平台的APPID
        private string _channel;//渠道
        private string _platformId;//平台ID 'facebook','appstore'等

        private EventLogModule _eventLogModule;

        /// <summary>
        /// _channel stays null until this runs, and every request that sends a channel reads it
        /// from here.
        /// </summary>
        protected override void OnActivate()
        {
            _eventLogModule = GetModule<EventLogModule>();
            var gameConfig = Singleton<GameApp>.Instance().GetGameConfig();
            _channel = gameConfig.channel;
        }

        /// <summary>
        /// Prefs are saved immediately, so the machine code persists even if the login request that
        /// follows fails.
        /// </summary>
        private static void SaveLoginInfo(string machineCode)
        {
            PlayerPrefsUtils.SetString(PrefsKeyName, machineCode);
            PlayerPrefsUtils.Save();
        }
        public bool IsThirdLogin()
        {
            return _isBindThird;
        }

        public void SetThirdLogin(bool isBindThird)
        {
            _isBindThird = isBindThird;
        }

        public void SetThirdUserId(string userId)
        {
            _thirdUserId = userId;
        }

        public string GetThirdUserId()
        {
            return _thirdUserId;
        }

        public string GetCurrentAccountId()
        {
            // Guest logins identify the player by the hall account id; any other stored way uses
            // the third-party id set through SetThirdUserId.
            if (GetLoginWayInStorage() == CLoginWay.GUEST)
            {
                return _accountId;
            }
            return _thirdUserId;
        }

        //获取当前游戏的渠道名称
        public string GetLoginChannelName()
        {
            // Derived from the login way in PlayerPrefs, not from _isBindThird or the platform
            // fields.
            var loginWay = GetLoginWayInStorage();
            var pt = GetChannelNameByWay(loginWay);
            return pt;
        }

        //获取下线之前使用的平台ID
        public string GetLoginPlatformName()
        {
            return _platformId;
        }

        //获取下线之前使用的平台APPID
        public string GetLoginAppId()
        {
            return _appId;
        }

        //获取登录方式
        public static CLoginWay GetLoginWayInStorage()
        {
            // Missing, empty or unrecognised strings all fall back to GUEST, so a fresh install
            // reads as a guest login. The accepted strings match the ones SetLoginWayInStorage
            // writes.
            var way = PlayerPrefsUtils.GetString("LoginWayKey", "");
            switch (way)
            {
                case "":
                case "guest":
                    return CLoginWay.GUEST;
                case "facebook":
                    return CLoginWay.FACEBOOK;
                case "apple":
                    return CLoginWay.APPLE;
                case "taptap":
                    return CLoginWay.TAPTAP;
                case "huawei":
                    return CLoginWay.HUAWEI;
                case "oppo":
                    return CLoginWay.OPPO;
                case "vivo":
                    return CLoginWay.VIVO;
                case "applecn":
                    return CLoginWay.APPLECN;
                case "xiaomi":
                    return CLoginWay.XIAOMI;
                case "yyb":
                    return CLoginWay.YYB;
                case "meizu":
                    return CLoginWay.MEIZU;
                case "UWP":
                    return CLoginWay.UWP;
                case "mg":
                    return CLoginWay.MG;
                case "quick":
                    return CLoginWay.QUICK;
                case "quickhw_oppo":
                    return CLoginWay.QUICKHW_OPPO;
                case "quickhw_vivo":
                    return CLoginWay.QUICKHW_VIVO;
                case "quickhw_xiaomi":
                    return CLoginWay.QUICKHW_XIAOMI;
                case "quickhw_onestore":
                    return CLoginWay.QUICKHW_ONESTORE;
                default:
                    return CLoginWay.GUEST;
            }
        }

        //保存登录方式
        public static void SetLoginWayInStorage(CLoginWay loginWay)
        {
            // Any enum value without a case keeps the default "guest" string; saving at once keeps
            // the choice across restarts.
            Logger.Info(LogTagDef.Game, "Set login way: {0}", loginWay.ToString());
            var way = "guest";
            switch (loginWay)
            {
                case CLoginWay.GUEST:
                    way = "guest";
                    break;
                case CLoginWay.FACEBOOK:
                    way = "facebook";
                    break;
                case CLoginWay.APPLE:
                    way = "apple";
                    break;
                case CLoginWay.TAPTAP:
                    way = "taptap";
                    break;
                case CLoginWay.HUAWEI:
                    way = "huawei";
                    break;
                case CLoginWay.OPPO:
                    way = "oppo";
                    break;
                case CLoginWay.VIVO:
                    way = "vivo";
                    break;
                case CLoginWay.APPLECN:
                    way = "applecn";
                    break;
                case CLoginWay.XIAOMI:
                    way = "xiaomi";
                    break;
                case CLoginWay.YYB:
                    way = "yyb";
                    break;
                case CLoginWay.MEIZU:
                    way = "meizu";
                    break;
                case CLoginWay.UWP:
                    way = "UWP";
                    break;
                case CLoginWay.MG:
                    way = "mg";
                    break;
                case CLoginWay.QUICK:
                    way = "quick";
                    break;
                case CLoginWay.QUICKHW_OPPO:
                    way = "quickhw_oppo";
                    break;
                case CLoginWay.QUICKHW_VIVO:
                    way = "quickhw_vivo";
                    break;
                case CLoginWay.QUICKHW_XIAOMI:
                    way = "quickhw_xiaomi";
                    break;
                case CLoginWay.QUICKHW_ONESTORE:
                    way = "quickhw_onestore";
                    break;
            }

            PlayerPrefsUtils.SetString("LoginWayKey", way);
            PlayerPrefsUtils.Save();
        }

        //登录方式转渠道名称
        public static string GetChannelNameByWay(CLoginWay loginWay)
        {
            // Unlike the storage strings, APPLE and APPLECN map to "AppStore" and "AppStoreCN";
            // any unlisted value gives an empty string.
            switch (loginWay)
            {
                case CLoginWay.GUEST:
                    return "guest";
                case CLoginWay.FACEBOOK:
                    return "facebook";
                case CLoginWay.APPLE:
                    return "AppStore";
                case CLoginWay.TAPTAP:
                    return "taptap";
                case CLoginWay.HUAWEI:
                    return "huawei";
                case CLoginWay.OPPO:
                    return "oppo";
                case CLoginWay.VIVO:
                    return "vivo";
                case CLoginWay.APPLECN:
                    return "AppStoreCN";
                case CLoginWay.XIAOMI:
                    return "xiaomi";
                case CLoginWay.YYB:
                    return "yyb";
                case CLoginWay.MEIZU:
                    return "meizu";
                case CLoginWay.UWP:
                    return "UWP";
                case CLoginWay.MG:
                    return "mg";
                case CLoginWay.QUICK:
                    return "quick";
                case CLoginWay.QUICKHW_OPPO:
                    return "quickhw_oppo";
                case CLoginWay.QUICKHW_VIVO:
                    return "quickhw_vivo";
                case CLoginWay.QUICKHW_XIAOMI:
                    return "quickhw_xiaomi";
                case CLoginWay.QUICKHW_ONESTORE:
                    return "quickhw_onestore";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Prefers the code saved by an earlier login; otherwise falls back to Unity's
        /// SystemInfo.deviceUniqueIdentifier without saving it.
        /// </summary>
        public static string GetLoginInfo()
        {
            var machineCode = PlayerPrefsUtils.GetString(PrefsKeyName);
            if (!string.IsNullOrEmpty(machineCode))
            {
                return machineCode;
            }

            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        ///  这里是直接连接大厅服务器登录
        /// </summary>
        /// <returns></returns>
        public async UniTask<Response> PlatformGuestLogin(string machineCode)
        {
            // 游客登录
            SaveLoginInfo(machineCode);
            // The hall request goes to ServerType.WEBHALL; account id and sessions are stored only
            // on success, and the response is returned either way for the caller to inspect.
            var request = new C2S_AccountGuestLogin()
            {
                MachineId = machineCode
            };
            var options = new NetworkOptions(ServerType.WEBHALL, true);
            var guestLoginResult = await SendHttpRequest<C2S_AccountGuestLogin, S2C_AccountGuestLogin>(ID.AccountGuestLogin, request, options);
            if (!guestLoginResult.Ok)
            {
                return guestLoginResult;
            }

            var guestLoginRes = guestLoginResult.Data as S2C_AccountGuestLogin;

            _accountId = guestLoginRes.AccountId;
            _accountSession = guestLoginRes.AccountSession;
            _accountGameSession = guestLoginRes.AccountGameSession;

            return guestLoginResult;
        }

        /// <summary>
        /// Only result code 500 from the anti-addiction startup counts as a pass; any other code
        /// becomes a failed Response carrying that code, which both login methods return unchanged.
        /// </summary>
        private async UniTask<Response> ValidateAntiAddiction(string userId)//反沉迷验证
        {
            var result = await Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetSdkManager().GetAntiAddiction().StartUp(userId);
            if (result.code != 500)
            {
                Logger.Warning(LogTagDef.Game,"User anti-addiction validation failed, code: {0}, userId: {1}", result.code ,userId);
                return Response.From(false, true, null, result.code);
            }
            return Response.From(true, true);
        }

        /// <summary>
        /// Acceptance runs in a fixed order: the server reply, then anti-addiction, then the
        /// force-update flag. Only after all three pass are time zone, uid and session, ad units,
        /// random seed and player data applied, so a rejected login leaves the earlier network
        /// context as it was.
        /// </summary>
        public async UniTask<Response> GameServerGuestLogin(string machineCode)
        {
            SaveLoginInfo(machineCode);
            // Sid is fixed at 0, while the asset version, network type and channel are read at
            // call time.
            var request = new C2S_GuestLogin
            {
                MachineId = machineCode, 
                Sid = 0,
                GroupID = _groupId, 
                Version = Singleton<GameApp>.Instance().AssetsVersion,
                Network = NetworkUtils.GetNetworkReachabilityType(),
                Channel = _channel
            };
            // No NetworkOptions are passed here, unlike the WEBHALL requests.
            var response = await SendHttpRequest<C2S_GuestLogin, S2C_Login>(ID.GuestLogin, request);
            if (!response.Ok)
            {
                return response;
            }
            var res = response.Data as S2C_Login;

            var antiAddiction = await ValidateAntiAddiction(res.Uid);
            if (!antiAddiction.Ok)
            {
                return antiAddiction;
            }

            if (res.ForceUpdate)
            {
                // A forced update comes back as a failure with code 0 and message key
                // ID_FORCE_UPDATE, which sets it apart from anti-addiction failures that carry the
                // SDK code.
                return Response.From(false, true, null, 0, "ID_FORCE_UPDATE");
            }

            var networkManager = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager();
            Logger.Info(LogTagDef.Game, "User Login, Uid:{0} ZoneInfo:{1}", res.Uid, res.ZoneInfo);
            networkManager.SetServerTimeZoneInfo(res.ZoneInfo);
            networkManager.SetHttpContext(res.Uid, res.Session);
            //记录广告类型
            _adKey = res.AdInfo.Key;
            _adUnitA = res.AdInfo.UnitA;
            _adUnitB = res.AdInfo.UnitB;
            //设置随机数种子
            RandomUtils.SetRandSeed(res.RandomSeed);

            // Guest logins are reported under the fixed way "machine".
            ReportLoginReg(res.HasReg, "machine");

            //玩家属性初始化
            GetModule<PlayerModule>().InitByUserLogin(res.Name, res.Head, res.Uid, res.RegTime);
            // Dispatched last, after PlayerModule is initialised, so listeners see the player data
            // already set.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UserLogin, response.Data);
            return response;
        }
        
        public async UniTask<Response> PlatformGetGameServer()
        {
            // Asks the hall server for the game server address; on success Address plus "/command"
            // is registered as the HTTP post service for ServiceType.GAME and ServerType.GAME.
            var request = new C2S_GetFrontendAddress
            {
                Pt = "",
                Channel = _channel,
                Version = Singleton<GameApp>.Instance().AssetsVersion
            };
            var options = new NetworkOptions(ServerType.WEBHALL, true);
            var response = await SendHttpRequest<C2S_GetFrontendAddress, S2C_GetFrontendAddress>(ID.GetFrontendAddress, request, options);
            if (!response.Ok)
            {
                return response;
            }
            var res = response.Data as S2C_GetFrontendAddress;
            Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().AddHttpPostService(res.Address + "/command", ServiceType.GAME, ServerType.GAME);
            return response;
        }
        
        //获取平台名称
        private string GetPlatformName(CLoginWay pt)
        {
            // Platform codes sent to the server differ from the channel names: APPLE and APPLECN
            // both give "appstore", UWP and MG both give "winstore", QUICKHW_XIAOMI gives "quick",
            // and GUEST or any unlisted way keeps the empty string. Each value matches at most one
            // of the independent checks.
            var plat = "";
            if (pt == CLoginWay.FACEBOOK)
            {
                plat = "facebook";
            }
            if (pt == CLoginWay.APPLE)
            {
                plat = "appstore";
            }
            if (pt == CLoginWay.TAPTAP)
            {
                plat = "taptap";
            }
            if (pt == CLoginWay.HUAWEI)
            {
                plat = "huawei";
            }
            if (pt == CLoginWay.OPPO)
            {
                plat = "oppo";
            }
            if (pt == CLoginWay.VIVO)
            {
                plat = "vivo";
            }
            if (pt == CLoginWay.APPLECN)
            {
                plat = "appstore";
            }
            if (pt == CLoginWay.XIAOMI)
            {
                plat = "xiaomi";
            }
            if (pt == CLoginWay.YYB)
            {
                plat = "yyb";
            }
            if (pt == CLoginWay.MEIZU)
            {
                plat = "meizu";
            }
            if (pt == CLoginWay.UWP)
            {
                plat = "winstore";
            }
            if (pt == CLoginWay.MG)
            {
                plat = "winstore";
            }
            if (pt == CLoginWay.QUICK)
            {
                plat = "quick";
            }
            if (pt == CLoginWay.QUICKHW_OPPO)
            {
                plat = "quickhw_oppo";
            }
            if (pt == CLoginWay.QUICKHW_VIVO)
            {
                plat = "quickhw_vivo";
            }
            if (pt == CLoginWay.QUICKHW_XIAOMI)
            {
                plat = "quick";//打包上架规定quickjsdk渠道号用quick
            }
            if (pt == CLoginWay.QUICKHW_ONESTORE)
            {
                plat = "quickhw_onestore";
            }
            return plat;
        }

        //平台绑定（游客登录绑定第三方平台）
        public async UniTask<Response> BindPlatform(string appid, string userId, string token, CLoginWay pt)
        {
            // Binds the machine code from GetLoginInfo to the third-party account. Only on success
            // are appid and platform code kept for GetLoginAppId and GetLoginPlatformName; the
            // stored login way is left unchanged.
            var platform = GetPlatformName(pt);
            var request = new C2S_BindPT
            {
                Pt = platform,
                AppId = appid,
                PtUid = userId,
                MachineId = GetLoginInfo(),
                Token = token
            };
            var response = await SendHttpRequest<C2S_BindPT, S2C_BindPT>(ID.BindPT, request);
            if (!response.Ok)
            {
                return response;
            }

            _appId = appid;
            _platformId = platform;
            return response;
        }

        //第三方登录 如果已经绑定账号
        public async UniTask<Response> ThridLogin(string machine, string userId, string token, string appid, CLoginWay pt)
        {
            // Follows the same acceptance order as GameServerGuestLogin. A null userId or token
            // falls back to the hall account id or game session, but an empty string is sent as
            // is, because ?? only replaces null.
            var platform = GetPlatformName(pt);
            var request = new C2S_Login
            {
                PtUid = userId??_accountId,
                PtSession = token??_accountGameSession,
                Pt = platform,
                GroupID = _groupId,
                Version = Singleton<GameApp>.Instance().AssetsVersion,
                AppId = appid,
                MachineId = machine,
                Network = NetworkUtils.GetNetworkReachabilityType(),
                Channel = _channel
            };
            var response = await SendHttpRequest<C2S_Login, S2C_Login>(ID.Login, request);//HTTP请求方式
            if (!response.Ok)
            {
                return response;
            }

            var res = response.Data as S2C_Login;

            var antiAddiction = await ValidateAntiAddiction(res.Uid);
            if (!antiAddiction.Ok)
            {
                return antiAddiction;
            }

            if (res.ForceUpdate)
            {
                return Response.From(false, true, null, 0, "ID_FORCE_UPDATE");
            }

            var networkManager = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager();
            Logger.Info(LogTagDef.Game, "User Login, Uid:{0} ZoneInfo:{1}", res.Uid, res.ZoneInfo);
            networkManager.SetServerTimeZoneInfo(res.ZoneInfo);
            networkManager.SetHttpContext(res.Uid, res.Session);
            //设置随机数种子
            RandomUtils.SetRandSeed(res.RandomSeed);
            //记录广告类型
            _adKey = res.AdInfo.Key;
            _adUnitA = res.AdInfo.UnitA;
            _adUnitB = res.AdInfo.UnitB;
            
            // Marks the session as third-party only once the login is fully accepted.
            SetThirdLogin(true);

            // The platform code, not the login way name, is reported as the way.
            ReportLoginReg(res.HasReg, platform);

            GetModule<PlayerModule>().InitByUserLogin(res.Name, res.Head, res.Uid, res.RegTime);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UserLogin, response.Data);
            return response;
        }

        /// <summary>
        /// When hasReg is false, account and role creation events are logged first; the login event
        /// is logged in every case.
        /// </summary>
        private void ReportLoginReg(bool hasReg, string way)
        {
            if (!hasReg)
            {
                _eventLogModule.LogAccountCreate();
                _eventLogModule.LogRoleCreate();
            }
            _eventLogModule.LogLogin();
        }

        /// <summary>
        /// Unlike GetCurrentAccountId, always returns the hall account id, which stays null until
        /// PlatformGuestLogin succeeds.
        /// </summary>
        public string GetAccountId()
        {
            return _accountId;
        }
    }
}
