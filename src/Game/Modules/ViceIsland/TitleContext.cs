/*
 * Holds one title's configuration and prepares icons for its activation reward. The constructor
 * keeps only positive condition ids, which TitleModule looks up as theme numbers. It turns each
 * '|'-separated reward entry into an ItemIconContext.
 */
using System.Collections.Generic;
using System.Globalization;
using Hotfix.Common.Constant;
using Hotfix.Game.UI.Common.ItemIcon;

namespace Hotfix.Game.Modules.ViceIsland
{
    public class TitleContext
    {
        public readonly int Number;
        public readonly string Name;
        public readonly string[] Rewards;
        public readonly string IconPath;
        public readonly string Explain;
        public readonly List<int> ConditionIds = new List<int>();
        public readonly List<ItemIconContext> ItemContexts = new List<ItemIconContext>();

        public TitleContext(int number, string name, string activationReward, string iconPath, string explain,
            params int[] conditions)
        {
            Number = number;
            Name = name;
            Rewards = activationReward.Split('|');
            IconPath = iconPath;
            Explain = explain;
            foreach (int condition in conditions)
            {
                if (condition > 0)
                {
                    ConditionIds.Add(condition);
                }
            }

            // An empty reward string yields no icons, since splitting it gives a single empty
            // entry that holds no fields to parse.
            if (Rewards.Length == 0 || activationReward.Length == 0)
            {
                return;
            }

            foreach (string reward in Rewards)
            {
                // Each entry needs at least three '_' fields: type, count and item id, and a field
                // that fails to parse reads as 0. For example, "3_2_1001" gives a goods icon for
                // item 1001 with count 2, "2_500_0" gives a gold icon of 500, and an unknown type
                // adds nothing.
                string[] param = reward.Split('_');
                int rewardTypeId;
                int.TryParse(param[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rewardTypeId);
                int rewardCount;
                int.TryParse(param[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rewardCount);
                int itemId;
                int.TryParse(param[2], NumberStyles.Float, CultureInfo.InvariantCulture, out itemId);
                switch (rewardTypeId)
                {
                    case 4:
                        ItemContexts.Add(ItemIconContext.FromResource(ResourceType.Power, rewardCount));
                        break;
                    case 1:
                        ItemContexts.Add(ItemIconContext.FromResource(ResourceType.Diamond, rewardCount));
                        break;
                    case 2:
                        ItemContexts.Add(ItemIconContext.FromResource(ResourceType.Gold, rewardCount));
                        break;
                    case 3:
                        ItemContexts.Add(ItemIconContext.FromConfig(ItemIconType.Goods, itemId, rewardCount));
                        break;
                }
            }
        }
    }
}
