/*
 * Rolls random rewards from drop tables in the reward config and works out which drop ids apply to
 * a source such as a box, tree, crop package or area. A roll starts at GetDropRewardItems(int).
 * ReadDropConfigByDropId loads the drop's records into the shared _rewards list,
 * GetDropRandomTimes picks how many rolls to make, and GetDropItems turns those rolls into item
 * totals by absolute or relative chance. Each unit of those totals becomes one GoodsDropItem. The
 * source lookups parse reward strings from npc, level or area rows into maps from type to drop
 * ids. _rewards and _currentDropId are class-wide and are replaced on every read, so each step
 * relies on the last read having been of the drop it works on.
 */
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Game.Constant;
using Game.Core.Configs;
using Game;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.Core.Loggers;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Common.Utils
{
    public static class DropUtils
    {
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();

        /// <summary>
        /// Holds only the records of the most recently read drop id; ReadDropConfigByDropId clears
        /// and refills it, and the rolling and display helpers all read it afterwards.
        /// </summary>
        private static List<XlsxConvert.Auto.RewardConf.RewardConf_Reward_Record> _rewards =
            new List<XlsxConvert.Auto.RewardConf.RewardConf_Reward_Record>();

        /// <summary>
        /// Drop id of the current roll, used only in error and file log messages.
        /// </summary>
        private static int _currentDropId = 0;

        /// <summary>
        /// Upper bound of each absolute roll; an entry is hit when a roll between
        /// _probabilityLowerBoundary and this value is at or below its Probability.
        /// </summary>
        private static int _absoluteFullValue = 10000;

        private static int _probabilityLowerBoundary = 1;
        /// <summary>
        /// The file logging of ranges and picks runs only when this is true.
        /// </summary>
        private static bool _inputDropLogToFile = false;

        /// <summary>
        /// Rolls each positive id in turn and concatenates the results; non-positive ids are
        /// skipped, and a null or empty list gives an empty result.
        /// </summary>
        public static List<GoodsDropItem> GetDropRewardItems(List<int> dropIds)
        {
            var rewards = new List<GoodsDropItem>();
            if (null == dropIds || dropIds.Count <= 0)
            {
                return rewards;
            }

            foreach (var dropId in dropIds)
            {
                if (dropId > 0)
                {
                    var rewardItems = GetDropRewardItems(dropId);
                    rewards.AddRange(rewardItems);
                }
            }

            return rewards;
        }

        /// <summary>
        /// Example: if the rolls total item 7 with amount 3, the result holds three
        /// GoodsDropItem(7) entries, one per unit. A drop with no records or a roll count of zero
        /// returns an empty list.
        /// </summary>
        public static List<GoodsDropItem> GetDropRewardItems(int dropId)
        {
            _currentDropId = dropId;
            ReadDropConfigByDropId(dropId);
            if (null == _rewards || _rewards.Count <= 0)
            {
                return new List<GoodsDropItem>();
            }

            var dropRandomTimes = GetDropRandomTimes();
            if (dropRandomTimes <= 0)
            {
                return new List<GoodsDropItem>();
            }

            var dropItems = GetDropItems(dropRandomTimes);

            var rewards = new List<GoodsDropItem>();
            foreach (var item in dropItems)
            {
                for (int i = 0; i < item.Value; i++)
                {
                    rewards.Add(new GoodsDropItem(item.Key));
                }
            }

            return rewards;
        }

        /// <summary>
        /// Parses an underscore-separated id string such as "101_102" into ids and rolls each one.
        /// </summary>
        public static List<GoodsDropItem> GetDropRewardItems(string dropIds)
        {
            var texts = ParseRewardString(dropIds);
            if (texts.Count <= 0)
            {
                return new List<GoodsDropItem>();
            }

            return GetDropRewardItems(texts);
        }

        /// <summary>
        /// Groups "key_value" pairs separated by '|' by key, so "1_100|1_200|2_300" gives {1: [100,
        /// 200], 2: [300]}. Pairs with fewer than two parts or non-integer parts are dropped, and
        /// any parts after the second are ignored.
        /// </summary>
        public static Dictionary<int, List<int>> ParseRewardStringToDictionary(string rewardString)
        {
            if (string.IsNullOrEmpty(rewardString))
            {
                return new Dictionary<int, List<int>>();
            }

            Dictionary<int, List<int>> rewardDict = new Dictionary<int, List<int>>();

            string[] rewardItems = rewardString.Split('|');

            foreach (var rewardItem in rewardItems)
            {
                string[] keyValue = rewardItem.Split('_');
                if (keyValue.Length >= 2 && int.TryParse(keyValue[0], out int key) && int.TryParse(keyValue[1], out int value))
                {
                    if (rewardDict.TryGetValue(key, out List<int> values))
                    {
                        values.Add(value);
                    }
                    else
                    {
                        rewardDict.Add(key, new List<int> { value });
                    }
                }
            }

            return rewardDict;
        }

        /// <summary>
        /// Splits on '_' and keeps every part that parses as a number in the invariant culture,
        /// truncated toward zero, so "3_5.7_x" gives [3, 5].
        /// </summary>
        public static List<int> ParseRewardString(string rewardString)
        {
            if (string.IsNullOrEmpty(rewardString))
            {
                return new List<int>();
            }

            var texts = rewardString.Split('_');
            var valStringList = new List<int>();
            foreach (var text in texts)
            {
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                {
                    valStringList.Add((int)result);
                }
            }

            return valStringList;
        }


        /// <summary>
        /// Sums Itemamount per item over every record of the drop, ignoring probability and roll
        /// count; two records of item 5 with amounts 2 and 3 give {5: 5}. This call replaces the
        /// shared _rewards list.
        /// </summary>
        public static Dictionary<int, int> GetMightDropItemsByDropId(int dropId)
        {
            var dropItems = new Dictionary<int, int>();
            ReadDropConfigByDropId(dropId);
            foreach (var reward in _rewards)
            {
                if (dropItems.TryGetValue(reward.Item, out var dropItem))
                {
                    dropItems[reward.Item] += reward.Itemamount;
                }
                else
                {
                    dropItems.Add(reward.Item, reward.Itemamount);
                }
            }

            return dropItems;
        }


        /// <summary>
        /// Clears the list first so records of the previous drop never carry over; an id with no
        /// records leaves the list empty.
        /// </summary>
        private static void ReadDropConfigByDropId(int dropId)
        {
            _rewards.Clear();
            Reader.TraverseRecords<XlsxConvert.Auto.RewardConf.RewardConf_Reward_Record>("Reward", dropId, record =>
            {
                _rewards.Add(record);
            });
        }


        /// <summary>
        /// 获取掉落次数 次数可以为固定值（AmountSmall=AmountMax）或者区间值
        /// </summary>
        private static int GetDropRandomTimes()
        {
            int min = 0;
            int max = 0;


            // Every record of a drop must share the first record's AmountSmall and AmountMax. A
            // record that differs, or has AmountSmall above AmountMax, makes the whole drop roll
            // zero times. For example, all records at 2..4 give a random count from
            // RandomUtils.RangeDropIndex, and all at 3..3 give exactly 3.
            int temp_min = _rewards.Count > 0 ? _rewards[0].AmountSmall : 0;
            int temp_max = _rewards.Count > 0 ? _rewards[0].AmountMax : 0;
            foreach (var reward in _rewards)
            {
                if (reward.AmountSmall > reward.AmountMax)
                {
                    Logger.Error(LogTagDef.Config, "RewardConf_Reward Config Error,Reward:{0}", reward.Reward);
                    return 0;
                }

                min = reward.AmountSmall;

                if (temp_min != reward.AmountSmall)
                {
                    Logger.Error(LogTagDef.Config, "RewardConf_Reward Config Error,Reward AmountSmall Not Same,Reward {0}",
                        reward.Reward);
                    return 0;
                }

                max = reward.AmountMax;
                if (temp_max != reward.AmountMax)
                {
                    Logger.Error(LogTagDef.Config, "RewardConf_Reward Config Error,Reward AmountMax Not Same,Reward {0}",
                        reward.Reward);
                    return 0;
                }
            }

            if (min > max)
            {
                Logger.Error(LogTagDef.Config, "RewardConf_Reward Config Error,Reward Times min : {0} , max : {1}", min,
                    max);
                return 0;
            }

            if (min == max)
            {
                return min;
            }

            return RandomUtils.RangeDropIndex(min, max);
        }

        /// <summary>
        /// Turns a roll count into a map from item id to total amount, based on the first record's
        /// Rewardtype. Type 1 rolls every entry independently once per count, and type 2 makes
        /// count weighted picks of exactly one entry each. Any other type gives an empty map.
        /// </summary>
        private static Dictionary<int, int> GetDropItems(int dropTimes)
        {
            if (_rewards.Count <= 0)
            {
                return null;
            }

            int rewardType = _rewards[0].Rewardtype;
            var rewardValue = new List<int>();
            var content = ""; //日志文本
            int stackValue = 0; //记录当前概率

            // Probabilities are copied in record order, so an index into rewardValue is also an
            // index into _rewards; stackValue only feeds the optional log of each item's range.
            foreach (var v in _rewards)
            {
                if (_inputDropLogToFile)
                {
                    content += string.Format("物品{0}掉落范围{1}-{2} ", v.Item, stackValue, stackValue + v.Probability);
                    stackValue += v.Probability;
                }

                rewardValue.Add(v.Probability);
            }

            if (_inputDropLogToFile)
                AppendDropInfoToFile(content);
            if (rewardValue.Count <= 0)
            {
                Logger.Error(LogTagDef.Config, "Drop Reward Config Error,dropId:{0},rateList is empty", _currentDropId);
                return null;
            }


            var dropIndexs = new List<int>();

            if (rewardType == 1)
            {
                for (int i = 0; i < dropTimes; i++)
                {
                    // One pass can hit none, one or several entries, so the number of indexes
                    // added per pass varies.
                    var indexList = RandomAbsolute(rewardValue, _absoluteFullValue);
                    if (indexList.Count > 0)
                    {
                        dropIndexs.AddRange(indexList);
                    }
                }
            }
            else if (rewardType == 2)
            {
                // A failed relative roll returns null, which becomes an empty list, so nothing
                // drops.
                dropIndexs = RandomRelative(rewardValue, dropTimes) ?? new List<int>();
            }

            // Indexes that point to the same item add their amounts. For example, indexes [0, 2,
            // 0], where records 0 and 2 are item 7 with amounts 1 and 2, give {7: 4}.
            Dictionary<int, int> dropItems = new Dictionary<int, int>();
            foreach (var index in dropIndexs)
            {
                if (index >= _rewards.Count)
                {
                    Logger.Error(LogTagDef.Config, "Random Occ Error,index > _rewards.Count,please Debug");
                    return null;
                }

                var itemId = _rewards[index].Item;
                if (dropItems.ContainsKey(itemId))
                {
                    dropItems[itemId] += _rewards[index].Itemamount;
                }
                else
                {
                    dropItems.Add(itemId, _rewards[index].Itemamount);
                }
            }

            return dropItems;
        }

        /// <summary>
        /// 掉落物品绝对概率计算
        /// </summary>
        private static List<int> RandomAbsolute(List<int> rateList, int absoluteProbability)
        {
            if (absoluteProbability <= 0)
            {
                Logger.Error(LogTagDef.Config, "Absolute Probability is 0,dropId : {0}", _currentDropId);
                return null;
            }

            // Each entry gets its own roll between _probabilityLowerBoundary and
            // absoluteProbability, and it is hit when the roll is at or below its rate, so a
            // larger rate is hit more often.
            var indexs = new List<int>();
            for (int i = 0; i < rateList.Count; i++)
            {
                var value = RandomUtils.RangeDropIndex(_probabilityLowerBoundary, absoluteProbability);
                if (value <= rateList[i])
                {
                    indexs.Add(i);
                }
            }

            return indexs;
        }

        /// <summary>
        /// Makes the given number of weighted picks, each returning exactly one index; the pick
        /// number passed on is used only for logging. Any failed pick discards all picks and
        /// returns null.
        /// </summary>
        private static List<int> RandomRelative(List<int> rateList, int times)
        {
            if (times <= 0)
            {
                Logger.Error(LogTagDef.Config, "Random Relative Error, random times is 0,DropId:{0}", _currentDropId);
                return null;
            }

            var indexs = new List<int>();
            for (int i = 0; i < times; i++)
            {
                var index = RandomIndexInRateList(rateList, i+1);
                if (index < 0)
                {
                    Logger.Error(LogTagDef.Config, "RandomRelative Error");
                    return null;
                }

                indexs.Add(index);
            }

            return indexs;
        }

        /// <summary>
        /// Weighted pick: rolls between _probabilityLowerBoundary and the sum of the rates, then
        /// walks a running total until the roll fits. For rates [30, 0, 70] and a roll of 45, the
        /// total reaches 30 at index 0 without fitting, index 1 is skipped as zero, and 100 at
        /// index 2 fits, so 2 is returned. An empty list or a non-positive total returns -1.
        /// </summary>
        private static int RandomIndexInRateList(List<int> rateList,int time)
        {
            if (rateList.Count <= 0)
            {
                Logger.Error(LogTagDef.Config, "Random Relative Error, RandList is empty");
                return -1;
            }

            var rateTotal = 0;
            foreach (var rate in rateList)
            {
                rateTotal += rate;
            }

            if (rateTotal <= 0)
            {
                Logger.Error(LogTagDef.Config, "Drop Reward Conf is Error,total probability is 0,dropId:{0}",
                    _currentDropId);
                return -1;
            }

            var randomValue = RandomUtils.RangeDropIndex(_probabilityLowerBoundary, rateTotal);
            var stackValue = 0;
            var index = -1;
            for (int i = 0; i < rateList.Count; i++)
            {
                if (rateList[i] == 0)
                {
                    continue;
                }
                
                stackValue += rateList[i];
                if (randomValue <= stackValue)
                {
                    index = i;
                    break;
                }
            }

            if(_inputDropLogToFile)
                AppendSingleToFile(time,randomValue, _probabilityLowerBoundary, rateTotal, index, _rewards[index].Item);
            return index;
        }


        /// <summary>
        /// Appends one pick's details to DropLogs.txt in a logs folder beside the data path,
        /// creating the file on first use; any exception is swallowed, so a failed write leaves the
        /// roll unaffected.
        /// </summary>
        private static void AppendSingleToFile(int time, int value, int minValue, int maxValue, int goodsIndex,
            int goodsId)
        {
            string content = string.Format("\n第{0}次掉落信息,\n随机范围：{1}-{2},\n随机结果：{3},\n下标:{4} 获得物品：{5}", time,minValue, maxValue,
                value,
                goodsIndex, goodsId);
            try
            {
                string localFile = UnityEngine.Application.dataPath + "/../logs/DropLogs.txt";
                FileStream fileStream = null;
                if (!File.Exists(localFile))
                {
                    fileStream = File.Create(localFile);
                }
                else
                {
                    fileStream = new FileStream(localFile, FileMode.Append);
                }

                StreamWriter sw = new StreamWriter(fileStream);
                sw.WriteLine(content);
                sw.Flush();
                sw.Close();
                fileStream.Close();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Appends the drop id and each item's range to the same log file, with the same
        /// create-or-append and error-swallowing handling.
        /// </summary>
        private static void AppendDropInfoToFile(string content)
        {
            string dropContent = string.Format("\n掉落ID={0} 掉落信息({1})", _currentDropId, content);
            try
            {
                string localFile = UnityEngine.Application.dataPath + "/../logs/DropLogs.txt";
                FileStream fileStream = null;
                if (!File.Exists(localFile))
                {
                    fileStream = File.Create(localFile);
                }
                else
                {
                    fileStream = new FileStream(localFile, FileMode.Append);
                }

                StreamWriter sw = new StreamWriter(fileStream);
                sw.WriteLine(dropContent);
                sw.Flush();
                sw.Close();
                fileStream.Close();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Reads the Npc row of the current merge character, parses the reward string for the
        /// source into a map keyed by type, and returns the drop id list for dyType. A non-positive
        /// npc id, a missing row, an unhandled source or an absent key gives an empty list. The
        /// list is built fresh from the parsed string on each call.
        /// </summary>
        public static List<int> GetCharacterDropIdBySource(DropSourceType sourceType, int dyType)
        {
            int npcId = Get<NpcModule>().SearchCurrentMergeCharacter();
            if (npcId <= 0 || !Reader.TryGetRecord<XlsxConvert.Auto.ResourcesConf.ResourcesConf_Npc_Record>("Npc", npcId,
                    out var record))
            {
                return new List<int>();
            }

            Dictionary<int, List<int>> rewards;
            switch (sourceType)
            {
                case DropSourceType.Box:
                    rewards = ParseRewardStringToDictionary(record.BoxReward);
                    break;
                case DropSourceType.ResourcesTree:
                    rewards = ParseRewardStringToDictionary(record.TreesReward);
                    break;
                case DropSourceType.HeroBox:
                    rewards = ParseRewardStringToDictionary(record.HeroReward);
                    break;

                default:
                    Logger.Error(LogTagDef.Config, "类型未处理,请检查人物掉落配置");
                    return new List<int>();
            }

            if (!rewards.ContainsKey(dyType))
            {
                return new List<int>();
            }

            return rewards[dyType];
        }

        /// <summary>
        /// Lists the item id of every record in each of the character's drop ids, with repeats and
        /// without rolling; it replaces the shared _rewards list as it goes.
        /// </summary>
        public static List<int> GetCharacterShowDropIds(DropSourceType sourceType, int dtType)
        {
            var dropIds = GetCharacterDropIdBySource(sourceType, dtType);
            if (dropIds.Count <= 0)
            {
                return new List<int>();
            }

            var goodsIds = new List<int>();
            foreach (var dropId in dropIds)
            {
                ReadDropConfigByDropId(dropId);
                foreach (var reward in _rewards)
                {
                    goodsIds.Add(reward.Item);
                }
            }

            return goodsIds;
        }

        /// <summary>
        /// Works like the character lookup but uses the current scene level's crop reward row; an
        /// unhandled source logs an error and keeps the empty map, so it returns an empty list.
        /// </summary>
        public static List<int> GetCropDropBySourcesType(DropSourceType sourceType, int dynamicDropType)
        {
            int level = Get<SceneModule>().CurrentLevel;
            if (!Reader.TryGetRecord<XlsxConvert.Auto.ResourcesConf.ResourcesConf_CropsReward_Record>("Level", level,
                    out var reader))
            {
                return new List<int>();
            }

            var rewards = new Dictionary<int, List<int>>();
            switch (sourceType)
            {
                case DropSourceType.Box:
                    rewards = ParseRewardStringToDictionary(reader.BoxReward);
                    break;
                case DropSourceType.ResourcesTree:
                    rewards = ParseRewardStringToDictionary(reader.TreesReward);
                    break;
                case DropSourceType.CropsPackage:
                    rewards = ParseRewardStringToDictionary(reader.CropsReward);
                    break;

                default:
                    Logger.Error(LogTagDef.Config, "类型未处理,请检查人物掉落配置");
                    break;
            }

            if (!rewards.TryGetValue(dynamicDropType, out var rewardDrops))
            {
                return new List<int>();
            }

            return rewardDrops;
        }

        /// <summary>
        /// Collects every possible item id of each crop drop id without rolling, in the same way as
        /// the character version.
        /// </summary>
        public static List<int> GetCropShowItems(DropSourceType sourceType, int dyType)
        {
            var dropIds = GetCropDropBySourcesType(sourceType, dyType);
            if (dropIds.Count <= 0)
            {
                return new List<int>();
            }

            var goodsIds = new List<int>();
            foreach (var dropId in dropIds)
            {
                ReadDropConfigByDropId(dropId);
                foreach (var reward in _rewards)
                {
                    goodsIds.Add(reward.Item);
                }
            }

            return goodsIds;
        }

        /// <summary>
        /// Uses the current level's sub-island row; only Box parses a reward string, so the other
        /// handled sources return an empty list.
        /// </summary>
        public static List<int> GetSubLandDropBySourcesType(DropSourceType sourceType, int dynamicDropType)
        {
            int level = Get<SceneModule>().CurrentLevel;
            if (!Reader.TryGetRecord<XlsxConvert.Auto.ResourcesConf.ResourcesConf_SubIslandReward_Record>("Level", level,
                    out var reader))
            {
                return new List<int>();
            }

            var rewards = new Dictionary<int, List<int>>();
            switch (sourceType)
            {
                case DropSourceType.Box:
                    rewards = ParseRewardStringToDictionary(reader.BoxReward);
                    break;
                case DropSourceType.ResourcesTree:
                    break;
                case DropSourceType.CropsPackage:
                    break;

                default:
                    Logger.Error(LogTagDef.Config, "类型未处理,请检查人物掉落配置");
                    break;
            }

            if (!rewards.TryGetValue(dynamicDropType, out var rewardDrops))
            {
                return new List<int>();
            }

            return rewardDrops;
        }

        /// <summary>
        /// Collects every possible item id of each sub-island drop id without rolling, and refills
        /// _rewards for each id.
        /// </summary>
        public static List<int> GetSubIsLandShowItems(DropSourceType sourceType, int dyType)
        {
            var dropIds = GetSubLandDropBySourcesType(sourceType, dyType);
            if (dropIds.Count <= 0)
            {
                return new List<int>();
            }

            var goodsIds = new List<int>();
            foreach (var dropId in dropIds)
            {
                ReadDropConfigByDropId(dropId);
                foreach (var reward in _rewards)
                {
                    goodsIds.Add(reward.Item);
                }
            }

            return goodsIds;
        }

        /// <summary>
        /// Uses the row of the newly active area and returns an empty list when there is none. Only
        /// ResourcesTree parses a string; Box and HeroBox keep an empty map without logging, while
        /// other types log an error and return at once.
        /// </summary>
        public static List<int> GetAreaDropIdBySource(DropSourceType sourceType, int dyType)
        {
            var area = Get<AreaModule>().GetActiveNewArea();
            if (area is null || !Reader.TryGetRecord<XlsxConvert.Auto.ResourcesConf.ResourcesConf_AreaReward_Record>("Area",
                    area.Id, out var reader))
            {
                return new List<int>();
            }

            var rewards = new Dictionary<int, List<int>>();
            switch (sourceType)
            {
                case DropSourceType.ResourcesTree:
                    rewards = ParseRewardStringToDictionary(reader.ResourcesReward);
                    break;
                case DropSourceType.Box:
                case DropSourceType.HeroBox:
                    break;

                default:
                    Logger.Error(LogTagDef.Config, "类型未处理,请检查人物掉落配置");
                    return new List<int>();
            }

            if (!rewards.TryGetValue(dyType, out var rewardDrops))
            {
                return new List<int>();
            }

            return rewardDrops;
        }

        /// <summary>
        /// Resolves a module from the hotfix app's module manager, which is a different singleton
        /// from the GameApp that supplies the config reader.
        /// </summary>
        private static T Get<T>() where T : ModuleBase
        {
            return Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }
    }
}
