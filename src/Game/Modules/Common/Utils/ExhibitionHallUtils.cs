/*
 * Reads exhibition-hall configuration through the game's shared config reader and turns its
 * delimited string fields into typed values. Level records are looked up by HallId and Stage.
 * GetExhibitionLevelRecord is the one lookup that both reward parsers build on, so a missing
 * record gives an empty list or an empty string rather than an error. Display and reward strings
 * are split on '|' into entries, and each reward entry is split again on '_' into type, amount and
 * id.
 */
using System.Collections.Generic;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;


namespace Hotfix.Game.Modules.Common.Utils
{
    /// <summary>
    /// Holds one parsed reward entry: the reward type, the resource id and the amount of that
    /// resource.
    /// </summary>
    public class ExhibitionHallAddGoodsContext
    {
        public RewardTypeDef RewardType;
        public int ResourceId;
        public int ResourceNum;

        public ExhibitionHallAddGoodsContext(RewardTypeDef rewardType, int resourceId, int resourceNum)
        {
            this.RewardType = rewardType;
            this.ResourceId = resourceId;
            this.ResourceNum = resourceNum;
        }
    }
    

    public static class ExhibitionHallUtils
    {
        /// <summary>
        /// Set once when the class is first used, so GameApp must already provide its config reader
        /// by that point.
        /// </summary>
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();
        
        public static XlsxConvert.Auto.ViceIsland.ViceIsland_Hallproduce_Record GetExhibitionLevelRecord(int exhibitionId , int level)
        {
            // Returns null when no record matches both HallId and Stage; the callers below treat
            // that as having no rewards.
            return Reader.TryGetRecord<XlsxConvert.Auto.ViceIsland.ViceIsland_Hallproduce_Record>("HallId", exhibitionId ,  "Stage" , level, out var record) ? record : null;
        }

        /// <summary>
        /// 获取展览馆的所有级数记录
        /// </summary>
        /// <param name="exhibitionId">展览馆ID</param>
        /// <returns>展览馆级数记录列表</returns>
        public static List<XlsxConvert.Auto.ViceIsland.ViceIsland_Hallproduce_Record> GeExhibitionLevelUpRecords(int exhibitionId)
        {
            var records = new List<XlsxConvert.Auto.ViceIsland.ViceIsland_Hallproduce_Record>();
            
            // Collects every record whose HallId matches, in the order the reader visits them. An
            // unknown hall gives an empty list.
            Reader.TraverseRecords<XlsxConvert.Auto.ViceIsland.ViceIsland_Hallproduce_Record>("HallId", exhibitionId, (s) =>
            {
                records.Add(s);
            });
            return records;
        }

        /// <summary>
        /// 获取展览馆升级时需要显示的商品物品
        /// </summary>
        /// <param name="exhibitionId">展览馆ID</param>
        /// <returns>要显示的物品ID列表</returns>
        public static List<int> GetMergeExhibitionGoodsItems(int exhibitionId)
        {
            if (!Reader.TryGetRecord<XlsxConvert.Auto.ViceIsland.ViceIsland_HallLevelUpDisplay_Record>("HallId", exhibitionId, out var records))
                return new List<int>();
            var result = new List<int>();
            // Entries that do not parse as int are dropped without a log, so a Display of "1|x|3"
            // yields [1, 3].
            var hallIdGroup = records.Display.Split('|');
            foreach (var hallId in hallIdGroup)
            {
                if(int.TryParse(hallId , out var id))
                    result.Add(id);
            }
            return result;
        }


        /// <summary>
        /// 解析城堡特定等级的奖励物品列表
        /// </summary>
        /// <param name="exhiId">城堡ID</param>
        /// <param name="curLevel">当前等级</param>
        /// <returns>奖励物品的上下文列表</returns>
        public static List<ExhibitionHallAddGoodsContext> ParseCastleLevelRewardItems(int exhiId, int curLevel)
        {
            var addGoodsContexts = new List<ExhibitionHallAddGoodsContext>();
            var record = GetExhibitionLevelRecord(exhiId, curLevel);
            if (record == null)
                return addGoodsContexts;
            var items = record.Reward.Split('|');
            foreach (var item in items)
            {
                // Each entry is read as type_amount_id: "3_10_2001" becomes type 3, amount 10 and
                // id 2001, so index 1 is the amount and index 2 is the id.
                var itemData = item.Split('_');
                if(itemData.Length != 3)
                {
                    Logger.Error(LogTagDef.Config, "ResourcesConf_CastleDisplay_Record Config Error,CastleId:{0}", exhiId);
                    // This is break, not continue: entries parsed so far are kept and every entry
                    // after the bad one is dropped. An empty Reward splits into one empty entry,
                    // so it stops here with an error and returns an empty list.
                    break;
                }
                if (!int.TryParse(itemData[0], out var rewardType) || !int.TryParse(itemData[2], out var resourceId) || !int.TryParse(itemData[1], out var resourceNum))
                {
                    Logger.Error(LogTagDef.Config, "ResourcesConf_CastleDisplay_Record Config Error,Int.TryParse Failed,CastleId:{0}", exhiId);
                    break;
                }
                Logger.Info("rewardType: {0}, resourceId: {1}, resourceNum: {2}", rewardType, resourceId, resourceNum);
                // The int is cast to RewardTypeDef with no range check, so any configured number
                // passes through.
                var consumeList = new ExhibitionHallAddGoodsContext((RewardTypeDef)rewardType, resourceId, resourceNum);
                
                addGoodsContexts.Add(consumeList);
            }

            return addGoodsContexts;
        }

        /// <summary>
        /// 解析城堡特定等级的原始奖励字符串
        /// </summary>
        /// <param name="exhiId">城堡ID</param>
        /// <param name="curLevel">当前等级</param>
        /// <returns>原始奖励字符串</returns>
        public static string ParseCastleLevelReward(int exhiId, int curLevel)
        {
            var record = GetExhibitionLevelRecord(exhiId, curLevel);
            // Returns the Reward field without parsing it, or an empty string when the level
            // record is missing.
            return record == null ? "" : record.Reward;
        }
    }
}
