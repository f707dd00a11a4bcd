/*
 * Holds the data of one time-limited gift: display, price and trigger fields fixed at
 * construction, plus mutable state, pay id, scene and start time. The constructor also parses a
 * reward string into Reward entries.
 */
using System.Collections.Generic;
using System.Globalization;
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.TimeLimitGift
{
    public class TimeLimitGiftObj
    {
        public readonly TimeLimitGiftType Type;
        public readonly TimeLimitGiftClass GiftClass;
        public readonly int GiftId;
        /// <summary>
        /// Every gift starts as Waiting; only this field and the other non-readonly ones can change
        /// after construction.
        /// </summary>
        public GiftState State = GiftState.Waiting;
        public readonly string Name;
        public readonly string Icon;
        public readonly List<Reward> RewardList;
        public readonly int Price;
        public int PayId;
        public int SceneId;
        /// <summary>
        /// No end time is stored; only the start and ContinueTime are kept.
        /// </summary>
        public long StartTime;
        public readonly int ContinueTime;

        public readonly int Discount;
        // 滚动礼包描述
        public readonly string Desc;
        public readonly TimeLimitGiftTrigger Trigger;
        public readonly int TriggerCondition;

        // 礼包ui界面显示（1 弹出 2 碎片）
        public readonly int Interface;
        public readonly string GiftScene;
        
        // 碎片膨胀的icon
        public readonly string ItemIcon1;
        public readonly string ItemIcon2;
        // 额外文字
        public readonly string ExtraGiftName;
        
        // 打折标签
        public readonly string DiscountTag;

        public TimeLimitGiftObj(TimeLimitGiftType type, TimeLimitGiftClass giftClass, int giftId, string name, string icon,
            int price, int payId, int sceneId, int continueTime, int discount, string desc,
            TimeLimitGiftTrigger trigger, int triggerCondition, string reward, int inter, string giftScene, 
            string itemIcon1, string itemIcon2, string extraGiftName, string discountTag)
        {
            Type = type;
            GiftClass = giftClass;
            GiftId = giftId;
            ContinueTime = continueTime;
            Discount = discount;
            Name = name;
            Icon = icon;
            Price = price;
            PayId = payId;
            SceneId = sceneId;
            Desc = desc;
            Trigger = trigger;
            TriggerCondition = triggerCondition;
            Interface = inter;
            GiftScene = giftScene;

            RewardList = new List<Reward>();
            // Entries are separated by '|' and fields within an entry by '_'; each entry needs at
            // least three integer fields, or int.Parse or the index throws and construction fails.
            // Empty input gives one empty entry and also throws.
            var split = reward.Split('|');
            foreach (var info in split)
            {
                var rewardSplit = info.Split('_');
                // Fields are passed to Reward in the order 0, 2, 1: "5_10_3" becomes Reward(5, 3,
                // 10).
                RewardList.Add(new Reward(int.Parse(rewardSplit[0], System.Globalization.CultureInfo.InvariantCulture), int.Parse(rewardSplit[2], System.Globalization.CultureInfo.InvariantCulture),
                    int.Parse(rewardSplit[1], System.Globalization.CultureInfo.InvariantCulture)));
            }

            ItemIcon1 = itemIcon1;
            ItemIcon2 = itemIcon2;
            ExtraGiftName = extraGiftName;
            DiscountTag = discountTag;
        }
    }
}
