/*
 * Scene property keys from 101 to 113, a range that does not overlap the player keys (1 to 8) or
 * the goods keys (from 201).
 */
namespace Hotfix.Common.Constant
{
    public static partial class EntityDef
    {
    public enum ScenePropertyType
    {
        SceneId = 101,
        Level,
        Exp,
        Worker,

        // 体力
        Power = 105,

        // 上次体力恢复时间
        LastPowerRecoverTime,
        /// <summary>
        /// Key is 107, ActivityId 108 and UnlimitedPowerDuration 110, so the explicit 111 below
        /// follows without a gap.
        /// </summary>
        Key,
        ActivityId,
        UnlimitedPowerStartTime,
        UnlimitedPowerDuration,
        /// <summary>
        /// 黄色票给
        /// </summary>
        TicketLow = 111,
        
        /// <summary>
        /// 粉色票
        /// </summary>
        TicketMiddle = 112,
        
        /// <summary>
        /// 蓝色票
        /// </summary>
        TicketHigh = 113
    }
    }
}
