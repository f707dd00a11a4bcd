/*
 * Maps enum values to the asset names and localization keys that UI code looks up: recipe
 * materials, shop cost materials, NPC property titles and NPC attribute descriptions. Each table
 * is a static readonly dictionary built when its class is first used. The field cannot be
 * reassigned, but its entries can still be changed. An enum value that is not listed has no entry,
 * so indexing with it throws KeyNotFoundException, while TryGetValue returns false.
 */
using System.Collections.Generic;
using Hotfix.Common.Constant;
// ReSharper disable InconsistentNaming

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Only the Normal and Locked recipe material types are mapped.
    /// </summary>
    public class OrderDef
    {
        /// <summary>
        /// 订单配方展示物品类型
        /// </summary>
        public static readonly Dictionary<RecipeMaterialType, string> RecipeMaterials =
            new Dictionary<RecipeMaterialType, string>()
            {
                    { RecipeMaterialType.Normal, "NormalMaterial.mat" },
                    { RecipeMaterialType.Locked, "LockMaterial.mat" },
            };
    }

    public class RechargeShopDef
    {
        
    }

    public class ShopDef
    {
        /// <summary>
        /// Diamond and coin costs reuse the two material names from the recipe table: diamond gets
        /// the normal one and coin gets the locked one.
        /// </summary>
        public static readonly Dictionary<ShopItemCostType, string> CostItemImagePath = new()
        {
                { ShopItemCostType.Diamond, "NormalMaterial.mat" }, { ShopItemCostType.Coin, "LockMaterial.mat" },
        };
    }
}

namespace Hotfix.Common.Constant
{
    public static class NpcPropertyDef
    {
        /// <summary>
        /// Covers only the six skill properties; Id, Exp and Level from NpcPropertyType have no
        /// title key.
        /// </summary>
        public static readonly Dictionary<NpcPropertyType, string> PropertyTitle = new()
        {
                { NpcPropertyType.Build, "ID_PROPERTY_BUILD" },
                { NpcPropertyType.Cooking, "ID_PROPERTY_COOKING" },
                { NpcPropertyType.Felling, "ID_PROPERTY_FELLING" },
                { NpcPropertyType.Plant, "ID_PROPERTY_PLANT" },
                { NpcPropertyType.Combat, "ID_PROPERTY_COMBAT" },
                { NpcPropertyType.Friend, "ID_PROPERTY_FRIEND" },
        };
        
        //数值时间秒数
        public const byte AttributeMinSecond = 100;
    }
    
    public static class NpcAttributeDef
    {
        /// <summary>
        /// Has a description key for every NpcAttributeType except CookingCount.
        /// </summary>
        public static readonly Dictionary<NpcAttributeType, string> AttributeLocalization = new()
        {
                { NpcAttributeType.Build, "ID_PROPERTY_BUILD_DESC" },
                { NpcAttributeType.Felling, "ID_PROPERTY_FELLING_DESC" },
                { NpcAttributeType.Plant, "ID_PROPERTY_PLANT_DESC" },
                { NpcAttributeType.Cooking, "ID_PROPERTY_COOKING_DESC" },
                { NpcAttributeType.PremiumCooking, "ID_PROPERTY_PREMIUM_COOKING_DESC" },
                { NpcAttributeType.Combat, "ID_PROPERTY_COMBAT_DESC" },
                { NpcAttributeType.Friend, "ID_PROPERTY_FRIEND_DESC" },
        };
    }
}
