/*
 * Per-scene spirit appearance state as plain public fields, with no methods: second timestamps for
 * the day rollover and the last appearance, the remaining spirit count, flags for each spirit
 * kind, the current batch, and a map from batch to an int per batch.
 */
using System.Collections.Generic;

namespace Hotfix.Game.Modules.Spirit
{
    public class SceneSpiritData
    {
        public long PassDayUpdateTime = 0; //上一次计算每日结束的时间戳(秒为单位)
        public long LastAppearTime = 0; //存的是上次精灵出现的时间戳(秒为单位)
        public int LeftSpiritNumber = 0; //当前剩余的可出现的精灵数量,每个场景存的值不同(考虑各个场景切换)
        public bool IsContainerAdSpirit = false; //是否是广告精灵
        public bool IsContainerViceIslandSpirit = false; //是否是岛屿精灵
        public bool IsContainerActivitySpirit = false; //是否是活动精灵
        public int SpiritAppearBatch; //精灵出现的批次
        /// <summary>
        /// Readonly fixes only the dictionary reference; entries can still be added and removed.
        /// </summary>
        public readonly Dictionary<int, int> AdSpiritRewardDic = new Dictionary<int,int>(); //每一批次的广告精灵奖励id列表
    }
}
