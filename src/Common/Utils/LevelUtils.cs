/*
 * Reads per-scene level records keyed by scene id and level, exposing the experience cap, power
 * limit and max level, and summing level-up rewards. Each lookup is a single config read on the Id
 * and Level columns.
 */
using System.Collections.Generic;
using Game;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using XlsxConvert.Auto.LevelConf;
using vFrame.Core.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Scenes.Board;

namespace Hotfix.Common.Utils
{
    public static class LevelUtils
    {
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();

        /// <summary>
        /// 获取单级等级配置
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="level"></param>
        public static LevelConf_Level_Record GetLevelConfig(int sceneId, int level)
        {
            return Reader.GetRecord<LevelConf_Level_Record>("Id", sceneId, "Level", level);
        }
        /// <summary>
        /// 获取等级经验上限
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static int GetExpMax(int sceneId, int level)
        {
            LevelConf_Level_Record record = GetLevelConfig(sceneId, level);
            return record.Exp;
        }

        /// <summary>
        /// 获取等级体力上限
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static int GetPowerMax(int sceneId, int level)
        {
            LevelConf_Level_Record record = GetLevelConfig(sceneId, level);
            return record.Limit;
        }

        /// <summary>
        /// 获取满级等级
        /// </summary>
        /// <param name="sceneId"></param>
        /// <returns></returns>
        public static int GetLevelMax(int sceneId)
        {
            // LevelMax is read from the level 1 row, so a scene needs a level 1 record for this to
            // work.
            LevelConf_Level_Record record = GetLevelConfig(sceneId, 1);
            return record.LevelMax;
        }


        /// <summary>
        /// 升级资源奖励
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="curLevel"></param>
        /// <param name="oldLevel"></param>
        /// <returns></returns>
        public static Dictionary<ResourceType, int> GetUpgradeReward(int sceneId, int curLevel, int oldLevel)
        {
            Dictionary<ResourceType, int> rewardDic = new Dictionary<ResourceType, int>();

            void AddReward(ResourceType type, int value)
            {
                // Non-positive values are skipped, so a type with no reward across the range is
                // absent from the dictionary rather than mapped to 0.
                if (value <= 0) return;
                if (!rewardDic.ContainsKey(type))
                {
                    rewardDic.Add(type, value);
                }
                else
                {
                    rewardDic[type] += value;
                }
            }
            // No level gain, including a level drop, returns an empty dictionary.
            if (curLevel <= oldLevel)
            {
                return rewardDic;
            }
            // Sums each level reached, excluding oldLevel itself: oldLevel 2 and curLevel 4 add
            // the Coin, Diamond and Energy of levels 3 and 4.
            for (int i = oldLevel + 1; i <= curLevel; i++)
            {
                LevelConf_Level_Record record = GetLevelConfig(sceneId, i);
                AddReward(ResourceType.Gold, record.Coin);
                AddReward(ResourceType.Diamond, record.Diamond);
                // The Energy column is credited as ResourceType.Power.
                AddReward(ResourceType.Power, record.Energy);
            }

            return rewardDic;
        }
    }
}
