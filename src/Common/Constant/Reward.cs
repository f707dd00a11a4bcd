/*
 * An immutable reward made of a type, a goods id and a count, built from raw integers, that can
 * report which ResourceType its reward type corresponds to.
 */
using System.Collections.Generic;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// 奖励
    /// </summary>
    public struct Reward
    {
        public readonly RewardTypeDef RewardType;
        public readonly int GoodsId;
        public readonly int Count;

        public Reward(int type, int goodsId, int count)
        {
            // The int is cast without a range check, so a number with no named RewardTypeDef
            // member is still stored as that raw value.
            RewardType = (RewardTypeDef)type;
            GoodsId = goodsId;
            Count = count;
        }

        /// <summary>
        /// 根据奖励类型映射资源类型
        /// </summary>
        public ResourceType GetResourceType()
        {
            // Only Diamond, Gold, Power and ActivityPower map to a resource; every other reward
            // type yields ResourceType.None.
            if (ResourceTypeMap.TryGetValue(RewardType, out var resourceType))
            {
                return resourceType;
            }
            return ResourceType.None;
        }

        /// <summary>
        /// 奖励类型到资源类型的映射表
        /// </summary>
        private static readonly Dictionary<RewardTypeDef, ResourceType> ResourceTypeMap
                = new Dictionary<RewardTypeDef, ResourceType>()
                {
                        { RewardTypeDef.Diamond, ResourceType.Diamond },
                        { RewardTypeDef.Gold, ResourceType.Gold },
                        { RewardTypeDef.Power, ResourceType.Power },
                        { RewardTypeDef.ActivityPower, ResourceType.ActivityPower },
                };
    }
}
