using System;
using System.Collections.Generic;
using System.Threading;
using Clientproto;
using Cysharp.Threading.Tasks;
using Firebase.Crashlytics;
using Game.Common;
using Game.Constant;
using Game.Network.Decorator;
using Game.Network.Http;
using Google.Protobuf;
using Hotfix;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Manager;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Dialog;
using UnityEngine;
using vFrame.Core;
using vFrame.Core.Loggers;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game.Network
{
    public class NetworkManager : ClientManager, INetworkManager
    {
        private const string OffsetKey = "GameServerStampOffset";
        private const string UpdateOffsetKey = "GameServerUpdateStampOffset";
        private const long StatusCodeSuccess = 0;
        /// <summary>
        /// Status 13 is treated as a timeout and shows no error notification.
        /// </summary>
        private const long StatusCodeTimeout = 13;
        /// <summary>
        /// This return code triggers a relogin event and the session dialog.
        /// </summary>
        private const int SessionErrorCode = 23003;
        /// <summary>
        /// Used when a caller passes null options: the Normal server with the waiting panel shown.
        /// </summary>
        private static readonly NetworkOptions DefaultOptions = new NetworkOptions(ServerType.Normal, true);

        private Dictionary<string, INetworkService> _services = new Dictionary<string, INetworkService>();
        private string _uid = string.Empty;
        private string _session = string.Empty;
        private long _gameServerStamp = 0;
        private float _updateStamp = 0;
        private long _gameServerStampOffset = 0;
        /// <summary>
        /// Hours from UTC used to find the daily reset; it stays -5 until SetServerTimeZoneInfo is
        /// called.
        /// </summary>
        private int _serverTimeZoneOffset = -5; //默认为UTC-5的时区
        private CancellationTokenSource _cts;

        /// <summary>
        /// The offset is loaded before services exist, so stamps read during startup already
        /// include the saved calibration.
        /// </summary>
        public override UniTask Activate()
        {
            _cts = new CancellationTokenSource();
            _services ??= new Dictionary<string, INetworkService>();
            LoadStampOffset();
            LoadNetworkService();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// The token is cancelled before services close, so a pending session dialog creation is
        /// stopped first.
        /// </summary>
        public override UniTask Deactivate()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            UnloadNetworkService();
            return UniTask.CompletedTask;
        }

        public string GetPlayerUID()
        {
            return _uid;
        }

        public void SetHttpContext(string uid, string session)
        {
            _uid = uid;
            _session = session;
            // Ties crash reports to the player once a session is known.
            Crashlytics.SetUserId(_uid); //埋点添加玩家UID
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.LoginConnectHttpSuccess);
            Logger.Info(LogTagDef.Network, "Set http context, uid:{0}", _uid);
        }

        /// <summary>
        /// Keys have the form "Http-Platform"; a service added again under the same pair replaces
        /// the old one.
        /// </summary>
        private static string ServiceKey(ServiceType serviceType, ServerType serverType)
        {
            return string.Format("{0}-{1}", serviceType, serverType);
        }

        /// <summary>
        /// 加载网络登录服务
        /// </summary>
        private void LoadNetworkService()
        {
            // Only the Platform login service is created here; the Normal game service must be
            // added later through AddHttpPostService.
            var timeout = TimeSpan.FromSeconds(30);
            var gameConfig = GameApp.Instance().GetGameConfig();
            var serviceKey = ServiceKey(ServiceType.Http, ServerType.Platform);

            //初始化登录服务
            var service = new HttpPostService(gameConfig.platformUrl + "/account", timeout,
                new IRPCDecorator[]
                {
                    new ErrorHandingDecorator(),
                    new LoggingDecorator(),
                    new TimeoutDecorator(),
                }
            );
            _services[serviceKey] = service;
        }

        private void UnloadNetworkService()
        {
            foreach (var service in _services.Values)
            {
                service.Close();
            }

            _services.Clear();
            // The dictionary is set to null, so adding or getting a service after Deactivate and
            // before the next Activate throws.
            _services = null;
        }

        public void AddHttpPostService(string url, ServiceType serviceType, ServerType serverType)
        {
            var serviceKey = ServiceKey(serviceType, serverType);
            var timeout = TimeSpan.FromSeconds(30);
            
            var service = new HttpPostService(url, timeout,
                new IRPCDecorator[]
                {
                    new ErrorHandingDecorator(),
                    new LoggingDecorator(),
                    new TimeoutDecorator(),
                }
            );
            _services[serviceKey] = service;
        }

        private INetworkService GetService(ServiceType serviceType, ServerType serverType)
        {
            var serviceKey = ServiceKey(serviceType, serverType);
            // Returns null for an unregistered pair; callers treat that as not connected.
            return _services.TryGetValue(serviceKey, out var service) ? service : null;
        }

        private static byte[] Serialize<T>(T obj) where T : IMessage
        {
            return obj.ToByteArray();
        }

        private static T Deserialize<T>(byte[] data) where T : class, IMessage, new()
        {
            // A throwaway instance supplies the parser for T; malformed bytes surface as a parser
            // exception.
            return new T().Descriptor.Parser.ParseFrom(data) as T;
        }

        private static void HandleStatusCode(long statusCode)
        {
            Logger.Warning(LogTagDef.Network, "HandleStatusCode {0}", statusCode);
            if (statusCode == StatusCodeTimeout)
            {
                return;
            }

            var errorTip = LocalizationUtils.GetLocalizedText("ID_NETWORK_ERROR", statusCode);
            Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotification(errorTip);
        }

        private async UniTaskVoid HandleSessionError()
        {
            // Only one session dialog at a time, even when several requests fail with the session
            // code.
            if (MessageDialogHigh.IsOpen)
            {
                return;
            }

            var title = LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS");
            var text = LocalizationUtils.GetLocalizedText("ID_SESSION_ERROR");
            var dialogContext = new DialogContext(title, text, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");

            var dialog = await View.CreateTopView<MessageDialogHigh>(_cts.Token, dialogContext);
            // Both buttons lead to this listener, which quits the app.
            dialog.SetClickListener(() =>
            {
                ApplicationUtils.Quit();
                return true;
            });
        }

        private void HandleReturnCode(int packRespRet)
        {
            Logger.Warning(LogTagDef.Network, "HandleReturnCode {0}", packRespRet);
            if (packRespRet == SessionErrorCode)
            {
                GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.OnReLogin);
                HandleSessionError().Forget();
                return;
            }


            // A mapped message id wins over the generic error text with the numeric code.
            if (ErrorMessageUtils.GetErrorMessage(packRespRet, out var msgId))
            {
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId(msgId);
                return;
            }

            var errorTip = LocalizationUtils.GetLocalizedText("ID_NETWORK_ERROR", packRespRet);
            Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotification(errorTip);
        }

        private async UniTask<(bool, PackResp)> SendHttpRequest(PackReq request, CancellationToken cancellationToken,
            ServerType serverType)
        {
            var service = GetService(ServiceType.Http, serverType);
            // Returns failure without calling the status handler, so an unconnected service shows
            // no notification.
            if (service == null || !service.Connected())
            {
                return (false, null);
            }

            var postData = Serialize(request);
            var rpcResponse = await service.RemoteCall(postData, cancellationToken);
            // A non-zero transport status shows a notification unless it is a timeout; no response
            // body is parsed.
            if (rpcResponse.StatusCode != StatusCodeSuccess)
            {
                HandleStatusCode((long)rpcResponse.StatusCode);
                return (false, null);
            }

            var packResp = Deserialize<PackResp>(rpcResponse.RawData);
            return (true, packResp);
        }

        public async UniTask<Response> SendHttpRequest<TReq, TRsp>(
            ID cmd,
            TReq request,
            CancellationToken cancellationToken,
            NetworkOptions options) where TReq : IMessage where TRsp : class, IMessage, new()
        {
            // Null options fall back to DefaultOptions.
            options ??= DefaultOptions;
            var service = GetService(ServiceType.Http, options.ServerType);
            if (service == null || !service.Connected())
            {
                return Response.From(false, false, null);
            }

            Logger.Info(LogTagDef.Network, "[SEND MSG] ID: {0}, REQ: {1}", cmd, request.ToString());
            var packReq = new PackReq()
            {
                Uid = _uid,
                Session = _session,
                Cmd = (uint)cmd,
                ReqData = Google.Protobuf.ByteString.CopyFrom(Serialize(request))
            };

            var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
            // The waiting panel is hidden once the awaited call finishes, whether it returns or
            // throws.
            if (options.ShowWaiting)
            {
                uiManager.ShowWaitingPanel();
            }

            bool ok;
            PackResp packResp;
            try
            {
                (ok, packResp) = await SendHttpRequest(packReq, cancellationToken, options.ServerType);
            }
            finally
            {
                if (options.ShowWaiting)
                {
                    uiManager.HideWaitingPanel();
                }
            }

            if (!ok)
            {
                return Response.From(false, false, null);
            }

            // The server clock is updated before checking Ret, so failed replies still calibrate
            // time.
            SetGameServerStamp(packResp.ServerTime);
            if (packResp.Ret != 0)
            {
                HandleReturnCode(packResp.Ret);
                // NetworkOk is true here because the server did reply; the error code goes to the
                // caller in RespRet.
                return Response.From(false, true, null, packResp.Ret);
            }

            var data = Deserialize<TRsp>(packResp.RespData.ToByteArray());
            if (data is null)
            {
                Logger.Error(LogTagDef.Network, "Deserialize PackResp failed, cmd:{0}", packResp.Cmd);
                return Response.From(false, true, null);
            }

            Logger.Info(LogTagDef.Network, "[RECV MSG] ID: {0}, RSP: {1}", cmd, data.ToString());
            return Response.From(true, true, data);
        }

        /// <summary>
        /// Saves the server time with the local realtime clock value, which later reads use as
        /// their base.
        /// </summary>
        private void SetGameServerStamp(long serverTime)
        {
            _gameServerStamp = serverTime;
            _updateStamp = Time.realtimeSinceStartup;
        }

        public long GetGameServerStamp()
        {
            // Calibrated time is server stamp plus whole seconds elapsed since the last reply plus
            // the stored offset; for example 1000 + floor(12.7) + 5 = 1017.
            return _gameServerStamp + Mathf.FloorToInt(Time.realtimeSinceStartup - _updateStamp) + _gameServerStampOffset;
        }

        public long GetRealGameServerStamp()
        {
            // Same as GetGameServerStamp but without the manual offset.
            return _gameServerStamp + Mathf.FloorToInt(Time.realtimeSinceStartup - _updateStamp);
        }

        public float GetGameServerStampFloat()
        {
            // Keeps the fraction of a second; float loses whole seconds at large stamps.
            return _gameServerStamp + Time.realtimeSinceStartup - _updateStamp + _gameServerStampOffset;
        }

        /// <summary>
        /// Shifts to the server zone, then subtracts seconds past local midnight; with offset -5
        /// and stamp 18000, the UTC hour is 0 and the result is 18000.
        /// </summary>
        public long GetGameServerUpdateStamp()
        {
            var currentTimeStamp = GetGameServerStamp();
            var updateTimeStamp =
                DateTimeUtils.TimeStampToDateTimeUtc(currentTimeStamp + _serverTimeZoneOffset * 3600);
            var remainSec = updateTimeStamp.Hour * 3600 + updateTimeStamp.Minute * 60 +
                            updateTimeStamp.Second;
            return currentTimeStamp - remainSec;
        }

        public DateTime GetGameServerDateTime()
        {
            return DateTimeUtils.TimeStampToDateTime(GetGameServerStamp());
        }

        public DateTime GetGameServerUpdateDateTime()
        {
            return DateTimeUtils.TimeStampToDateTime(GetGameServerUpdateStamp());
        }

        public long GetUpdateStamp(long timestamp)
        {
            var updateTimeStamp =
                DateTimeUtils.TimeStampToDateTimeUtc(timestamp + _serverTimeZoneOffset * 3600);
            var remainSec = updateTimeStamp.Hour * 3600 + updateTimeStamp.Minute * 60 +
                            updateTimeStamp.Second;
            return timestamp - remainSec;
        }

        public DateTime GetUpdateDateTime(long timestamp)
        {
            var updateTimeStamp =
                DateTimeUtils.TimeStampToDateTimeUtc(timestamp + _serverTimeZoneOffset * 3600);
            var remainSec = updateTimeStamp.Hour * 3600 + updateTimeStamp.Minute * 60 +
                            updateTimeStamp.Second;
            return DateTimeUtils.TimeStampToDateTime(timestamp - remainSec);
        }

        public UniTask WaitForCommunicationComplete(CancellationToken token,
            ServiceType serviceType = ServiceType.Http,
            ServerType serverType = ServerType.Normal)
        {
            // Throws if no service is registered for the pair.
            return GetService(serviceType, serverType).WaitForCommunicationComplete(token);
        }

        public void SetServerTimeZoneInfo(int zoneOffset)
        {
            _serverTimeZoneOffset = zoneOffset;
        }

        private void LoadStampOffset()
        {
            var value = PlayerPrefsUtils.GetString(OffsetKey, "0");
            // An unparsable saved value is read as 0.
            _gameServerStampOffset = long.TryParse(value, out var offset) ? offset : 0;
        }

        private void SaveStampOffset()
        {
            PlayerPrefsUtils.SetString(OffsetKey, _gameServerStampOffset.ToString());
            PlayerPrefsUtils.Save();
        }

        /// <summary>
        /// Stored in PlayerPrefs so the calibration is kept across restarts.
        /// </summary>
        public void SetStampOffset(long offset)
        {
            _gameServerStampOffset = offset;
            SaveStampOffset();
        }

        public void ResetStampOffset()
        {
            SetStampOffset(0);
        }
    }
}
