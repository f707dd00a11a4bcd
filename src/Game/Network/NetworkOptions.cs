using Game.Constant;

namespace Game.Network
{
    /// <summary>
    /// 网络配置选项
    /// </summary>
    public class NetworkOptions
    {
        /// <summary>
        /// 是否显示等待转圈
        /// </summary>
        public readonly bool ShowWaiting;

        /// <summary>
        /// 服务器类型
        /// </summary>
        public readonly ServerType ServerType;
        
        /// <summary>
        /// ShowWaiting only shows and hides the waiting panel around one request; serverType picks
        /// which registered service is used.
        /// </summary>
        public NetworkOptions(ServerType serverType, bool showWaiting = false)
        {
            ServerType = serverType;
            ShowWaiting = showWaiting;
        }
    }
}
