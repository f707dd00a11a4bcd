/*
 * Builds spirit reward lists from config records, using the current scene, level, active area and
 * goods modules. GetSpiritRewardItems is the central path. In scene 2 it draws weighted rewards
 * from island unlock data up to the current level. Elsewhere it combines the elfin record's reward
 * pool, an area box and crop items. The Random* methods then choose distinct entries from these
 * candidate lists. Modules are looked up on every call, so results follow the current scene and
 * area.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Utils;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Spirit;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.ResourcesConf;
using XlsxConvert.Auto.SpiritConf;
using XlsxConvert.Auto.RewardConf;
using vFrame.Core.Loggers;

namespace Hotfix.Game.Modules.Common.Utils
{
    public static class SpiritUtils
    {
        /// <summary>
        /// Captured once, when the class is first used, so every lookup below reads through this
        /// same reader instance.
        /// </summary>
        private static readonly IConfigReader Reader = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader();

        ///<summary>
        /// 获取精灵数据
        ///</summary>
        ///<param name="spiritType">精灵类型</param>
        public static ResourcesConf_Elfin_Record GetElfinRecord(SpiritType spiritType)
        {
            SceneModule sceneModule = GetModule<SceneModule>();
            // The record is keyed on both the current scene id and the spirit type, so the same
            // type can map to different records in different scenes; no matching pair gives null.
            if (!Reader.TryGetRecord(nameof(ResourcesConf_Elfin_Record.SceneId), sceneModule.CurrentSceneId,
                    nameof(ResourcesConf_Elfin_Record.Type), (int)spiritType, out ResourcesConf_Elfin_Record record))
                return null;

            return record;
        }

        ///<summary>
        /// 获取小岛等级对应的小精灵数据
        ///</summary>
        ///<param name="level">小岛等级</param>
        public static ResourcesConf_EIFislands_Record GetElfIslandRecord(int level)
        {
            // Island records are keyed by grade, and a missing grade gives null, which
            // GetMysterySpiritRewardItems skips.
            if (!Reader.TryGetRecord(nameof(ResourcesConf_EIFislands_Record.Grade), level, out ResourcesConf_EIFislands_Record record))
                return null;

            return record;
        }

        /// <summary>
        /// 获取精灵奖励物品列表
        /// </summary>
        /// <param name="spiritType"></param>
        /// <returns></returns>
        public static List<SpiritGoodsContext> GetSpiritRewardItems(SpiritType spiritType)
        {
            SceneModule sceneModule = GetModule<SceneModule>();

            // Scene 2 ignores the elfin record entirely and builds its rewards from island unlock
            // data instead.
            if (sceneModule.CurrentSceneId == 2)
            {
                int level = sceneModule.CurrentLevel;
                bool isDrop = IsDropBoxRewardItem(level);
                // When the box drops, two island rewards plus the box make three items; otherwise
                // three island rewards are drawn. Fewer come back if fewer distinct ids are
                // unlocked.
                List<SpiritGoodsContext> itemList = GetMysterySpiritRewardItems(isDrop ? 2 : 3, level);
                if (isDrop)
                {
                    // The box item id comes from function value 1008, with amount 1.
                    itemList.Add(new SpiritGoodsContext(FunctionUtils.GetIntValue(1008), 1));
                }

                return itemList;
            }

            // A missing elfin record for this scene and type yields an empty list.
            ResourcesConf_Elfin_Record record = GetElfinRecord(spiritType);
            List<SpiritGoodsContext> resultList = new List<SpiritGoodsContext>();
            if (record == null)
            {
                return resultList;
            }

            //奖励池ID
            if (record.Reward > 0)
            {
                // Every reward row with this pool id is added, so the list can hold the same goods
                // id more than once.
                List<SpiritGoodsContext> itemList = GetMightDropItemsByDropId(record.Reward);
                resultList.AddRange(itemList);
            }

            //有可能掉落的随机箱子
            if (record.BoxReward > 0)
            {
                // Can still be null when there is no active area or no box record for it, and in
                // that case nothing is added.
                SpiritGoodsContext itemContext = GetSpiritBoxReward();
                if (itemContext != null)
                {
                    resultList.Add(itemContext);
                }
            }

            //成长钥匙
            if (record.CropsReward > 0)
            {
                List<SpiritGoodsContext> itemList = GetSpiritCropsReward(spiritType);
                resultList.AddRange(itemList);
            }

            // Sources are appended in the order reward pool, box, crops.
            return resultList;
        }

        /// <summary>
        /// 根据概率判断是否掉落宝箱(二区)
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private static bool IsDropBoxRewardItem(int level)
        {
            // Below the level held in function value 1009 the box never drops.
            int startLevel = FunctionUtils.GetIntValue(1009);
            if (level < startLevel)
                return false;
            
            // 掉落概率
            int dropRate = FunctionUtils.GetIntValue(1010);
            // value falls in 0..100 and is compared strictly against the rate from function value
            // 1010, so a rate of 0 never drops and a rate above 100 always does.
            int value = UnityEngine.Random.Range(0, 101);
            return value < dropRate;
        }

        /// <summary>
        /// 获取神秘精灵奖励
        /// </summary>
        /// <param name="rewardCount"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        private static List<SpiritGoodsContext> GetMysterySpiritRewardItems(int rewardCount, int level)
        {
            int rewardWeightSum = 0;
            List<int> rewardWeightList = new List<int>();
            List<int> rewardIdList = new List<int>();
            List<int> rewardIndexList = new List<int>();
            List<SpiritGoodsContext> itemList = new List<SpiritGoodsContext>();

            // Walks every grade from 1 up to level, so rewards unlocked at lower grades stay in
            // the pool.
            for (int i = 1; i <= level; ++i)
            {
                ResourcesConf_EIFislands_Record islandRecord = GetElfIslandRecord(i);

                if (islandRecord == null)
                {
                    continue;
                }

                // Unlock holds entries such as 12_30|15_70, each an id and a weight, and entries
                // that do not split into two numbers are skipped.
                string[] unlockArray = islandRecord.Unlock.Split(new[] { '|' });
                foreach (string unlock in unlockArray)
                {
                    string[] parseArray = unlock.Split(new[] { '_' });
                    // An id already seen at a lower grade keeps its first weight and later repeats
                    // are ignored, which keeps rewardIdList and rewardWeightList index-aligned.
                    if (parseArray.Length == 2 && int.TryParse(parseArray[0], NumberStyles.Float, CultureInfo.InvariantCulture, out int rewardId) &&
                        int.TryParse(parseArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out int weight) &&
                        !rewardIdList.Contains(rewardId))
                    {
                        rewardIdList.Add(rewardId);
                        rewardWeightList.Add(weight);
                        rewardWeightSum += weight;
                    }
                }
            }

            // A weighted draw happens only when there are more candidates than needed; otherwise
            // every unlocked id is returned once, with no randomness.
            if (rewardIdList.Count > rewardCount)
            {
                while (rewardIndexList.Count < rewardCount)
                {
                    // A repeated index is discarded and drawn again until rewardCount distinct
                    // indices are held, and each chosen reward gets amount 1.
                    int index = RandomRewardIndex(rewardWeightSum, rewardWeightList);
                    if (!rewardIndexList.Contains(index))
                    {
                        rewardIndexList.Add(index);
                        itemList.Add(new SpiritGoodsContext(rewardIdList[index], 1));
                    }
                }
            }
            else
            {
                foreach (int rewardId in rewardIdList)
                {
                    itemList.Add(new SpiritGoodsContext(rewardId, 1));
                }
            }

            return itemList;
        }

        /// <summary>
        /// 随机奖励下标
        /// </summary>
        /// <param name="weightSum"></param>
        /// <param name="weights"></param>
        /// <returns></returns>
        private static int RandomRewardIndex(int weightSum, List<int> weights)
        {
            // Walks the weights in order. At each index it rolls in [0, remaining sum) and stops
            // if the roll is below that weight; otherwise it removes that weight from the sum. The
            // last index is returned when no earlier one stops. With weights 3,5,2 (sum 10), index
            // 0 wins 3/10. Otherwise the sum becomes 7 and index 1 wins 5/7 of the remaining 7/10,
            // which is 5/10. Index 2 gets the final 2/10.
            int min = 0, max = weights.Count - 1;

            while (min < max)
            {
                if (UnityEngine.Random.Range(0, weightSum) < weights[min])
                {
                    break;
                }

                weightSum -= weights[min++];
            }

            return min;
        }

        /// <summary>
        /// 获取小精灵(小岛)奖励物品列表
        /// </summary>
        /// <param name="spiritType"></param>
        /// <returns></returns>
        public static List<SpiritGoodsContext> GetViceIslandSpiritRewardItems(SpiritType spiritType)
        {
            // A missing elfin record gives null here rather than an empty list.
            ResourcesConf_Elfin_Record record = GetElfinRecord(spiritType);
            if (record == null)
            {
                return null;
            }

            List<SpiritGoodsContext> resultList = new List<SpiritGoodsContext>();
            SceneModule sceneModule = GetModule<SceneModule>();
            // Only scene 1 adds the record's Airplane item, and other scenes get an empty list, so
            // this list holds at most one item.
            if (sceneModule.CurrentSceneId == 1)
            {
                resultList.Add(new SpiritGoodsContext(record.Airplane, 1));
            }

            return resultList;
        }

        /// <summary>
        /// 获取可能掉落的奖励物品列表
        /// </summary>
        /// <param name="dropId">掉落id</param>
        /// <returns></returns>
        public static List<SpiritGoodsContext> GetMightDropItemsByDropId(int dropId)
        {
            List<SpiritGoodsContext> resultList = new List<SpiritGoodsContext>();
            List<RewardConf_Reward_Record> rewards = new List<RewardConf_Reward_Record>();
            // Collects every reward record whose Reward column equals dropId first, then maps
            // them; an id with no rows gives an empty list.
            Reader.TraverseRecords<RewardConf_Reward_Record>(nameof(RewardConf_Reward_Record.Reward), dropId,
                    (RewardConf_Reward_Record s) =>
                    {
                        rewards.Add(s);
                    });
            foreach (RewardConf_Reward_Record reward in rewards)
            {
                // Each row becomes its own entry with its own item and amount, and entries are not
                // merged by item id.
                SpiritGoodsContext itemContext = new SpiritGoodsContext(reward.Item, reward.Itemamount);
                resultList.Add(itemContext);
            }

            return resultList;
        }

        /// <summary>
        /// 获取精灵宝箱奖励
        /// </summary>
        /// <returns></returns>
        public static SpiritGoodsContext GetSpiritBoxReward()
        {
            AreaModule areaModule = GetModule<AreaModule>();
            Area activeArea = areaModule.GetActiveNewArea();
            if (activeArea == null)
            {
                return null;
            }
            // The box is chosen by the active area's id, and a missing box record for that area
            // gives null.
            if (!Reader.TryGetRecord(nameof(ResourcesConf_ElfBox_Record.Area), activeArea.Id, out ResourcesConf_ElfBox_Record record))
            {
                return null;
            }

            return new SpiritGoodsContext(record.BoxId, 1);
        }

        /// <summary>
        /// 获取小精灵成长钥匙的物品列表
        /// </summary>
        /// <param name="spiritType"></param>
        /// <returns></returns>
        public static List<SpiritGoodsContext> GetSpiritCropsReward(SpiritType spiritType)
        {
            List<SpiritGoodsContext> resultList = new List<SpiritGoodsContext>();
            GoodsModule goodsModule = GetModule<GoodsModule>();
            List<int> cropIds = goodsModule.GetCropIds();
            foreach (int goodsId in cropIds)
            {
                var goodsConfig = GoodsUtils.GetGoodsConfig(goodsId);
                // The property pattern also rejects a null config, so unknown goods ids are
                // skipped and only goods with ElfDrop equal to 1 are kept.
                if (goodsConfig is{ElfDrop:1})
                {
                    // The Ad spirit type gets amount 2 for each crop and every other type gets 1.
                    SpiritGoodsContext itemContext = new SpiritGoodsContext(goodsId, spiritType == SpiritType.Ad ? 2 : 1);
                    resultList.Add(itemContext);
                }
            }

            return resultList;
        }

        /// <summary>
        /// 生成小精灵奖励
        /// </summary>
        /// <param name="spiritType"></param>
        /// <param name="count"></param>
        /// <returns>物品ID，物品数量</returns>
        public static List<SpiritGoodsContext> RandomSpiritRewardItem(SpiritType spiritType, int count)
        {
            List<SpiritGoodsContext> resultList = new List<SpiritGoodsContext>();
            // A count of zero or less returns an empty list here, while
            // RandomViceIslandSpiritRewardItem returns null for the same input.
            if (count <= 0)
            {
                return resultList;
            }

            List<SpiritGoodsContext> allReward = GetSpiritRewardItems(spiritType);
            if (allReward == null || allReward.Count <= 0)
            {
                return resultList;
            }

            // Results are distinct by goods id, so when allReward holds fewer distinct ids than
            // count, RandomDiffRewardItem returns an empty result.
            return RandomDiffRewardItem(allReward, count).Values.ToList();
        }

        /// <summary>
        /// 生成小精灵小岛奖励
        /// </summary>
        /// <param name="spiritType"></param>
        /// <param name="count"></param>
        /// <returns>物品ID，物品数量</returns>
        public static List<SpiritGoodsContext> RandomViceIslandSpiritRewardItem(SpiritType spiritType, int count)
        {
            if (count <= 0)
            {
                return null;
            }

            List<SpiritGoodsContext> allReward = GetViceIslandSpiritRewardItems(spiritType);
            // Since the candidate list holds at most one item, a count above 1, or any scene other
            // than 1, ends here with an error log and null.
            if (allReward == null || allReward.Count < count)
            {
                // ReSharper disable once PossibleNullReferenceException
                Logger.Error(LogTagDef.Config, "小精灵奖励总个数小于需要的个数 请检查,总奖励：{0},需要奖励：{1}", allReward?.Count ?? 0, count);
                return null;
            }

            // 全部奖励就是需要的奖励时，不用生成奖励
            if (allReward.Count != count)
            {
                return RandomDiffRewardItem(allReward, count).Values.ToList();
            }

            // An exact match returns the candidate list itself rather than a copy.
            return allReward;
        }

        /// <summary>
        /// 随机小精灵活动奖励
        /// </summary>
        /// <returns>物品ID，物品数量</returns>
        public static List<SpiritGoodsContext> RandomActivityRewardItem()
        {
            List<SpiritGoodsContext> resultList = new List<SpiritGoodsContext>();
            // Function value 67 is read as goods ids separated by '|', and unparsable entries and
            // repeats are dropped.
            string[] rewardArray = FunctionUtils.GetStringValue(67).Split(new[] { '|' });
            List<int> rewardIdList = new List<int>();
            foreach (string value in rewardArray)
            {
                if (int.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out int goodsId) &&
                    !rewardIdList.Contains(goodsId))
                {
                    rewardIdList.Add(goodsId);
                }
            }

            if (rewardIdList.Count > 0)
            {
                // One id is picked uniformly with amount 1, and if no id parsed the list stays
                // empty.
                resultList.Add(new SpiritGoodsContext(rewardIdList[UnityEngine.Random.Range(0, rewardIdList.Count)], 1));
            }

            return resultList;
        }

        private static Dictionary<int, SpiritGoodsContext> RandomDiffRewardItem(List<SpiritGoodsContext> allReward, int count)
        {
            Dictionary<int, SpiritGoodsContext> resultDic = new Dictionary<int, SpiritGoodsContext>();
            if (allReward == null || allReward.Count <= 0)
            {
                return resultDic;
            }

            // Distinct ids are counted instead of entries because the reward pool can list the
            // same goods id in several entries.
            if (allReward.Select(r => r.GoodsId).Distinct().Count() < count)
            {
                // ReSharper disable once PossibleNullReferenceException
                Logger.Error(LogTagDef.Config, "小精灵奖励总个数小于需要的个数 请检查,总奖励：{0},需要奖励：{1}", allReward.Count, count);
                return resultDic;
            }

            // Draws uniformly with replacement, keeping the first hit per goods id, until count
            // distinct ids are held. The check above counts distinct ids, so enough are present.
            while (true)
            {
                // Every entry is equally likely, so a goods id that appears in several entries is
                // more likely to be chosen.
                int index = RandomUtils.Range(0, allReward.Count);
                SpiritGoodsContext spiritGoodsContext = allReward[index];
                if (!resultDic.TryGetValue(spiritGoodsContext.GoodsId, out _))
                {
                    resultDic.Add(spiritGoodsContext.GoodsId, spiritGoodsContext);
                    if (resultDic.Keys.Count >= count)
                    {
                        break;
                    }
                }
            }

            return resultDic;
        }

        
        ///<summary>
        /// 获取精灵数据
        ///</summary>
        ///<param name="batch">批次</param>
        public static ResourcesConf_Elf_Record GetSpiritBatchRecord(int batch)
        {
            // Batch records are keyed by their RefreshTimes column, and a batch with no record
            // gives null.
            if (!Reader.TryGetRecord(nameof(ResourcesConf_Elf_Record.RefreshTimes), batch, out ResourcesConf_Elf_Record record))
                return null;

            return record;
        }

        /// <summary>
        /// 获取最大精灵批次
        /// </summary>
        /// <returns></returns>
        public static int GetMaxSpiritBatch()
        {
            // Scene 1 reads function value 37, and every other scene reads 1011.
            return FunctionUtils.GetIntValue(GetModule<SceneModule>().CurrentSceneId == 1 ? 37 : 1011);
        }

        private static T GetModule<T>() where T : ModuleBase
        {
            // The module is resolved from the hotfix app's module manager on every call instead of
            // being cached.
            return Hotfix.Engine.Base.Singletons.Singleton<Hotfix.Engine.HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

    }
}
