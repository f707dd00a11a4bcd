/*
 * Wraps one gift-trigger config row, parsing its three condition strings into integer lists and
 * working out how many of its gift ids are usable; GiftTriggersModule builds one per row and
 * matches event values against Conditions1.
 */
using System;
using System.Collections.Generic;
using XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.Modules.TimeLimitGift
{
    public class GiftTrigger
    {
        private const char Separator = '_';
        public bool Repeatable { get;}
        /// <summary>
        /// Starts at 3, and the constructor lowers it to the count of leading positive ids: GiftId1
        /// 5, GiftId2 0, GiftId3 7 gives 1, because a gap stops the count.
        /// </summary>
        public int GiftCount { get;} = 3;
        public List<int> Conditions1;
        public List<int> Conditions2;
        public List<int> Conditions3;
        public PayConf_GiftTriggers_Record Config;
        public GiftTrigger(PayConf_GiftTriggers_Record config)
        {
            Config = config;
            Conditions1 = ParseCondition(config.Conditions1);
            Conditions2 = ParseCondition(config.Conditions2);
            Conditions3 = ParseCondition(config.Conditions3);
            Repeatable = Config.RepeatTrigger == 1;
            if (config.GiftId1 <= 0)
            {
                GiftCount = 0;
            }
            else if (config.GiftId2 <= 0)
            {
                GiftCount = 1;
            }
            else if (config.GiftId3 <= 0)
            {
                GiftCount = 2;
            }
        }

        private static List<int> ParseCondition(string condition)
        {
            List<int> list = new List<int>();
            // Null or empty text yields an empty list, which never matches a Contains check.
            if (string.IsNullOrEmpty(condition))
            {
                return list;
            }

            if (int.TryParse(condition, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var result))
            {
                list.Add(result);
                return list;
            }
            // Text that is not a single number is split on '_' and pieces that fail to parse are
            // skipped: "3_x_7" gives [3, 7].
            string[] array = condition.Split('_');
            foreach (string text in array)
            {
                if (int.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    list.Add(result);
                }
            }

            return list;
        }

        public List<int> GetGiftIds()
        {
            var list = new List<int>();
            // Nested checks keep ids only up to the first non-positive one, matching GiftCount.
            if(Config.GiftId1 > 0)
            {
                list.Add(Config.GiftId1);
                if (Config.GiftId2 > 0)
                {
                    list.Add(Config.GiftId2);
                    if (Config.GiftId3 > 0)
                    {
                        list.Add(Config.GiftId3);
                    }
                }
            }

            return list;
        }
    }
}
