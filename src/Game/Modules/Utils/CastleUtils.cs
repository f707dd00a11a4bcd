/*
 * Static helpers that read castle configuration through one shared config reader and turn its
 * delimited reward strings into CastleAddGoodsContext lists. Level records come from the castle
 * produce table, keyed by castle id and stage. Display records come from the castle display table,
 * keyed by castle id alone. Reward strings are '|'-separated entries of three '_'-separated
 * integers: the all-level parser groups them by their first field, while the per-level parser tags
 * each with the requested level. ParseNextLevelGoodsAndAddGoods builds on the per-level parser to
 * compare one level with the next, and malformed entries are logged under the config tag rather
 * than thrown.
 */
using System.Collections.Generic;
using Game;
using Game.Constant;
using Game.Core.Configs;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.ResourcesConf;

namespace Hotfix.Game.Modules.Utils
{
    public static class CastleUtils
    {
        /// <summary>
        /// Captured once when the class is first used, so GameApp must already provide its config
        /// reader by then; every method here reads through this one instance.
        /// </summary>
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();

        /// <summary>
        /// Looks up the produce record that matches both castle id and stage. A miss is logged, and
        /// the method still returns whatever the reader left in record, which callers check against
        /// null.
        /// </summary>
        public static ResourcesConf_Castleproduce_Record GetCastleLevelConfig(int castleId, int level)
        {
            if (!Reader.TryGetRecord("CastleId", castleId,
                    "Stage", level, out ResourcesConf_Castleproduce_Record record))
            {
                vFrame.Core.Loggers.Logger.Error(LogTagDef.Config,
                    "ResourcesConf_Castleproduce_Record Not Config,CastleId:{0},Level:{1}",
                    castleId, level);
            }

            return record;
        }

        public static ResourcesConf_CastleDisplay_Record GetCastleDisplayRecord(int castleId)
        {
            Reader.TryGetRecord("CastleId", castleId,
                out ResourcesConf_CastleDisplay_Record record);
            return record;
        }

        /// <summary>
        /// Returns null when the castle has no display record; otherwise returns a map from level
        /// to that level's rewards. For example, "1_2_3|1_4_5|2_2_3" gives level 1 two entries and
        /// level 2 one. Entries without exactly three fields, or with a non-integer field, are
        /// logged and skipped so the rest still load. The fourth constructor argument is always 0
        /// here.
        /// </summary>
        public static Dictionary<int, List<CastleAddGoodsContext>> ParseCastleAllLevelRewardItems(int castleId)
        {
            ResourcesConf_CastleDisplay_Record record = GetCastleDisplayRecord(castleId);
            if (record == null)
            {
                return null;
            }

            Dictionary<int, List<CastleAddGoodsContext>> dic = new Dictionary<int, List<CastleAddGoodsContext>>();
            string[] items = record.RewardDisplay.Split('|');
            foreach (string item in items)
            {
                string[] param = item.Split('_');
                if (param.Length != 3)
                {
                    vFrame.Core.Loggers.Logger.Error(LogTagDef.Config,
                        "ResourcesConf_CastleDisplay_Record Config Error,CastleId:{0}", castleId);
                    continue;
                }

                if (!int.TryParse(param[0], out int level) || !int.TryParse(param[1], out int type) ||
                    !int.TryParse(param[2], out int goodsType))
                {
                    vFrame.Core.Loggers.Logger.Error(LogTagDef.Config,
                        "ResourcesConf_CastleDisplay_Record Config Error,Int.TryParse Failed,CastleId:{0}", castleId);
                    continue;
                }

                CastleAddGoodsContext reward = new(level, type, goodsType, 0);
                // The first reward of a level creates its list, and later ones with the same level
                // append to it in string order.
                if (!dic.TryGetValue(level, out List<CastleAddGoodsContext> rewards))
                {
                    List<CastleAddGoodsContext> contexts = new();
                    contexts.Add(reward);
                    dic.Add(level, contexts);
                }
                else
                {
                    rewards.Add(reward);
                }
            }

            return dic;
        }

        /// <summary>
        /// Parses the RewardDisplay of the produce record for one stage into rewards tagged with
        /// curLevel; the entry's own first field is not read. The display record is only checked
        /// for existence. If it or the level record is missing, an empty list comes back, never
        /// null.
        /// </summary>
        public static List<CastleAddGoodsContext> ParseCastleLevelRewardItems(int castleId, int curLevel)
        {
            List<CastleAddGoodsContext> list = new List<CastleAddGoodsContext>();
            var config = GetCastleDisplayRecord(castleId);

            if (config == null)
            {
                return list;
            }

            ResourcesConf_Castleproduce_Record castleLevelConfig = GetCastleLevelConfig(castleId, curLevel);
            if (castleLevelConfig == null)
            {
                return list;
            }

            string[] curItems = castleLevelConfig.RewardDisplay.Split('|');
            foreach (string item in curItems)
            {
                string[] param = item.Split('_');
                if (param.Length != 3)
                {
                    vFrame.Core.Loggers.Logger.Error(LogTagDef.Config,
                        "ResourcesConf_CastleDisplay_Record Config Error,CastleId:{0}", castleId);
                    break;
                }

                if (!int.TryParse(param[1], out int type) || !int.TryParse(param[2], out int goodsCount))
                {
                    vFrame.Core.Loggers.Logger.Error(LogTagDef.Config,
                        "ResourcesConf_CastleDisplay_Record Config Error,Int.TryParse Failed,CastleId:{0}", castleId);
                    break;
                }

                CastleAddGoodsContext reward = new(curLevel, type, goodsCount, 0);
                list.Add(reward);
            }

            return list;
        }

        /// <summary>
        /// Returns the next stage's rewards with AddGoodsCount set to how much each goods grows
        /// over the current stage. At or above StageMax it returns the current stage's list
        /// instead, with AddGoodsCount left untouched.
        /// </summary>
        public static List<CastleAddGoodsContext> ParseNextLevelGoodsAndAddGoods(int castleId, int curLevel)
        {
            List<CastleAddGoodsContext> curList = ParseCastleLevelRewardItems(castleId, curLevel);
            ResourcesConf_Castleproduce_Record castleLevelConfig = GetCastleLevelConfig(castleId, curLevel);
            // A missing current-level config returns the current list as is.
            if (castleLevelConfig == null || curLevel >= castleLevelConfig.StageMax)
            {
                return curList;
            }

            List<CastleAddGoodsContext> nextList = ParseCastleLevelRewardItems(castleId, curLevel + 1);
            foreach (CastleAddGoodsContext goodsContext in nextList)
            {
                // Matches by GoodsId against the current level, and the first hit wins. If the
                // next level has 15 of a goods and the current level has 10, AddGoodsCount becomes
                // 5; a goods absent from the current level counts in full, so 15 stays 15.
                CastleAddGoodsContext s = null;
                foreach (CastleAddGoodsContext curGoodsContext in curList)
                {
                    if (goodsContext.GoodsId == curGoodsContext.GoodsId)
                    {
                        s = curGoodsContext;
                        break;
                    }
                }

                goodsContext.AddGoodsCount = s == null ? goodsContext.GoodsCount : goodsContext.GoodsCount - s.GoodsCount;
            }

            return nextList;
        }

        /// <summary>
        /// Splits LevelDisplay on '_' and keeps only the parts that parse as integers, so
        /// "100_200_x" yields [100, 200]. A castle without a display record yields an empty list.
        /// </summary>
        public static List<int> ParseCastleAddExpItems(int castleId)
        {
            ResourcesConf_CastleDisplay_Record record = GetCastleDisplayRecord(castleId);
            List<int> list = new();

            if (record == null)
            {
                return list;
            }

            string[] items = record.LevelDisplay.Split('_');
            foreach (string item in items)
            {
                if (int.TryParse(item, out int exp))
                {
                    list.Add(exp);
                }
            }

            return list;
        }
    }
}
