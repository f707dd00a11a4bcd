/*
 * Reads goods, box, scene and mine records from the shared config reader and turns them into asset
 * paths, localized names, scene id lists, drop id lists, resource reward contexts and serialized
 * server items. Drop lists come from feeding config numbers into DropUtils. Resource gains are
 * collected as ResourcesContext entries, wrapped in one ResourceAddContext and appended to a
 * ResourceAddEventContext owned by the caller. Positions travel to and from the server as "x_y"
 * strings through a matching format and parse pair. Mine lookups first find the highest star level
 * for a mine, then pick a stage record at the next level or, once capped, the top stage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Clientproto;
using Game;
using Game.Core.Configs;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Game;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Notification;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.ResourcesConf;
using XlsxConvert.Auto.SceneConf;
using Game.Constant;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Common.Utils
{
    public static class GoodsUtils
    {
        /// <summary>
        /// Captured once when the class is first initialized; every config lookup in this class
        /// goes through it.
        /// </summary>
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();

        #region 后台配置 / 资源

        /// <summary>
        /// Extension on int, so goodsId.GetGoodsConfig() works; the other goods lookups here all go
        /// through this single keyed read on the "Id" column.
        /// </summary>
        public static GoodsConf_Goods_Record GetGoodsConfig(this int goodsId)
        {
            return Reader.GetRecord<GoodsConf_Goods_Record>("Id", goodsId);
        }

        public static string GetGoodsResources(int goodsId)
        {
            var record = GetGoodsConfig(goodsId);
            return record.Resource;
        }

        public static string GetGoodsResourcesPath(int goodsId)
        {
            var resource = GetGoodsResources(goodsId);
            // The config holds only a relative resource name, which PathUtils.Combine joins onto
            // the bundle objects folder.
            return PathUtils.Combine("Assets/Bundles/Objects/", resource);
        }

        public static string GetGoodsName(int goodsId)
        {
            var config = GetGoodsConfig(goodsId);

            // The Name field holds a localization id, not display text.
            return LocalizationUtils.GetLocalizedText(config.Name);
        }

        /// <summary>
        /// 检查是否需要显示链条
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static bool NeedShowChain(int goodsId)
        {
            var record = GetGoodsConfig(goodsId);
            // Any positive Chain value counts; zero or negative means no chain.
            return record.Chain > 0;
        }

        /// <summary>
        /// 商品类型 
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static GoodsTypeDef GetGoodsType(int goodsId)
        {
            // The raw GoodType integer is cast straight to the enum with no range check, so an
            // unlisted number becomes an unnamed enum value.
            return (GoodsTypeDef)GetGoodsConfig(goodsId).GoodType;
        }

        #region 作物

        public static string GetGrowingResourcesPath(int goodsId)
        {
            var record = GetGoodsConfig(goodsId);
            // Same folder as GetGoodsResourcesPath, but built from the GrowingResource field.
            return PathUtils.Combine("Assets/Bundles/Objects/", record.GrowingResource);
        }

        #endregion

        #region 场景

        public static List<int> GetGoodsSceneIds(int goodsId)
        {
            // Scene holds ids joined by '_', e.g. "1_3_5" gives [1, 3, 5]; segments that fail
            // int.TryParse are dropped instead of failing the call, and a null record yields an
            // empty list.
            var list = new List<int>();
            var record = GetGoodsConfig(goodsId);
            if (record == null)
            {
                return list;
            }

            var scene = record.Scene.Split('_');
            foreach (var s in scene)
            {
                // NumberStyles.Float permits surrounding whitespace and a leading sign in a
                // segment; the invariant culture keeps parsing independent of the device locale.
                if (int.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    list.Add(value);
                }
            }

            return list;
        }

        public static List<int> GetGoodsScene(int goodsId)
        {
            // Builds the same list as GetGoodsSceneIds from the same Scene field.
            var list = new List<int>();
            var record = GetGoodsConfig(goodsId);
            if (record == null)
            {
                return list;
            }

            var scene = record.Scene.Split('_');
            foreach (var s in scene)
            {
                if (int.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    list.Add(value);
                }
            }

            return list;
        }

        #endregion

        #endregion

        #region 后端数据

        /// <summary>
        /// loaded物体加载完成之后
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sceneId"></param>
        /// <param name="eventContext"></param>
        public static void GetEntityResourceAddEventContexts(GoodsEntity entity, int sceneId,
            ref ResourceAddEventContext eventContext)
        {
            // The Exp and Coin properties become reward entries; zero or negative amounts are left
            // out.
            List<ResourcesContext> resourcesContexts = new();
            int exp = entity.GetIntProperty(GoodsEntity.Property.Exp);
            int gold = entity.GetIntProperty(GoodsEntity.Property.Coin);
            // Exp only counts when sceneId is below 4; in other scenes only gold is reported.
            if (exp > 0 && sceneId < 4)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Exp, exp);
                resourcesContexts.Add(resourcesContext);
            }

            if (gold > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Gold, gold);
                resourcesContexts.Add(resourcesContext);
            }

            // Appended even when both amounts were skipped, so every call adds one entry to the
            // event, possibly with an empty list.
            ResourceAddContext resourceAddContext = new ResourceAddContext(entity.EntityId, resourcesContexts);
            eventContext.ResourceAddContexts.Add(resourceAddContext);
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static List<ResourcesContext> GetGoodsCollectionReward(GoodsEntity entity)
        {
            if (entity == null)
            {
                return null;
            }

            string goodsRecyclePlanType = entity.GetStringProperty(GoodsEntity.Property.GoodsRecyclePlanType, "");
            int goodsId = entity.GetIntProperty(GoodsEntity.Property.GoodsId, 0);
            List<ResourcesContext> list = new List<ResourcesContext>();
            int amount = entity.GetIntProperty(GoodsEntity.Property.GoodsNum);
            GoodsTypeDef goodsType = (GoodsTypeDef)entity.GetIntProperty(GoodsEntity.Property.Type);

            // Each handled goods type maps to one resource with GoodsNum as the amount: GoldCoin
            // to Gold, Diamond to Diamond, MagicWand to Key, Power to Power.
            switch (goodsType)
            {
                case GoodsTypeDef.GoldCoin:
                    var context = new ResourcesContext(ResourceType.Gold, amount);
                    list.Add(context);
                    return list;
                case GoodsTypeDef.Diamond:
                    ResourcesContext diamondContext = new ResourcesContext(ResourceType.Diamond, amount);
                    list.Add(diamondContext);
                    return list;
                case GoodsTypeDef.MagicWand:
                    ResourcesContext ticketContext = new ResourcesContext(ResourceType.Key, amount);
                    list.Add(ticketContext);
                    return list;
                case GoodsTypeDef.Power:
                    ResourcesContext powerContext = new ResourcesContext(ResourceType.Power, amount);
                    list.Add(powerContext);
                    return list;
                // Any other type logs an error and returns null, so callers must handle null as
                // well as a one-entry list.
                default:
                    Logger.Error(LogTagDef.View, "This Collection Not Deal,GoodsType:{0},goodsId:{1}",
                        goodsType.ToString(), goodsId);
                    return null;
            }
        }

        public static List<GoodsDropItem> GetCropRipingClientDropItems(GoodsEntity entity)
        {
            // The property holds drop ids joined by '_', e.g. "101_102".
            string afterRipeClientItemIds =
                entity.GetStringProperty(
                    GoodsEntity.Property
                        .AfterRipeClientItemIds);
            int goodsId = entity.GetIntProperty(GoodsEntity.Property.GoodsId, 0);
            // Null or empty text means the crop has nothing to drop; this is logged and null is
            // returned.
            if (string.IsNullOrEmpty(afterRipeClientItemIds))
            {
                Logger.Error(LogTagDef.View, "this Crop Not Drop,goodsId:{0}", goodsId);
                return null;
            }

            string[] array = afterRipeClientItemIds.Split('_');
            if (array.Length == 0)
            {
                Logger.Error(LogTagDef.View, "this Crop Not Drop Error,goodsId:{0}", goodsId);
                return null;
            }

            var list = new List<GoodsDropItem>();
            foreach (string s in array)
            {
                var rewardItemIds = DropUtils.GetDropRewardItems((int)Convert.ToDouble(s, CultureInfo.InvariantCulture));
                list.AddRange(rewardItemIds);
            }

            return list;
        }

        /// <summary>
        /// 获取自动宝箱掉落List
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sceneId"></param>
        /// <returns></returns>
        public static List<int> GetAutoTreasureBoxDropIds(GoodsEntity entity, int sceneId)
        {
            if (entity == null)
            {
                return null;
            }

            int goodsId = entity.GetIntProperty(GoodsEntity.Property.GoodsId, 0);

            // The box record is keyed by BoxId matching the goods id.
            ResourcesConf_Box_Record record = Reader.GetRecord<ResourcesConf_Box_Record>("BoxId", goodsId);
            if (record == null)
            {
                Logger.Error(LogTagDef.Config, "Reader Box Config Failed,GoodsId:{0}", goodsId);
                return null;
            }

            // The scene record only has to exist; none of its fields are read here, and a missing
            // one logs and returns null.
            SceneConf_Scene_Record recordScene = Reader.GetRecord<SceneConf_Scene_Record>("Scene", sceneId);
            if (recordScene == null)
            {
                Logger.Error(LogTagDef.Config, "Reader Scene Config Failed, SceneId:{0}", sceneId);
                return null;
            }

            // useBoxReward gates only the Reward column; MoneyReward below is added whenever it is
            // positive.
            var dropIds = new List<int>();
            bool useBoxReward = true;
            bool isSceneFinal = false;
            bool isActivityFinal = false;
            // The scene-final flag comes from SceneFinallyModule and is read for every scene,
            // activity or not.
            if (Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<SceneFinallyModule>().GetSceneFinally())
            {
                isSceneFinal = true;
            }

            // 活动岛
            if (SceneDef.IsActivityScene(sceneId))
            {
                // An activity island counts as final once its CurProgress reaches the activity's
                // max progress; missing island info aborts with null.
                var activityModule = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<ActivityModule>();
                var activityObj = activityModule.GetActivityIslandInfoBySceneId(sceneId);
                if (activityObj == null)
                {
                    Logger.Error(LogTagDef.Config, "GetActivityIslandInfoBySceneId Failed, SceneId:{0}", sceneId);
                    return null;
                }

                if (activityObj.CurProgress >= activityModule.GetMaxProgress(activityObj.ActivityId))
                {
                    isActivityFinal = true;
                }
            }

            // The box reward is dropped only when both flags hold; isActivityFinal can only become
            // true on activity scenes, so ordinary scenes always keep it.
            if (isSceneFinal && isActivityFinal)
            {
                useBoxReward = false;
            }

            if (record.Reward > 0 && useBoxReward)
            {
                // The numeric Reward id is turned back into text for DropUtils.ParseRewardString,
                // which yields the drop ids.
                var dropById = DropUtils.ParseRewardString(record.Reward.ToString());
                dropIds.AddRange(dropById);
            }

            if (record.MoneyReward > 0)
            {
                var dropById = DropUtils.ParseRewardString(record.MoneyReward.ToString());
                dropIds.AddRange(dropById);
            }

            return dropIds;
        }

        /// <summary>
        /// 补给和高级补给掉落List
        /// </summary>
        /// <returns></returns>
        public static List<int> GetRewardsBoxOrBagDropIds(GoodsEntity entity)
        {
            if (entity == null)
            {
                return null;
            }

            int goodsId = entity.GetIntProperty(GoodsEntity.Property.GoodsId, 0);

            ResourcesConf_Box_Record record = Reader.GetRecord<ResourcesConf_Box_Record>("BoxId", goodsId);
            if (record == null)
            {
                Logger.Error(LogTagDef.Config, "Reader Box Config Failed,GoodsId:{0}", goodsId);
                return null;
            }

            // Drop ids are appended in a fixed column order: Reward, MoneyReward, HeroReward,
            // CropsReward, SubIsland, SubIsland1, SubIsland2; a column contributes only when its
            // value is positive.
            var dropIds = new List<int>();
            if (record.Reward > 0)
            {
                var dropById = DropUtils.ParseRewardString(record.Reward.ToString());
                dropIds.AddRange(dropById);
            }

            if (record.MoneyReward > 0)
            {
                var dropById = DropUtils.ParseRewardString(record.MoneyReward.ToString());
                dropIds.AddRange(dropById);
            }

            if (record.HeroReward > 0)
            {
                // Hero drops are always requested with the Box source type.
                var crtDropIds =
                    DropUtils.GetCharacterDropIdBySource((DropSourceType.Box), record.HeroReward);
                if (crtDropIds.Count > 0)
                {
                    dropIds.AddRange(crtDropIds);
                }
            }

            if (record.CropsReward > 0)
            {
                // Crop and sub-island drops use the Item source when the entity's Type is Ticket
                // and SubIsland otherwise; e.g. a Ticket-type entity with CropsReward 7 asks for
                // crop drops of 7 under Item.
                var crtDropIds =
                    DropUtils.GetCropDropBySourcesType(
                        (entity.GetIntProperty(GoodsEntity.Property.Type) == (int)GoodsTypeDef.Ticket)
                            ? DropSourceType.Item
                            : DropSourceType.SubIsland, record.CropsReward);
                if (crtDropIds.Count > 0)
                {
                    dropIds.AddRange(crtDropIds);
                }
            }

            if (record.SubIsland > 0)
            {
                var islandIds =
                    DropUtils.GetSubLandDropBySourcesType(
                        entity.GetIntProperty(GoodsEntity.Property.Type) == (int)GoodsTypeDef.Ticket
                            ? DropSourceType.Item
                            : DropSourceType.SubIsland, record.SubIsland);
                if (islandIds.Count > 0)
                {
                    dropIds.AddRange(islandIds);
                }
            }

            if (record.SubIsland1 > 0)
            {
                var islandIds =
                    DropUtils.GetSubLandDropBySourcesType(
                        entity.GetIntProperty(GoodsEntity.Property.Type) == (int)GoodsTypeDef.Ticket
                            ? DropSourceType.Item
                            : DropSourceType.SubIsland, record.SubIsland1);
                if (islandIds.Count > 0)
                {
                    dropIds.AddRange(islandIds);
                }
            }

            if (record.SubIsland2 > 0)
            {
                var islandIds =
                    DropUtils.GetSubLandDropBySourcesType(
                        entity.GetIntProperty(GoodsEntity.Property.Type) == (int)GoodsTypeDef.Ticket
                            ? DropSourceType.Item
                            : DropSourceType.SubIsland, record.SubIsland2);
                if (islandIds.Count > 0)
                {
                    dropIds.AddRange(islandIds);
                }
            }

            return dropIds;
        }

        /// <summary>
        /// 创建合成提示上下文
        /// </summary>
        /// <param name="goodsEntity"></param>
        /// <returns></returns>
        public static GoodsMergeTipsContext CreateTipContextByEntity(GoodsEntity goodsEntity)
        {
            // Unlike the drop helpers there is no null check, so goodsEntity must be non-null.
            string hasText =
                Singleton<GameApp>.Instance().GetLocalization().GetText("ID_TIPS_MERGE");
            string requiredText =
                Singleton<GameApp>.Instance().GetLocalization().GetText("ID_TIPS_MERGE_NUMBER");
            int goodsId = goodsEntity.GetIntProperty(GoodsEntity.Property.GoodsId);
            var data = new GoodsMergeTipsContext(hasText, requiredText, goodsId);
            return data;
        }

        public static void GetResourcesAddEffectContext(ref ResourceAddEventContext eventContext, ulong entityId,
            int exp = 0, int gold = 0, int power = 0, int diamond = 0, int key = 0, int castleExp = 0, int maintainScore = 0,
            int ticketLow = 0, int ticketMiddle = 0, int ticketHigh = 0, int heroExp = 0)
        {
            // Entries are added in the order exp, gold, power, diamond, key, castleExp, heroExp,
            // maintainScore, ticketLow, ticketMiddle, ticketHigh, so heroExp comes before
            // maintainScore although it is the last parameter. Only positive amounts get an entry;
            // e.g. gold 50 alone gives a single Gold entry.
            List<ResourcesContext> resourcesContexts = new();
            if (exp > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Exp, exp);
                resourcesContexts.Add(resourcesContext);
            }

            if (gold > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Gold, gold);
                resourcesContexts.Add(resourcesContext);
            }

            if (power > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Power, power);
                resourcesContexts.Add(resourcesContext);
            }

            if (diamond > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Diamond, diamond);
                resourcesContexts.Add(resourcesContext);
            }

            if (key > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.Key, key);
                resourcesContexts.Add(resourcesContext);
            }
            
            if (castleExp > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.CastleExp, castleExp);
                resourcesContexts.Add(resourcesContext);
            }
            
            if (heroExp > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.HeroExp, heroExp);
                resourcesContexts.Add(resourcesContext);
            }
            
            if (maintainScore > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.MaintainScore, maintainScore);
                resourcesContexts.Add(resourcesContext);
            }
            
            if (ticketLow > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.TicketLow, ticketLow);
                resourcesContexts.Add(resourcesContext);
            }
            
            if (ticketMiddle > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.TicketMiddle, ticketMiddle);
                resourcesContexts.Add(resourcesContext);
            }
            
            if (ticketHigh > 0)
            {
                ResourcesContext resourcesContext = new ResourcesContext(ResourceType.TicketHigh, ticketHigh);
                resourcesContexts.Add(resourcesContext);
            }

            // One ResourceAddContext is appended on every call, even when all amounts were zero.
            ResourceAddContext resourceAddContext = new ResourceAddContext(entityId, resourcesContexts);
            eventContext.ResourceAddContexts.Add(resourceAddContext);
        }

        #region 导出序列化Item

        /// <summary>
        /// 导出 goodsEntity 的 Item 信息（服务端Item）
        /// </summary>
        /// <param name="goodsEntity"></param>
        /// <returns></returns>
        public static Clientproto.Item ExportServerDataFromGoodsEntity(GoodsEntity goodsEntity)
        {
            // Builds the protobuf Item sent to the server: index and goods id, each occupied cell
            // as an "x_y" string, then the sub-structures the entity exports itself.
            Clientproto.Item item = new()
            {
                Index = goodsEntity.GoodsIndex,
                Id = goodsEntity.GetIntProperty(GoodsEntity.Property.GoodsId),
            };
            foreach (var pos in goodsEntity.CalculateOccupiedPositions())
            {
                string output = CombinePositionToServerFormat(pos);
                item.PosList.Add(output);
            }
            item.Building = goodsEntity.ExportItemBuilding();
            item.CastleFoundation = goodsEntity.ExportItemCastleFoundation();
            item.Castle = goodsEntity.ExportItemCastle();
            item.Tree = goodsEntity.ExportItemTree();
            item.FastWorker = goodsEntity.ExportFastWorker();
            item.MineResource = goodsEntity.ExportMinerResources();
            // The result of ExportGoodsDropItems is added to Ids as one element.
            item.Ids.Add(goodsEntity.ExportGoodsDropItems());
            item.Dropped = goodsEntity.GetBooleanProperty(GoodsEntity.Property.IsDropped, false);
            item.Exhibition = goodsEntity.ExportItemExhibition();
            item.Artwork = goodsEntity.ExportArtwork();
            
            return item;
        }
        
        // 解析字符格式
        public static bool ParsePositionFromServerFormat(string input, out int x, out int y)
        {
            // Outputs start at 0, so a rejected input leaves 0,0, except when x parses and y
            // fails, e.g. "3_a" leaves x at 3.
            x = y = 0;
            string[] strArray = input.Split('_');
            // Exactly two segments are required; "3_5_1" or "35" is rejected without throwing.
            if (strArray.Length != 2)
            {
                Logger.Error(LogTagDef.Game, "Invalid pos format from server: {0}", input);
                return false;
            }

            // Only FormatException is caught; a number outside the int range, e.g. "9999999999_1",
            // lets OverflowException reach the caller.
            try
            {
                x = int.Parse(strArray[0]);
                y = int.Parse(strArray[1]);
                return true;
            }
            catch (FormatException ex)
            {
                Logger.Error(LogTagDef.Game, "Parse pos data from server failed: {0}, exception: {1}", input, ex);
                return false;
            }
        }

        /// <summary>
        /// 转换成服务端需要的字符格式
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static string CombinePositionToServerFormat(int x, int y)
        {
            // Inverse of ParsePositionFromServerFormat: (3, 5) becomes "3_5".
            return $@"{x}_{y}";
        }

        public static string CombinePositionToServerFormat(Vector2Int input)
        {
            return CombinePositionToServerFormat(input.x, input.y);
        }

        #endregion

        #endregion

        #region 矿场

        public static ResourcesConf_Mine_Record GetMineralStarRecode(int goodsId, int startLevel, int stage)
        {
            // Below the max, the record one star level above startLevel at the given stage is
            // returned, e.g. max 5, startLevel 3, stage 2 reads (level 4, stage 2); at or past the
            // max, the top stage of the max level is returned instead.
            int maxLevel = GetMineralMaxLevel(goodsId);
            if (startLevel >= maxLevel)
            {
                return GetMineralCurrentLevelMaxStage(goodsId, startLevel);
            }
            else
            {
                // The boolean from TryGetRecord is not checked, so a missing (level, stage) pair
                // returns whatever the reader left in targetRecord.
                Reader.TryGetRecord("MineId", goodsId, "StarLevel", startLevel + 1,
                    "Starstage", stage, out ResourcesConf_Mine_Record targetRecord);
                return targetRecord;
            }
        }

        public static ResourcesConf_Mine_Record GetMineralCurrentLevelMaxStage(int goodsId, int starLevel)
        {
            var records = new List<ResourcesConf_Mine_Record>();
            int maxLevel = GetMineralMaxLevel(goodsId);
            // The target level is starLevel + 1 capped at maxLevel: starLevel 2 with max 5 reads
            // level 3, starLevel 7 reads level 5.
            int targetLevel = starLevel >= maxLevel ? maxLevel : starLevel + 1;
            Reader.TraverseRecords<ResourcesConf_Mine_Record>("MineId", goodsId, "StarLevel", targetLevel,
                s =>
                {
                    records.Add(s);
                });
            // Sorting by Starstage ascending puts the top stage last; if no record matches,
            // indexing Count - 1 throws ArgumentOutOfRangeException.
            records.Sort((a, b) => a.Starstage.CompareTo(b.Starstage));
            return records[records.Count - 1];
        }

        public static int GetMineralMaxLevel(int goodsId)
        {
            var records = new List<ResourcesConf_Mine_Record>();
            Reader.TraverseRecords<ResourcesConf_Mine_Record>("MineId", goodsId,
                s =>
                {
                    records.Add(s);
                });
            // Scans every record for the mine and returns the highest StarLevel; a mine with no
            // records throws the same way.
            records.Sort((a, b) => a.StarLevel.CompareTo(b.StarLevel));
            return records[records.Count - 1].StarLevel;
        }

        /// <summary>
        /// Unlike GetMineralCurrentLevelMaxStage, this uses starLevel as given rather than the next
        /// level.
        /// </summary>
        public static ResourcesConf_MineBuild_Record GetMineralBuildingMaxStage(int goodsId, int starLevel)
        {
            var records = new List<ResourcesConf_MineBuild_Record>();
            Reader.TraverseRecords<ResourcesConf_MineBuild_Record>("MineId", goodsId, "StarLevel", starLevel,
                s =>
                {
                    records.Add(s);
                });
            records.Sort((a, b) => a.Starstage.CompareTo(b.Starstage));
            return records[records.Count - 1];
        }

        public static int GetMineralBuildingMaxLevel(int goodsId)
        {
            var records = new List<ResourcesConf_MineBuild_Record>();
            Reader.TraverseRecords<ResourcesConf_MineBuild_Record>("MineId", goodsId,
                s =>
                {
                    records.Add(s);
                });
            records.Sort((a, b) => a.StarLevel.CompareTo(b.StarLevel));
            return records[records.Count - 1].StarLevel;
        }

        public static ResourcesConf_MineBuild_Record GetMineralBuildingRecord(int goodsId, int starLevel, int stage)
        {
            // Same next-level rule as GetMineralStarRecode, but at or past the max it returns the
            // top stage of starLevel itself.
            int maxLevel = GetMineralBuildingMaxLevel(goodsId);
            if (starLevel >= maxLevel)
            {
                return GetMineralBuildingMaxStage(goodsId, starLevel);
            }
            else
            {
                Reader.TryGetRecord("MineId", goodsId, "StarLevel", starLevel + 1, "Starstage", stage,
                    out ResourcesConf_MineBuild_Record targetRecord);
                return targetRecord;
            }
        }
        #endregion

        #region Exchange Logic

        /// <summary>
        /// 剩余时间价值的钻石
        /// </summary>
        /// <param name="leftTime"></param>
        /// <returns></returns>
        public static int ExchangeTimeToDiamond(long leftTime)
        {
            double diamond = 0;
            // Any leftTime at or below the value of function id 14 costs nothing.
            if (leftTime <= FunctionUtils.GetIntValue(14))
            {
                return (int)diamond;
            }

            // Integer division drops the remainder: 600 and 659 both give 10.
            var loadTime = leftTime / 60;
            // 1 + loadTime^0.885, then rounded half away from zero: loadTime 10 gives 1 + 7.67 =
            // 8.67, returned as 9.
            diamond = 1 + Math.Pow(loadTime, 0.8849999904632568);
            return (int)Math.Round(diamond, MidpointRounding.AwayFromZero);
        }
        
        

        #endregion
    }
}
