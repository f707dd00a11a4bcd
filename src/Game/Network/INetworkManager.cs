/*
 * Contract for the client network layer. It holds the player's HTTP identity, registers post
 * endpoints per service and server type, sends protobuf requests by command id, and reports game
 * server time as stamps and DateTime values.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Google.Protobuf;

namespace Game.Network
{
    /// <summary>
    /// 网络管理器接口
    /// </summary>
    public interface INetworkManager
    {
        string GetPlayerUID();

        void SetHttpContext(string uid, string session);

        void AddHttpPostService(string url, ServiceType serviceType, ServerType serverType);

        /// <summary>
        /// TRsp must be a class with a parameterless constructor, which lets an implementation
        /// create the response message before parsing into it. The token allows the call to be
        /// cancelled.
        /// </summary>
        UniTask<Response> SendHttpRequest<TReq, TRsp>(Clientproto.ID cmd, TReq request,
                CancellationToken cancellationToken, NetworkOptions options)
                where TReq : IMessage
                where TRsp : class, IMessage, new();

        long GetGameServerStamp();

        long GetRealGameServerStamp();

        float GetGameServerStampFloat();

        DateTime GetGameServerDateTime();

        long GetGameServerUpdateStamp();

        DateTime GetGameServerUpdateDateTime();

        long GetUpdateStamp(long timestamp);

        DateTime GetUpdateDateTime(long timestamp);

        void SetServerTimeZoneInfo(int zoneOffset);

        void SetStampOffset(long offset);

        void ResetStampOffset();

        /// <summary>
        /// Unless told otherwise, this waits on the Command service of the Game server.
        /// </summary>
        UniTask WaitForCommunicationComplete(CancellationToken token,
                ServiceType serviceType = ServiceType.Command,
                ServerType serverType = ServerType.Game);
    }
}
