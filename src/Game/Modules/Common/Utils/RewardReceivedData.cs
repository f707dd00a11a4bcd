using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Common.Utils
{
    /// <summary>
    /// 奖励接收数据结构，存储了奖励的类型、变化值和气泡ID
    /// </summary>
    public sealed class RewardReceivedData
    {
        /// <summary>
        /// 奖励类型定义，表示奖励的种类
        /// </summary>
        public RewardTypeDef RewardType;
        
        /// <summary>
        /// 资源变化值，表示资源增加或减少的数量
        /// </summary>
        public int ResourceDeltaValue;
        
        /// <summary>
        /// 气泡ID，用于标识奖励气泡的唯一性
        /// </summary>
        public ulong BubbleId;
    }
}
