using System;
using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.Scenes.Board;
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.Modules.Goods
{
    /// <summary>
    /// Goods that give something: boxes and bags, collectable resources, castles and their palaces,
    /// exhibitions, art to maintain, ad goods, food and the crop products.
    /// </summary>
    public partial class GoodsModule
    {
        /// <summary>
        /// Palaces a castle foundation holds before the castle can be built.
        /// </summary>
        private const int FoundationPalaceCount = 4;

        #region 宝箱与背包

        /// <summary>
        /// Opens a box or a bag: its rewards are rolled and dropped around it; the emptied box goes.
        /// False when the board had no room for all of them (the rest wait on the box).
        /// </summary>
        public bool OpenRewardBoxOrBag(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            if (entity.DropItems == null || entity.DropItems.IsEmpty())
            {
                var dropIds = GoodsUtils.GetRewardsBoxOrBagDropIds(entity) ?? new List<int>();
                var items = DropUtils.GetDropRewardItems(dropIds);
                var goodsIds = items.Select(item => item.GoodsId).ToList();
                if (NeedChangeCrops(goodsIds, out var changed))
                {
                    goodsIds = changed;
                }

                entity.DropItems = new GoodsDrop(goodsIds);
                Dispatch(EventIdDef.GoodsBoxOpened, entity);
            }

            return ReceiveBoxOrBagReward(entity);
        }

        /// <summary>
        /// Drops what is left in an opened box or bag; the box goes once it is empty.
        /// </summary>
        public bool ReceiveBoxOrBagReward(GoodsEntity entity)
        {
            return DropAndConsume(entity);
        }

        /// <summary>
        /// An automatic box appearing on the board opens itself: its rewards (the scene's box
        /// rewards) drop around it. False when some could not be placed.
        /// </summary>
        public bool AutoReward(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            if (entity.DropItems == null || entity.DropItems.IsEmpty())
            {
                var dropIds = GoodsUtils.GetAutoTreasureBoxDropIds(entity, _sceneModule.CurrentSceneId) ??
                              new List<int>();
                entity.SetGoodsDrop(DropUtils.GetDropRewardItems(dropIds));
                Dispatch(EventIdDef.GoodsBoxOpened, entity);
            }

            return DropAndConsume(entity);
        }

        /// <summary>
        /// Drops what an automatic box still holds; the box goes once it is empty.
        /// </summary>
        public bool ReceiveAutoReward(GoodsEntity entity)
        {
            return DropAndConsume(entity);
        }

        /// <summary>
        /// Opens a cooked food: what it holds drops around it and the food goes. False when the
        /// board had no room.
        /// </summary>
        public bool OpenCookingFood(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            if (entity.DropItems == null || entity.DropItems.IsEmpty())
            {
                if (entity.ExchangeDropItems != null && !entity.ExchangeDropItems.IsEmpty())
                {
                    entity.DropItems = new GoodsDrop(entity.ExchangeDropItems.GetGoodsDropIds());
                }
                else
                {
                    var treasure = entity.GetIntProperty(GoodsProperty.TREASURE_REWARD, 0);
                    entity.SetGoodsDrop(treasure > 0
                        ? DropUtils.GetDropRewardItems(treasure)
                        : new List<GoodsDropItem>());
                }
            }

            return DropAndConsume(entity);
        }

        /// <summary>
        /// Drops the goods' queue around it and removes it when the queue is empty.
        /// </summary>
        private bool DropAndConsume(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            var done = DropGoods(entity.Location, entity.DropItems, entity);
            if (done)
            {
                RemoveGoodsEntity(entity, ViewRemoveMode.Animated, entity.Location);
            }

            return done;
        }

        #endregion

        #region 收集

        /// <summary>
        /// Collects a coin, diamond, wand or stamina goods into the player's resources. The view
        /// plays its own disappear animation.
        /// </summary>
        public bool CollectionResourcesGoods(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            var rewards = GoodsUtils.GetGoodsCollectionReward(entity);
            if (rewards == null)
            {
                return false;
            }

            var effect = new ResourceAddEventContext(0);
            effect.ResourceAddContexts.Add(new ResourceAddContext(entity.EntityId, rewards));
            Dispatch(EventIdDef.ResourceAddEffect, effect);
            foreach (var reward in rewards)
            {
                switch (reward.ResourceType)
                {
                    case ResourceType.Gold:
                    case ResourceType.Diamond:
                        GetModule<PlayerModule>()?.AddPlayerResources(reward.ResourceType, reward.ResourcesCount);
                        break;
                    default:
                        if (_sceneModule.CurrentScene != null)
                        {
                            _sceneModule.AddSceneResources(reward.ResourceType, reward.ResourcesCount);
                        }
                        break;
                }
            }

            Dispatch(EventIdDef.GoodsResourcesCollected, new GoodsResourcesCollectedEventContext
            {
                GoodsEntityId = entity.EntityId,
                ResourcesContext = rewards
            });
            RemoveGoodsEntity(entity, ViewRemoveMode.None, entity.Location);
            return true;
        }

        /// <summary>
        /// Collects a material goods into the material stock.
        /// </summary>
        public bool CollectMaterialGoods(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            var count = Math.Max(1, entity.GetIntProperty(GoodsProperty.QUANTITY, 1));
            GetModule<MaterialModule>()?.AddMaterial(GetGoodsId(entity), count);
            Dispatch(EventIdDef.GoodsMaterialsCollected, entity);
            RemoveGoodsEntity(entity, ViewRemoveMode.None, entity.Location);
            return true;
        }

        /// <summary>
        /// Collects a hero exp book into the book bag.
        /// </summary>
        public bool CollectExpBookGoods(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            var count = Math.Max(1, entity.GetIntProperty(GoodsProperty.QUANTITY, 1));
            GetModule<ExpBookModule>()?.AddExpBook(GetGoodsId(entity), count);
            RemoveGoodsEntity(entity, ViewRemoveMode.None, entity.Location);
            return true;
        }

        /// <summary>
        /// Collects a maintenance item: one more art piece may be maintained.
        /// </summary>
        public bool CollectMaintainGoods(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            // The item flies to the HUD, which counts the materials again when it lands.
            Dispatch(EventIdDef.RawFlyItemToUI, entity);
            RemoveGoodsEntity(entity, ViewRemoveMode.None, entity.Location);
            GetModule<MaintainModule>()?.AddMaintainItem(entity);
            return true;
        }

        #endregion

        #region 城堡

        /// <summary>
        /// Whether a palace on the board can go onto this foundation (it is not full and a palace of
        /// it stands on the board).
        /// </summary>
        public bool SceneContainerCastleFormula(GoodsEntity entity)
        {
            if (entity == null ||
                entity.GetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, 0) >= FoundationPalaceCount)
            {
                return false;
            }

            var foundationId = GetGoodsId(entity);
            return GetAllGoodsEntities().Any(goods =>
                goods.EntityId != entity.EntityId && goods.Interactive() &&
                GetConfig(goods)?.ResourceId == foundationId &&
                GetGoodsType(goods) != GoodsTypeDef.Foundation);
        }

        /// <summary>
        /// Where a palace (or a building of a castle) goes: a foundation of it with room, else the
        /// castle that takes it in. 0 when there is none.
        /// </summary>
        public ulong FindBuildingToCastleEntity(GoodsEntity entity)
        {
            if (entity == null)
            {
                return 0;
            }

            var targetId = GetConfig(entity)?.ResourceId ?? 0;
            if (targetId <= 0)
            {
                return 0;
            }

            var foundation = GetAllGoodsEntities().FirstOrDefault(goods =>
                GetGoodsType(goods) == GoodsTypeDef.Foundation && GetGoodsId(goods) == targetId &&
                goods.State == GoodsState.Normal &&
                goods.GetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, 0) < FoundationPalaceCount);
            if (foundation != null)
            {
                return foundation.EntityId;
            }

            return FilterCastleToDevouredGoods(entity.EntityId);
        }

        /// <summary>
        /// The foundation a finished building belongs to, 0 when there is none.
        /// </summary>
        public ulong FindBuildingCastleFoundation(GoodsEntity entity)
        {
            if (entity == null)
            {
                return 0;
            }

            var targetId = GetConfig(entity)?.ResourceId ?? 0;
            var foundation = GetAllGoodsEntities().FirstOrDefault(goods =>
                GetGoodsType(goods) == GoodsTypeDef.Foundation && GetGoodsId(goods) == targetId);
            return foundation?.EntityId ?? 0;
        }

        /// <summary>
        /// The castle that takes in the given goods for castle exp, 0 when there is none.
        /// </summary>
        public ulong FilterCastleToDevouredGoods(ulong entityId)
        {
            var entity = GetGoodsEntity(entityId);
            var config = entity == null ? null : GetConfig(entity);
            if (config == null || config.CastleExp <= 0)
            {
                return 0;
            }

            var castle = GetAllGoodsEntities().FirstOrDefault(goods =>
                GetGoodsType(goods) == GoodsTypeDef.Castle && goods.Interactive() &&
                (GetGoodsType(entity) == GoodsTypeDef.CastleExp || GetGoodsId(goods) == config.ResourceId));
            return castle?.EntityId ?? 0;
        }

        private bool CanCastleDevour(GoodsEntity entity, GoodsEntity castle)
        {
            if (GetGoodsType(castle) != GoodsTypeDef.Castle)
            {
                return false;
            }

            var config = GetConfig(entity);
            if (config == null || config.CastleExp <= 0)
            {
                return false;
            }

            return GetGoodsType(entity) == GoodsTypeDef.CastleExp || GetGoodsId(castle) == config.ResourceId;
        }

        /// <summary>
        /// A palace has flown to its foundation or castle.
        /// </summary>
        public void PalaceMoveToFoundation(GoodsEntity entity)
        {
            PalaceMoveToFoundation(entity, 0);
        }

        /// <summary>
        /// A palace (or castle exp goods) has flown to the target (found again when 0): a foundation
        /// takes one more palace, a castle takes its castle exp and may rise a level. The palace goes.
        /// </summary>
        public void PalaceMoveToFoundation(GoodsEntity entity, ulong targetEntityId)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return;
            }

            var target = GetGoodsEntity(targetEntityId > 0 ? targetEntityId : FindBuildingToCastleEntity(entity));
            if (target == null || !IsOnBoard(target))
            {
                Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
                return;
            }

            if (GetGoodsType(target) == GoodsTypeDef.Castle)
            {
                var exp = GetConfig(entity)?.CastleExp ?? 0;
                RemoveGoodsEntity(entity, ViewRemoveMode.Direct, target.Location);
                AddCastleExp(target, exp);
                return;
            }

            var count = target.GetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, 0);
            if (count >= FoundationPalaceCount)
            {
                Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
                return;
            }

            RemoveGoodsEntity(entity, ViewRemoveMode.Direct, target.Location);
            target.SetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, count + 1);
            Dispatch(EventIdDef.CastleFoundationBuildingPalace, target.EntityId);
        }

        /// <summary>
        /// Castle exp: every level needs the Stageexe of its produce record (the score the star bars
        /// show); levels stop at the castle's top stage.
        /// </summary>
        private void AddCastleExp(GoodsEntity castle, int exp)
        {
            if (exp <= 0)
            {
                return;
            }

            var castleId = GetGoodsId(castle);
            var level = Math.Max(1, castle.GetIntProperty(GoodsProperty.CASTLE_LEVEL, 1));
            var total = castle.GetIntProperty(GoodsProperty.CASTLE_EXP, 0) + exp;
            var levelConfig = CastleUtils.GetCastleLevelConfig(castleId, level);
            var levelUp = false;
            while (levelConfig != null && level < levelConfig.StageMax && levelConfig.Stageexe > 0 &&
                   total >= levelConfig.Stageexe)
            {
                total -= (int)levelConfig.Stageexe;
                level++;
                levelUp = true;
                levelConfig = CastleUtils.GetCastleLevelConfig(castleId, level);
            }

            castle.SetIntProperty(GoodsProperty.CASTLE_LEVEL, level);
            castle.SetIntProperty(GoodsProperty.CASTLE_EXP, total);
            var effect = new ResourceAddEventContext(0);
            GoodsUtils.GetResourcesAddEffectContext(ref effect, castle.EntityId, castleExp: exp);
            Dispatch(EventIdDef.ResourceAddEffect, effect);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, castle.EntityId);
            if (levelUp)
            {
                Dispatch(EventIdDef.GoodsCastleLevelUpSuccess, castle);
            }
        }

        /// <summary>
        /// The castle produces (with the worker its popup took): the goods of its level wait on it to
        /// be claimed, and it rests for its MergeTime (the work time timed goods take from their
        /// config) before it can produce again.
        /// </summary>
        public void CastleProduct(GoodsEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            var castleId = GetGoodsId(entity);
            var level = Math.Max(1, entity.GetIntProperty(GoodsProperty.CASTLE_LEVEL, 1));
            // The energy the product popup shows and checks.
            var consume = CastleUtils.GetCastleLevelConfig(castleId, level)?.Consume ?? 0;
            if (consume > 0 && !_sceneModule.SubtractionResources(ResourceType.Power, consume))
            {
                return;
            }

            var goodsIds = new List<int>();
            foreach (var reward in CastleUtils.ParseCastleLevelRewardItems(castleId, level))
            {
                for (var i = 0; i < reward.GoodsCount; i++)
                {
                    goodsIds.Add(reward.GoodsId);
                }
            }

            if (entity.DropItems != null && !entity.DropItems.IsEmpty())
            {
                goodsIds.InsertRange(0, entity.DropItems.GetGoodsDropIds());
            }

            entity.DropItems = new GoodsDrop(goodsIds);
            entity.SetLongProperty(GoodsProperty.CASTLE_RECV_TIME, GetServerStamp());
            entity.SetIntProperty(GoodsProperty.CASTLE_PRODUCT_INTERVAL, GetConfig(entity)?.MergeTime ?? 0);
            Dispatch(EventIdDef.GoodsCastleProduced, entity);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// Drops the castle's products around it; the worker goes free once all are out.
        /// </summary>
        public bool CastleRewardCollection(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return false;
            }

            var done = DropGoods(entity.Location, entity.DropItems, entity);
            if (done)
            {
                ReleaseWorker(entity);
            }

            return done;
        }

        /// <summary>
        /// Shortens the castle's rest by the seconds an ad gave.
        /// </summary>
        public void CastleAddSpeed(GoodsEntity entity, int seconds)
        {
            if (entity == null || seconds <= 0)
            {
                return;
            }

            var interval = entity.GetIntProperty(GoodsProperty.CASTLE_PRODUCT_INTERVAL, 0);
            entity.SetIntProperty(GoodsProperty.CASTLE_PRODUCT_INTERVAL, Math.Max(0, interval - seconds));
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// Ends the castle's rest for diamonds, the price of the time left. False when the diamonds
        /// are short (nothing is spent).
        /// </summary>
        public bool CastleAddSpeedWithCurrency(GoodsEntity entity, long countdown)
        {
            if (entity == null)
            {
                return false;
            }

            var price = countdown > 0 ? GoodsUtils.ExchangeTimeToDiamond(countdown) : 0;
            var playerModule = GetModule<PlayerModule>();
            if (price > 0 && (playerModule == null || !playerModule.SubtractionPlayerResources(ResourceType.Diamond, price)))
            {
                return false;
            }

            var passed = GetServerStamp() - entity.GetLongProperty(GoodsProperty.CASTLE_RECV_TIME, 0);
            entity.SetIntProperty(GoodsProperty.CASTLE_PRODUCT_INTERVAL, (int)Math.Max(0, Math.Min(int.MaxValue, passed)));
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
            return true;
        }

        /// <summary>
        /// A hero takes in an exp potion dropped on it: the hero gains the potion's exp and the
        /// potion goes.
        /// </summary>
        public void NpcDevourPotion(ulong devouredEntityId, ulong heroEntityId)
        {
            var potion = GetGoodsEntity(devouredEntityId);
            var hero = GetGoodsEntity(heroEntityId);
            if (potion == null || hero == null)
            {
                Dispatch(EventIdDef.HeroOnDragExpFinish);
                return;
            }

            var config = GetConfig(potion);
            var exp = config == null ? 0 : (config.Quantity > 0 ? config.Quantity : config.Exp);
            RemoveGoodsEntity(potion, ViewRemoveMode.Direct, hero.Location);
            if (exp > 0)
            {
                GetModule<HeroModule>()?.AddHeroExp(GetGoodsId(hero), exp);
                var effect = new ResourceAddEventContext(0);
                GoodsUtils.GetResourcesAddEffectContext(ref effect, hero.EntityId, heroExp: exp);
                Dispatch(EventIdDef.ResourceAddEffect, effect);
            }

            Dispatch(EventIdDef.HeroOnDragExpFinish);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, hero.EntityId);
        }

        #endregion

        #region 展馆

        /// <summary>
        /// The exhibition has produced (its time is up, or it was paid to finish): the goods of its
        /// level wait on it with its level reward, and it stops until they are claimed.
        /// </summary>
        public void ExhibitionCreateGoods(GoodsEntity entity, bool isSpeed)
        {
            if (entity == null)
            {
                return;
            }

            if (entity.GetIntProperty(GoodsProperty.EXHIBITION_HAS_REWARD, 0) != 0 ||
                (entity.DropItems != null && !entity.DropItems.IsEmpty()))
            {
                return;
            }

            var hallId = GetGoodsId(entity);
            var level = Math.Max(1, entity.GetIntProperty(GoodsProperty.EXHIBITION_LEVEL, 1));
            if (!isSpeed)
            {
                var start = entity.GetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, 0);
                var interval = entity.GetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, 0);
                if (start > 0 && GetServerStamp() < start + interval)
                {
                    return;
                }
            }

            var goodsIds = new List<int>();
            foreach (var reward in ExhibitionHallUtils.ParseCastleLevelRewardItems(hallId, level))
            {
                if (reward.RewardType != RewardTypeDef.Goods)
                {
                    continue;
                }

                for (var i = 0; i < reward.ResourceNum; i++)
                {
                    goodsIds.Add(reward.ResourceId);
                }
            }

            entity.DropItems = new GoodsDrop(goodsIds);
            entity.SetIntProperty(GoodsProperty.EXHIBITION_HAS_REWARD, 1);
            entity.SetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, 0);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// A hall's level is the highest stage whose exhibits (its UpCondition "goodsId|count_...")
        /// all stand on the board. A hall reaching level 1 opens and starts its first round; every
        /// rise shows the hall's level-up effect.
        /// </summary>
        private void UpdateExhibitionLevels()
        {
            foreach (var hall in GetAllGoodsEntities().Where(g => GetGoodsType(g) == GoodsTypeDef.Exhibition).ToList())
            {
                var hallId = GetGoodsId(hall);
                var level = hall.GetIntProperty(GoodsProperty.EXHIBITION_LEVEL, 0);
                var reached = level;
                var record = ExhibitionHallUtils.GetExhibitionLevelRecord(hallId, reached + 1);
                while (record != null && HasExhibits(record.UpCondition))
                {
                    reached++;
                    record = ExhibitionHallUtils.GetExhibitionLevelRecord(hallId, reached + 1);
                }

                if (reached == level)
                {
                    continue;
                }

                hall.SetIntProperty(GoodsProperty.EXHIBITION_LEVEL, reached);
                if (level == 0)
                {
                    hall.SetIntProperty(GoodsProperty.EXHIBITION_INTERNAL,
                        ExhibitionHallUtils.GetExhibitionLevelRecord(hallId, reached)?.IntervalTime ?? 0);
                    hall.SetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, GetServerStamp());
                }

                Dispatch(EventIdDef.LevelUpEffect,
                    new UI.Popup.LevelUpContext(hall.EntityId, GetConfig(hall)?.Name ?? string.Empty, reached));
                Dispatch(EventIdDef.SingleGoodsViewUpdate, hall.EntityId);
            }
        }

        private bool HasExhibits(string upCondition)
        {
            if (string.IsNullOrEmpty(upCondition))
            {
                return true;
            }

            foreach (var need in upCondition.Split('_'))
            {
                var pair = need.Split('|');
                if (pair.Length != 2 || !int.TryParse(pair[0], out var goodsId) || !int.TryParse(pair[1], out var count) ||
                    FilterByGoodsId(goodsId).Count < count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The exhibition's products were claimed: it starts its next round.
        /// </summary>
        public void ReceiveExhibitionGoodsReward(GoodsEntity entity)
        {
            if (entity == null || (entity.DropItems != null && !entity.DropItems.IsEmpty()))
            {
                return;
            }

            var level = Math.Max(1, entity.GetIntProperty(GoodsProperty.EXHIBITION_LEVEL, 1));
            var record = ExhibitionHallUtils.GetExhibitionLevelRecord(GetGoodsId(entity), level);
            entity.SetIntProperty(GoodsProperty.EXHIBITION_HAS_REWARD, 0);
            entity.SetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, record?.IntervalTime ?? 0);
            entity.SetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, GetServerStamp());
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// Shortens the exhibition's round by the seconds an ad gave.
        /// </summary>
        public void ExhibitionAddSpeed(GoodsEntity entity, int seconds)
        {
            if (entity == null || seconds <= 0)
            {
                return;
            }

            var interval = entity.GetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, 0);
            entity.SetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, Math.Max(0, interval - seconds));
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        #endregion

        #region 雕塑养护

        /// <summary>
        /// An art piece was maintained: its time is noted and the maintain module counts it.
        /// </summary>
        public void MaintainArtGoods(GoodsEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.SetLongProperty(GoodsProperty.LAST_MAINTAIN_TIME, GetServerStamp());
            GetModule<MaintainModule>()?.ArtGoodsMaintenance(entity.EntityId);
            Dispatch(EventIdDef.ViceIslandMaintainScoreChanged);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        #endregion

        #region 广告物品

        /// <summary>
        /// An ad was watched for an ad goods: it becomes the goods it held.
        /// </summary>
        public void FetchAdGoods(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return;
            }

            GetModule<AdGoodsModule>()?.DecAdGoodsInfo(entity);
            var nextId = entity.GetIntProperty(GoodsProperty.NEXT_ID, 0);
            if (nextId <= 0)
            {
                RemoveGoodsEntity(entity, ViewRemoveMode.Animated, entity.Location);
                return;
            }

            var fetched = ReplaceGoods(entity, nextId, true);
            if (fetched != null)
            {
                Dispatch(EventIdDef.GoodsAdd, fetched.EntityId);
            }
        }

        #endregion

        #region 作物产物

        /// <summary>
        /// The crop products the board's crops give.
        /// </summary>
        public List<int> GetCropIds()
        {
            var result = new List<int>();
            foreach (var entity in GetAllGoodsEntities())
            {
                if (GetGoodsType(entity) != GoodsTypeDef.FruitTrees)
                {
                    continue;
                }

                foreach (var productId in GetCropProducts(GetGoodsId(entity)))
                {
                    if (!result.Contains(productId))
                    {
                        result.Add(productId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A crop product that no crop on the board gives is replaced by the product of the best
        /// crop of the same chain on the board; newGoodsId is what to use (the id itself when
        /// nothing replaces it).
        /// </summary>
        public bool NeedChangeIdByCrop(int goodsId, out int newGoodsId)
        {
            newGoodsId = goodsId;
            var crops = new List<int>();
            GetConfigReader().TraverseAllRecord<GoodsConf_Goods_Record>(record =>
            {
                if (record.GoodType == (int)GoodsTypeDef.FruitTrees &&
                    DropUtils.ParseRewardString(record.HarvestGoods).Contains(goodsId))
                {
                    crops.Add(record.Id);
                }
            });
            if (crops.Count <= 0 || GetCropIds().Contains(goodsId))
            {
                return false;
            }

            var planted = GetAllGoodsEntities()
                .Where(entity => GetGoodsType(entity) == GoodsTypeDef.FruitTrees)
                .Select(GetGoodsId).ToList();
            foreach (var crop in crops)
            {
                var chain = GetChain(crop);
                for (var i = chain.Count - 1; i >= 0; i--)
                {
                    if (!planted.Contains(chain[i]))
                    {
                        continue;
                    }

                    var products = GetCropProducts(chain[i]);
                    if (products.Count > 0)
                    {
                        newGoodsId = products[0];
                        return newGoodsId != goodsId;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The list with replaced crop products swapped; false (and the list as it was) when none is.
        /// </summary>
        public bool NeedChangeCrops(List<int> goodsIds, out List<int> newGoodsIds)
        {
            newGoodsIds = goodsIds;
            if (goodsIds == null)
            {
                return false;
            }

            var changed = false;
            var result = new List<int>();
            foreach (var goodsId in goodsIds)
            {
                changed |= NeedChangeIdByCrop(goodsId, out var newId);
                result.Add(newId);
            }

            if (changed)
            {
                newGoodsIds = result;
            }

            return changed;
        }

        /// <summary>
        /// A crop was merged into a better one: when no crop of the merged kind is left, its product
        /// gives way to the new one, and the stock and the shop follow (GoodsCropChange).
        /// </summary>
        private void OnCropMerged(GoodsEntity crop)
        {
            var cropId = GetGoodsId(crop);
            var changes = new Dictionary<int, int>();
            GetConfigReader().TraverseAllRecord<GoodsConf_Goods_Record>(record =>
            {
                if (record.Nextid != cropId || record.GoodType != (int)GoodsTypeDef.FruitTrees)
                {
                    return;
                }

                foreach (var oldProduct in GetCropProducts(record.Id))
                {
                    if (NeedChangeIdByCrop(oldProduct, out var newProduct))
                    {
                        changes[oldProduct] = newProduct;
                    }
                }
            });

            if (changes.Count > 0)
            {
                Dispatch(EventIdDef.GoodsCropChange, changes);
            }
        }

        private static List<int> GetCropProducts(int cropId)
        {
            var config = GoodsUtils.GetGoodsConfig(cropId);
            return config == null
                ? new List<int>()
                : DropUtils.ParseRewardString(config.HarvestGoods).Where(id => id > 0).ToList();
        }

        /// <summary>
        /// The merge chain of a goods, from its lowest tier to its highest.
        /// </summary>
        private static List<int> GetChain(int goodsId)
        {
            var previous = new Dictionary<int, int>();
            GetConfigReader().TraverseAllRecord<GoodsConf_Goods_Record>(record =>
            {
                if (record.Nextid > 0 && !previous.ContainsKey(record.Nextid))
                {
                    previous[record.Nextid] = record.Id;
                }
            });

            var root = goodsId;
            var guard = 0;
            while (previous.TryGetValue(root, out var prev) && guard++ < 64)
            {
                root = prev;
            }

            var chain = new List<int>();
            var current = root;
            while (current > 0 && !chain.Contains(current) && chain.Count < 64)
            {
                chain.Add(current);
                current = GoodsUtils.GetGoodsConfig(current)?.Nextid ?? 0;
            }

            return chain;
        }

        #endregion
    }
}
