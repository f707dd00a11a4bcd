/*
 * Looks up a resource tree's config row by goods id and stage, and gathers the drop ids that
 * felling it can give. The Reward and MoneyReward columns are used directly as ids. The hero, crop
 * and area columns are keys that DropUtils resolves against the current character, scene level and
 * active area.
 */
using System.Collections.Generic;
using Game.Constant;
using Game.Core.Configs;
using Game;
using Hotfix.Common.Utils;
using vFrame.Core.Singletons;
using vFrame.Core.Loggers;

namespace Hotfix.Common.Utils
{
    public static class ConfigUtils
    {
        /// <summary>
        /// Fetched once during static initialization, so the game app's config reader must exist
        /// before this class is first used.
        /// </summary>
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();

        public static XlsxConvert.Auto.ResourcesConf.ResourcesConf_ResourceTree_Record GetResourceTreeRecord(int goodsId, int stage)
        {
            // Matches on both the ResourcesId and Stage columns; a miss logs a warning and returns
            // null.
            var record = Reader.GetRecord<XlsxConvert.Auto.ResourcesConf.ResourcesConf_ResourceTree_Record>("ResourcesId",
                goodsId, "Stage", stage);
            if (record is null)
            {
                Logger.Warning(LogTagDef.View,
                    "ResourcesConf_ResourceTree_Record is empty,ResourcesId:{0} Stage:{1}", goodsId, stage);
            }

            return record;
        }

        /// <summary>
        /// Each column adds ids only when it is above zero. For example, Reward 501 adds 501
        /// through ParseRewardString, while HeroReward 2 adds whatever ids the current character's
        /// tree reward map lists under key 2. A missing row gives an empty list.
        /// </summary>
        public static List<int> GetCurrentFellingDropIds(int goodsId, int stage)
        {
            List<int> list = new List<int>();
            var record = GetResourceTreeRecord(goodsId, stage);
            if (record is null)
            {
                return list;
            }

            if (record.Reward > 0)
            {
                var rewards = DropUtils.ParseRewardString(record.Reward.ToString());
                list.AddRange(rewards);
            }

            if (record.MoneyReward > 0)
            {
                var rewards = DropUtils.ParseRewardString(record.MoneyReward.ToString());
                list.AddRange(rewards);
            }

            if (record.HeroReward > 0)
            {
                var rewards = DropUtils.GetCharacterDropIdBySource(DropSourceType.ResourcesTree, record.HeroReward);
                list.AddRange(rewards);
            }

            if (record.CropsReward > 0)
            {
                var rewards = DropUtils.GetCropDropBySourcesType(DropSourceType.ResourcesTree, record.CropsReward);
                list.AddRange(rewards);
            }

            if (record.AreaReward > 0)
            {
                var rewards = DropUtils.GetAreaDropIdBySource(DropSourceType.ResourcesTree, record.AreaReward);
                list.AddRange(rewards);
            }

            return list;
        }
    }
}
