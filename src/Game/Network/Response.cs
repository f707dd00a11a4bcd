namespace Game.Network
{
    /// <summary>
    /// 表示一个操作返回的结果
    /// </summary>
    public struct Response
    {
        /// <summary>
        /// 操作执行的结果 true 操作成功; false 操作失败
        /// </summary>
        public readonly bool Ok;

        /// <summary>
        /// 网络操作执行的结果 true 网络操作成功; false 网络操作失败
        /// </summary>
        public readonly bool NetworkOk;

        /// <summary>
        /// 操作执行的结果对象
        /// </summary>
        public readonly object Data;

        /// <summary>
        /// 响应码
        /// </summary>
        public readonly int RespRet;

        /// <summary>
        /// 响应码对应的文案
        /// </summary>
        public readonly string RespCode;

        /// <summary>
        /// RespRet defaults to 0 and RespCode to empty, so a network failure and a failed decode
        /// both report 0.
        /// </summary>
        public Response(bool ok, bool networkOk, object data, int respRet = 0, string respCode = "")
        {
            Ok = ok;
            NetworkOk = networkOk;
            Data = data;
            RespRet = respRet;
            RespCode = respCode;
        }

        /// <summary>
        /// Shorthand for the constructor; Ok false with NetworkOk true means the server answered
        /// but the call did not succeed.
        /// </summary>
        public static Response From(bool ok, bool networkOk, object data = null, int respRet = 0, string respCode = "")
        {
            return new Response(ok, networkOk, data, respRet, respCode);
        }
    }
}
