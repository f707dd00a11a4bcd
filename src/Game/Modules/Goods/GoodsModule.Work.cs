using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Scenes.Board;
using UnityEngine;

namespace Hotfix.Game.Modules.Goods
{
    /// <summary>
    /// Timed work on goods: building (with workers, stamina or craftsmen), felling resource trees,
    /// digging ore and growing crops. A running job is LAST_COUNTDOWN_START_TIME (server seconds,
    /// 0 when idle) plus COUNTDOWN_TIME (its length); the worker is taken by the popup that starts
    /// the job and given back here when the job ends or stops.
    /// </summary>
    public partial class GoodsModule
    {
        /// <summary>
        /// Seconds an ore dig takes (the felling popup shows the same fixed time for ore).
        /// </summary>
        private const int OreDigTime = 3;

        /// <summary>
        /// Function value: percent a craftsman activity speeds building up.
        /// </summary>
        private const int CraftsmanActivitySpeedFunction = 66;

        #region 建造

        /// <summary>
        /// Starts building with the worker the build popup has taken. The build time is shortened by
        /// the hero build bonus (for times of 100 s and more) and the craftsman activity, as the
        /// popup shows it. A build already running is left as it is.
        /// </summary>
        public void StartBuild(GoodsEntity entity)
        {
            if (entity == null || GetWorkStartTime(entity) > 0)
            {
                return;
            }

            var time = GetWorkTime(entity);
            var bonus = 0f;
            if (time >= 100)
            {
                var attribute = GetModule<HeroModule>()?.GetAttributeCount(NpcAttributeType.Build);
                if (attribute != null && attribute.AttributeUp > 0)
                {
                    bonus += attribute.AttributeUpFloat;
                }
            }

            var activityModule = GetModule<ActivityModule>();
            if (activityModule != null && activityModule.HasValidActivity(ActivityType.Craftsman))
            {
                bonus += FunctionUtils.GetIntValue(CraftsmanActivitySpeedFunction);
            }

            if (bonus > 0)
            {
                time = Mathf.RoundToInt(time / (1f + bonus * 0.01f));
            }

            // The build popup that started it refreshes the goods view (SingleGoodsViewUpdate).
            entity.SetIntProperty(GoodsProperty.COUNTDOWN_TIME, time);
            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, GetServerStamp());
        }

        /// <summary>
        /// Starts an activity building: it costs stamina (the cost its popup shows) instead of a
        /// worker. Nothing starts when the stamina is short.
        /// </summary>
        public void StartActivityBuild(GoodsEntity entity)
        {
            if (entity == null || GetWorkStartTime(entity) > 0)
            {
                return;
            }

            var cost = entity.GetIntProperty(GoodsProperty.ActivityCost, 0);
            if (cost > 0 && !_sceneModule.SubtractionResources(ResourceType.Power, cost))
            {
                return;
            }

            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, GetServerStamp());
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// Builds the castle on a foundation that holds all its palaces: the foundation shows no
        /// countdown of its own, so its next goods (the castle) takes its place once the build popup
        /// that started it is done (the next frame).
        /// </summary>
        public void StartBuildingCastle(GoodsEntity entity)
        {
            if (entity == null ||
                entity.GetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, 0) < FoundationPalaceCount)
            {
                return;
            }

            StartBuild(entity);
            CompleteCastleNextFrame(entity).Forget();
        }

        private async UniTaskVoid CompleteCastleNextFrame(GoodsEntity entity)
        {
            await UniTask.NextFrame();
            BuildComplete(entity);
        }

        /// <summary>
        /// Whether the goods has a build under way that can be finished (by time, for free or
        /// paid for).
        /// </summary>
        public bool CheckBuildComplete(GoodsEntity entity)
        {
            return entity != null && IsOnBoard(entity) && GetWorkStartTime(entity) > 0;
        }

        /// <summary>
        /// Finishes a build: the worker goes free, and the goods becomes its next goods (a mineral
        /// building without one rises a stage instead). Its exp and coins are paid, and the build is
        /// announced (GoodsBuildCompleted, BuildingComplete).
        /// </summary>
        public void BuildComplete(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return;
            }

            var prevGoodsId = GetGoodsId(entity);
            var nextId = entity.GetIntProperty(GoodsProperty.NEXT_ID, 0);
            ReleaseWorker(entity);
            GoodsEntity built;
            if (nextId > 0)
            {
                built = ReplaceGoods(entity, nextId, true);
                if (built == null)
                {
                    return;
                }
            }
            else
            {
                built = entity;
                entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
                if (GetGoodsType(entity) == GoodsTypeDef.MineralResBuilding)
                {
                    RaiseMineralBuildingStage(entity);
                }

                Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
            }

            GrantCreationRewards(new[] { built });
            // On an event island the finished building's activity value comes out as an event elf.
            GetModule<ActivityModule>()?.CreateActivityElf(ActivityType.ActivityIsland,
                GoodsUtils.GetGoodsConfig(prevGoodsId)?.Activevalue ?? 0, built);
            Dispatch(EventIdDef.GoodsBuildCompleted, new GoodsBuildCompleteEventContext
            {
                PrevGoodsId = prevGoodsId,
                NewGoodsEntityId = built.EntityId
            });
            Dispatch(EventIdDef.BuildingComplete, built);
        }

        private static void RaiseMineralBuildingStage(GoodsEntity entity)
        {
            var goodsId = GetGoodsId(entity);
            var star = Math.Max(1, entity.GetIntProperty(GoodsProperty.STAR, 1));
            var stage = Math.Max(1, entity.GetIntProperty(GoodsProperty.LEVEL, 1));
            if (GoodsUtils.GetMineralBuildingRecord(goodsId, star, stage + 1) != null)
            {
                stage++;
            }
            else if (GoodsUtils.GetMineralBuildingRecord(goodsId, star + 1, 1) != null)
            {
                star++;
                stage = 1;
            }
            else
            {
                return;
            }

            entity.UpdateBuildMineralProperty(star, stage, true);
        }

        /// <summary>
        /// Stops a build or a felling under way: the time spent is lost and the worker goes free.
        /// False when nothing was running.
        /// </summary>
        public bool StopFellingOrBuilding(GoodsEntity entity)
        {
            if (entity == null || GetWorkStartTime(entity) <= 0)
            {
                return false;
            }

            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            if (GetGoodsType(entity) == GoodsTypeDef.ResourcesTree)
            {
                entity.SetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            }

            ReleaseWorker(entity);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
            return true;
        }

        #endregion

        #region 工匠

        /// <summary>
        /// Sends a craftsman to the building at location: the build starts without a worker and the
        /// craftsman's time (at most the build time) will be taken off it. The board plays the
        /// craftsman and then calls CraftsmenWorkingComplete.
        /// </summary>
        public void CraftsmenWorking(ulong craftsmenEntityId, Vector2Int location)
        {
            var craftsmen = GetGoodsEntity(craftsmenEntityId);
            var target = GetGoodsEntity(GetGoodsByLocation(location));
            if (craftsmen == null || target == null)
            {
                return;
            }

            var available = craftsmen.GetIntProperty(GoodsProperty.CRAFTSMEN_TIME, 0);
            var reduce = Math.Min(available, GetWorkTime(target));
            if (reduce <= 0)
            {
                return;
            }

            if (GetWorkStartTime(target) <= 0)
            {
                target.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, GetServerStamp());
            }

            Dispatch(EventIdDef.CraftsWorkingStart,
                new CraftsmenWorkingContext(craftsmenEntityId, target.EntityId, reduce, target.Location));
        }

        /// <summary>
        /// The craftsman's work lands: its time is spent and taken off the build, which finishes
        /// when nothing is left. True when the craftsman is gone (nothing to show again).
        /// </summary>
        public bool CraftsmenWorkingComplete(CraftsmenWorkingContext context)
        {
            if (context == null)
            {
                return false;
            }

            var craftsmen = GetGoodsEntity(context.EntityId);
            var target = GetGoodsEntity(context.TargetEntityId);
            if (craftsmen != null)
            {
                var left = craftsmen.GetIntProperty(GoodsProperty.CRAFTSMEN_TIME, 0) - context.ReduceTimes;
                craftsmen.SetIntProperty(GoodsProperty.CRAFTSMEN_TIME, Math.Max(0, left));
                Dispatch(EventIdDef.SingleGoodsViewUpdate, craftsmen.EntityId);
            }

            if (target != null)
            {
                var time = Math.Max(0, GetWorkTime(target) - context.ReduceTimes);
                target.SetIntProperty(GoodsProperty.COUNTDOWN_TIME, time);
                if (GetServerStamp() >= GetWorkStartTime(target) + time)
                {
                    BuildComplete(target);
                }
                else
                {
                    Dispatch(EventIdDef.SingleGoodsViewUpdate, target.EntityId);
                }
            }

            Dispatch(EventIdDef.QuickWorkerComplete, context.EntityId);
            return craftsmen == null || !IsOnBoard(craftsmen);
        }

        #endregion

        #region 资源树

        /// <summary>
        /// Starts felling a resource tree with the worker the felling popup has taken: the stamina
        /// of the current stage is spent and its time starts (shortened by the hero felling bonus
        /// for times of 100 s and more).
        /// </summary>
        public void FellingResourcesTree(GoodsEntity entity)
        {
            if (entity == null || GetWorkStartTime(entity) > 0)
            {
                return;
            }

            var record = ConfigUtils.GetResourceTreeRecord(GetGoodsId(entity), GetFellingStage(entity));
            if (record == null)
            {
                ReleaseWorker(entity);
                return;
            }

            if (record.Consume > 0 && !_sceneModule.SubtractionResources(ResourceType.Power, record.Consume))
            {
                ReleaseWorker(entity);
                return;
            }

            var time = record.Time;
            if (time >= 100)
            {
                var attribute = GetModule<HeroModule>()?.GetAttributeCount(NpcAttributeType.Felling);
                if (attribute != null && attribute.AttributeUp > 0)
                {
                    time = Mathf.RoundToInt(time / (1f + attribute.AttributeUpFloat * 0.01f));
                }
            }

            entity.SetIntProperty(GoodsProperty.COUNTDOWN_TIME, time);
            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, GetServerStamp());
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// A felling ends: the stage's drops wait on the tree to be claimed and the worker goes free.
        /// </summary>
        public void FellingResourcesComplete(GoodsEntity entity)
        {
            if (entity == null || (entity.DropItems != null && !entity.DropItems.IsEmpty()))
            {
                return;
            }

            var dropIds = ConfigUtils.GetCurrentFellingDropIds(GetGoodsId(entity), GetFellingStage(entity));
            entity.SetGoodsDrop(DropUtils.GetDropRewardItems(dropIds));
            // The felling is over: once its drops are taken, the tree is not felling again.
            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            ReleaseWorker(entity);
            Dispatch(EventIdDef.GoodsFellingOnceCompleted, entity);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// The felling drops were claimed: one felling is used up. The last one leaves the tree
        /// showing its next goods (taken with DestroyCurrentEntityAndCreateNextGoods), or removes
        /// it when it has none.
        /// </summary>
        public void FellingResourcesRewardClaimed(GoodsEntity entity)
        {
            if (entity == null || (entity.DropItems != null && !entity.DropItems.IsEmpty()))
            {
                return;
            }

            var left = Math.Max(0, entity.GetIntProperty(GoodsProperty.DIG_COUNT, 0) - 1);
            entity.SetIntProperty(GoodsProperty.DIG_COUNT, left);
            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            entity.SetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            if (left > 0)
            {
                Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
                return;
            }

            Dispatch(EventIdDef.GoodsFellingAllCompleted, entity);
            if (GetNextStageGoodsId(entity) > 0)
            {
                entity.SetBooleanProperty(GoodsProperty.DESTROY_EMPTY, true);
                Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
                return;
            }

            RemoveGoodsEntity(entity, ViewRemoveMode.Animated, entity.Location);
        }

        /// <summary>
        /// Replaces a used-up goods (a felled tree, an emptied ore) by what comes after it.
        /// </summary>
        public void DestroyCurrentEntityAndCreateNextGoods(GoodsEntity entity)
        {
            if (entity == null || !IsOnBoard(entity))
            {
                return;
            }

            var nextId = GetNextStageGoodsId(entity);
            if (nextId <= 0)
            {
                RemoveGoodsEntity(entity, ViewRemoveMode.Animated, entity.Location);
                return;
            }

            ReplaceGoods(entity, nextId, true);
        }

        /// <summary>
        /// The stage of the next felling: felled times plus one, capped at the felling count.
        /// </summary>
        private static int GetFellingStage(GoodsEntity entity)
        {
            var max = entity.GetIntProperty(GoodsProperty.FELLING_TIME, 0);
            var left = entity.GetIntProperty(GoodsProperty.DIG_COUNT, 0);
            return Math.Max(1, Math.Min(max, max - left + 1));
        }

        private static int GetNextStageGoodsId(GoodsEntity entity)
        {
            var removeId = entity.GetIntProperty(GoodsProperty.REMOVE_ID, 0);
            return removeId > 0 ? removeId : entity.GetIntProperty(GoodsProperty.NEXT_ID, 0);
        }

        #endregion

        #region 矿石

        /// <summary>
        /// Marks the ore as being dug (the dig lasts a few seconds, with the worker the popup took);
        /// it cannot be dug again until the dig ends (COUNTDOWN_AUTO_CYCLE is the ore's "ready").
        /// </summary>
        public void BeginToDig(GoodsEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.SetIntProperty(GoodsProperty.COUNTDOWN_TIME, OreDigTime);
            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, GetServerStamp());
            entity.SetBooleanProperty(GoodsProperty.COUNTDOWN_AUTO_CYCLE, false);
        }

        /// <summary>
        /// Pays the stamina of one dig at the ore's star and stage. The dig is undone (worker freed)
        /// when the ore has no record or the stamina is short.
        /// </summary>
        public EditResult StartDigMine(GoodsEntity entity)
        {
            if (entity == null)
            {
                return EditResult.Failed;
            }

            var record = GoodsUtils.GetMineralStarRecode(GetGoodsId(entity),
                entity.GetIntProperty(GoodsProperty.STAR, 1), entity.GetIntProperty(GoodsProperty.LEVEL, 1));
            if (record == null || entity.GetIntProperty(GoodsProperty.DIG_COUNT, 0) <= 0 ||
                (record.Physical > 0 && !_sceneModule.SubtractionResources(ResourceType.Power, record.Physical)))
            {
                entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
                entity.SetBooleanProperty(GoodsProperty.COUNTDOWN_AUTO_CYCLE, true);
                ReleaseWorker(entity);
                return EditResult.Failed;
            }

            return EditResult.Succeed;
        }

        /// <summary>
        /// A dig ends: the ore's drops wait to be claimed, one dig of the stage is used, and a used
        /// stage moves the ore to its next stage (or star). The worker goes free.
        /// </summary>
        public void DigMineComplete(GoodsEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            var drops = GetOreDropItems(entity);
            if (drops.Count > 0)
            {
                var queued = entity.DropItems == null ? new List<int>() : entity.DropItems.GetGoodsDropIds();
                foreach (var drop in drops)
                {
                    queued.Add(drop.GoodsId);
                }

                entity.DropItems = new GoodsDrop(queued);
            }

            var left = entity.GetIntProperty(GoodsProperty.DIG_COUNT, 0) - 1;
            if (left <= 0)
            {
                left = RaiseOreStage(entity);
            }

            entity.SetIntProperty(GoodsProperty.DIG_COUNT, Math.Max(0, left));
            entity.SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            entity.SetBooleanProperty(GoodsProperty.COUNTDOWN_AUTO_CYCLE, true);
            ReleaseWorker(entity);
            Dispatch(EventIdDef.GoodsDigOnceCompleted, entity);
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// The ore's drops were claimed.
        /// </summary>
        public void ReceiveOreReward(GoodsEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            if (entity.DropItems != null && !entity.DropItems.IsEmpty())
            {
                DropGoods(entity.Location, entity.DropItems, entity);
            }

            if (entity.GetIntProperty(GoodsProperty.DIG_COUNT, 0) <= 0 &&
                (entity.DropItems == null || entity.DropItems.IsEmpty()))
            {
                Dispatch(EventIdDef.GoodsDigAllCompleted, entity);
                DestroyCurrentEntityAndCreateNextGoods(entity);
                return;
            }

            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        private static List<GoodsDropItem> GetOreDropItems(GoodsEntity entity)
        {
            var config = GetConfig(entity);
            if (config == null)
            {
                return new List<GoodsDropItem>();
            }

            if (!string.IsNullOrEmpty(config.HarvestDrop))
            {
                return DropUtils.GetDropRewardItems(config.HarvestDrop);
            }

            return config.TreasureReward > 0
                ? DropUtils.GetDropRewardItems(config.TreasureReward)
                : new List<GoodsDropItem>();
        }

        /// <summary>
        /// Moves the ore to its next stage, or the first stage of its next star, and returns the
        /// digs of the new stage; 0 when it was the last one.
        /// </summary>
        private static int RaiseOreStage(GoodsEntity entity)
        {
            var goodsId = GetGoodsId(entity);
            var star = Math.Max(1, entity.GetIntProperty(GoodsProperty.STAR, 1));
            var stage = Math.Max(1, entity.GetIntProperty(GoodsProperty.LEVEL, 1));
            var maxStage = GoodsUtils.GetMineralCurrentLevelMaxStage(goodsId, star);
            if (maxStage != null && stage < maxStage.Starstage)
            {
                stage++;
            }
            else if (star < GoodsUtils.GetMineralMaxLevel(goodsId))
            {
                star++;
                stage = 1;
            }
            else
            {
                return 0;
            }

            entity.UpdateMineralProperty(star, stage);
            var record = GoodsUtils.GetMineralStarRecode(goodsId, star, stage);
            return record?.MiningTimes ?? 0;
        }

        #endregion

        #region 作物

        /// <summary>
        /// A crop has ripened: its harvest drop waits on it to be claimed.
        /// </summary>
        public void CropRiping(GoodsEntity entity)
        {
            if (entity == null || (entity.DropItems != null && !entity.DropItems.IsEmpty()))
            {
                return;
            }

            var harvestDrop = entity.GetStringProperty(GoodsProperty.HARVEST_DROP, "");
            if (string.IsNullOrEmpty(harvestDrop))
            {
                return;
            }

            entity.SetGoodsDrop(DropUtils.GetDropRewardItems(harvestDrop));
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        /// <summary>
        /// A ripe crop was harvested: its harvest exp is paid and it grows again, unless it has been
        /// harvested as often as it can be, when it goes (or becomes what follows it).
        /// </summary>
        public void CropRipingCollection(GoodsEntity entity)
        {
            if (entity == null || (entity.DropItems != null && !entity.DropItems.IsEmpty()))
            {
                return;
            }

            var harvested = entity.GetIntProperty(GoodsProperty.HARVESTED_TIMES, 0) + 1;
            entity.SetIntProperty(GoodsProperty.HARVESTED_TIMES, harvested);
            var exp = entity.GetIntProperty(GoodsProperty.HARVEST_EXP, 0);
            if (exp > 0 && _sceneModule.CurrentScene != null)
            {
                _sceneModule.AddSceneResources(ResourceType.Exp, exp);
                var effect = new ResourceAddEventContext(0);
                GoodsUtils.GetResourcesAddEffectContext(ref effect, entity.EntityId, exp: exp);
                Dispatch(EventIdDef.ResourceAddEffect, effect);
            }

            Dispatch(EventIdDef.GoodsHarvest, entity);
            var times = entity.GetIntProperty(GoodsProperty.HARVEST_TIMES, 0);
            if (times > 0 && harvested >= times)
            {
                Dispatch(EventIdDef.GoodsHarvestFinished, entity);
                DestroyCurrentEntityAndCreateNextGoods(entity);
                return;
            }

            var config = GetConfig(entity);
            if (config != null)
            {
                entity.SetIntProperty(GoodsProperty.MATURITY_TIME, config.HarvestTime);
            }

            entity.SetLongProperty(GoodsProperty.MATURITY_START_TIME, GetServerStamp());
            Dispatch(EventIdDef.SingleGoodsViewUpdate, entity.EntityId);
        }

        #endregion
    }
}
