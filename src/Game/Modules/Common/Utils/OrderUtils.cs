/*
 * Answers recipe and order-limit questions by combining configuration with live player state. Each
 * recipe record has a condition type and a threshold: type 1 is compared against an integer
 * property of scene 1, and type 2 against the hero's Cooking property level. The level-change
 * helpers compare those thresholds against an old and new level to find recipes that were just
 * reached. Modules are fetched through GetModule on every call, so these helpers depend on the
 * HotfixApp module manager holding the scene and hero modules. The order limit is the sum of a
 * hero attribute bonus and a configured function value.
 */
using System.Collections.Generic;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Scene;
using Logger = vFrame.Core.Loggers.Logger;
namespace Hotfix.Game.Modules.Common.Utils
{
    public static class OrderUtils
    {
        private static readonly IConfigReader Reader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();

        /// <summary>
        /// Resolves the module through the HotfixApp module manager on every call; this static
        /// class keeps no reference to it.
        /// </summary>
        private static T GetModule<T>() where T : ModuleBase
        {
            return Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

        /// <summary>
        /// 获取制作配方配置记录
        /// </summary>
        /// <param name="recipeId">配方ID</param>
        /// <returns>制作配方配置记录，如果不存在返回null</returns>
        public static XlsxConvert.Auto.OrderConf.OrderConf_Recipe_Record GetRecipeConfig(int recipeId)
        {
            if (Reader.TryGetRecord<XlsxConvert.Auto.OrderConf.OrderConf_Recipe_Record>("Id", recipeId, out var record))
                return record;
            return null;
        }

        /// <summary>
        /// 判断配方是否为进阶配方
        /// </summary>
        /// <param name="recipeId">配方ID</param>
        /// <returns>如果是进阶配方返回true，否则返回false</returns>
        public static bool IsAdvanceRecipe(int recipeId)
        {
            var record = GetRecipeConfig(recipeId);
            if (record == null)
                return false;
            // Only condition type 2 counts, the same type that RecipeIsUnLocked checks against
            // cooking level. A missing recipe is never advanced.
            return record.ConditionTyps == 2;
        }

        /// <summary>
        /// 判断配方是否已解锁
        /// </summary>
        /// <param name="recipeId">配方ID</param>
        /// <returns>如果已解锁返回true，否则返回false</returns>
        public static bool RecipeIsUnLocked(int recipeId)
        {
            var sceneModule = GetModule<SceneModule>();
            var heroModule = GetModule<HeroModule>();
            var record = GetRecipeConfig(recipeId);
            if (record == null)
                return false;
            switch (record.ConditionTyps)
            {
                //普通配方
                case 1:
                    // The value falls back to 1 when scene 1 is absent and to 0 when the scene
                    // lacks property 102. Example: a property value of 5 against Condition 4
                    // unlocks the recipe.
                    return (sceneModule.GetScene(1)?.GetIntProperty(102, 0) ?? 1) >= record.Condition;
                //进阶配方
                case 2:
                    // Advanced recipes compare the hero's Cooking property level against the same
                    // Condition field.
                    return heroModule.GetPropertyCount(NpcPropertyType.Cooking).Level >= record.Condition;
            }

            // Any other condition type is treated as locked.
            return false;
        }

        /// <summary>
        /// 计算订单铜钉软木塞总上限
        /// </summary>
        /// <returns>订单上限数量</returns>
        public static int CalcOrderLimitCount()
        {
            var cookingLevelAddLimitCount = CalcCookingLevelAddLimitCount();
            var defaultLimitCount = CalcDefaultOrderLimitCount();
            // Example: a cooking bonus of 2 and a default of 5 give a limit of 7.
            return cookingLevelAddLimitCount + defaultLimitCount;
        }

        /// <summary>
        /// 计算烹饪等级对铜钉软木塞总上限的影响
        /// </summary>
        /// <returns>烹饪等级增加的订单上限</returns>
        public static int CalcCookingLevelAddLimitCount()
        {
            // The bonus is the AttributeUp value of the hero's CookingCount attribute.
            return GetModule<HeroModule>().GetAttributeCount(NpcAttributeType.CookingCount).AttributeUp;
        }

        /// <summary>
        /// 计算默认订单数量
        /// </summary>
        /// <returns>默认订单数量</returns>
        public static int CalcDefaultOrderLimitCount()
        {
            return FunctionUtils.GetIntValue(22);
        }


        /// <summary>
        /// 获取属性等级配置记录
        /// </summary>
        /// <param name="npcAttributeType">NPC属性类型</param>
        /// <param name="level">属性等级</param>
        /// <returns>属性等级配置记录</returns>
        public static XlsxConvert.Auto.NpcConf.NpcConf_Attribute_Record GetAttributeLevelConfig(
            NpcPropertyType npcAttributeType, int level)
        {
            // Keyed on the property type's int value and Level together. Null is returned if
            // either one has no match.
            if (!Reader.TryGetRecord<XlsxConvert.Auto.NpcConf.NpcConf_Attribute_Record>("AttributeId", (int)npcAttributeType, "Level", level,
                    out var record))
                return null;

            return record;
        }

        /// <summary>
        /// 获取所有因等级变化而解锁的新配方记录
        /// </summary>
        /// <param name="type">配方消耗类型</param>
        /// <returns>所有配方配置记录列表</returns>
        public static List<XlsxConvert.Auto.OrderConf.OrderConf_Recipe_Record> ParseAllLevelChangedAddNewRecipes(RecipeConditionType type)
        {
            var records = new List<XlsxConvert.Auto.OrderConf.OrderConf_Recipe_Record>();
            Reader.TraverseAllRecord<XlsxConvert.Auto.OrderConf.OrderConf_Recipe_Record>((s) =>
            {
                // Records of another condition type are skipped. No level filter applies here, so
                // every recipe of the given type is returned.
                if (type != (RecipeConditionType)s.ConditionTyps) 
                    return;
                records.Add(s);
            });
            return records;
        }

        /// <summary>
        /// 获取因等级变化而新增的配方ID列表
        /// </summary>
        /// <param name="type">配方消耗类型</param>
        /// <param name="oldLevel">旧等级</param>
        /// <param name="newLevel">新等级</param>
        /// <returns>新增配方ID列表</returns>
        public static List<int> ParseLevelChangedAddNewRecipes(RecipeConditionType type, int oldLevel,int newLevel)
        {
            var ids = new List<int>();
            Reader.TraverseAllRecord<XlsxConvert.Auto.OrderConf.OrderConf_Recipe_Record>((s) =>
            {
                if (type != (RecipeConditionType)s.ConditionTyps)
                    return;
                // The range is open below and closed above. Going from 3 to 5 picks Condition 4
                // and 5 but not 3, so each recipe is reported once as levels rise. When newLevel
                // is not above oldLevel, nothing is returned.
                if(s.Condition > oldLevel && s.Condition <= newLevel)
                {
                    ids.Add(s.Id);
                }
            });
            return ids;
        }


        /// <summary>
        /// 获取NPC的烹饪任务ID
        /// </summary>
        /// <param name="npcId">NPC ID</param>
        /// <returns>NPC的烹饪任务ID，如果未找到返回0</returns>
        public static int GetNpcCookingTask(int npcId)
        {
            if(Reader.TryGetRecord<XlsxConvert.Auto.NpcConf.NpcConf_Npc_Record>("NpcId", npcId, out var record))
            {
                // An NPC with no record returns 0.
                return record.TaskId;
            }

            return 0;
        }

        /// <summary>
        /// 获取制作配方所需的材料
        /// </summary>
        /// <param name="recipeId">配方ID</param>
        /// <returns>材料ID字符串，如果未找到返回空字符串</returns>
        public static string GetRecipeMaterials(int recipeId)
        {
            var records = new List<XlsxConvert.Auto.OrderConf.OrderConf_Level_Record>();
            // One recipe id can have several level-band rows, and all of them are gathered before
            // one is chosen.
            Reader.TraverseRecords<XlsxConvert.Auto.OrderConf.OrderConf_Level_Record>("Id", recipeId, s =>
            {
                records.Add(s);
            });
            if (records.Count <= 0)
                return "";
            var scene = GetModule<SceneModule>().GetScene(1);
            // Uses the same level source as RecipeIsUnLocked: 1 when scene 1 is absent and 0 when
            // the property is unset.
            var level = scene?.GetIntProperty(102, 0) ?? 1;
            foreach (var record in records)
            {
                // Both bounds are inclusive. If bands overlap, the first row in traversal order
                // wins. A level outside every band falls through to an empty string.
                if (level >= record.LevelMin && level <= record.LevelMax)
                {
                    return record.Material;
                }
            }

            return "";
        }
    }
}
