/*
 * Builds and exposes the runtime state of one placed goods object on a tile grid.
 * InitializeProperties looks up the goods config record by id and copies config and saved context
 * values into the entity's typed property store. It then runs per-type steps (work countdown, crop
 * ripeness, tree felling drops, mineral stars, exhibition) that read those properties back, so
 * their order matters. Pending drops live in DropItems and ExchangeDropItems. The Export methods
 * turn properties back into Clientproto messages, and several status checks compare a stored start
 * time plus a duration against the game server timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Common.Resource;
using Game.Constant;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using UnityEngine;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.ResourcesConf;
using static Hotfix.Common.Constant.EntityDef;

namespace Hotfix.Game.Entities
{
    public partial class GoodsEntity : EntityBase
    {
        /// <summary>
        /// Shared by every GoodsEntity. SetStartIndex and GetStartIndex move and read its current
        /// id, and InitializeProperties takes that id when the saved item carries no positive
        /// index.
        /// </summary>
        private static readonly IdGeneratorUL IndexGenerator = new IdGeneratorUL();
        private ulong _goodsIndex;
        public ulong GoodsIndex => _goodsIndex;
        /// <summary>
        /// The entity id is the goods index, so two entities given the same index report the same
        /// EntityId.
        /// </summary>
        public override ulong EntityId => _goodsIndex;
        /// <summary>
        /// Locked and Unactivated make Interactive, Movable, Removable and CanSell return false.
        /// </summary>
        public GoodsState State;
        public Vector2Int Location;

        public Vector2 TileCenter => TilesUtils.GetTileCenter(Location);
        public Vector2 TileOrigin => TilesUtils.GetTileOrigin(Location);
        /// <summary>
        /// Goods still waiting to drop. While it is non-empty, Mergeable is false, tree felling is
        /// not recomputed and mine status reads Going.
        /// </summary>
        public GoodsDrop DropItems;
        /// <summary>
        /// Assigned only when the config has an ExChange drop string; a non-null value by itself
        /// lets CanSell return true.
        /// </summary>
        public GoodsDrop ExchangeDropItems;
        public string ExchangeResourceRewards;


        public void SetGoodsDrop(IEnumerable<GoodsDropItem> items)
        {
            DropItems = new GoodsDrop(items);
        }

        public static void SetStartIndex(ulong index)
        {
            IndexGenerator.SetCurrentId(index);
        }

        public static ulong GetStartIndex()
        {
            return IndexGenerator.GetCurrentId();
        }

        public override EntityType GetEntityType()
        {
            return EntityType.Goods;
        }

        /// <summary>
        /// Returns false when the context is not a GoodsEntityContext or the goods id has no config
        /// record. Otherwise it returns UpdateProperties' result, or true when the context has no
        /// saved item data.
        /// </summary>
        protected override bool InitializeProperties(object context)
        {
            if (context is not GoodsEntityContext ctx)
            {
                return false;
            }

            var config = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader()
                .GetRecord<GoodsConf_Goods_Record>(GoodsConf_Goods_Record.IndexDef.Id, ctx.GoodsId);
            if (config == null)
            {
                return false;
            }

            Location = ctx.Location;
            // Saved drop ids are restored before the type steps below, because CropsToMature may
            // replace them and UpdateResourcesTreeProperty skips felling while they are non-empty.
            SetDropItems(ctx);
            SetIntProperty(GoodsProperty.ID, ctx.GoodsId);
            SetStringProperty(GoodsProperty.CLASS, config.Class);
            SetStringProperty(GoodsProperty.PREFAB, config.Prefab);
            SetIntProperty(GoodsProperty.PREFAB_TYPE, config.PrefabType);
            SetStringProperty(GoodsProperty.NAME, config.Name);
            SetIntProperty(GoodsProperty.NEXT_ID, config.Nextid);
            SetStringProperty(GoodsProperty.RESOURCE, config.Resource);
            SetIntProperty(GoodsProperty.EXP, config.Exp);
            SetIntProperty(GoodsProperty.MONEY, config.Money);
            SetIntProperty(GoodsProperty.GOODS_TYPE, config.GoodType);
            // Int config flags become booleans with different tests: Compoes must equal 1,
            // CanMove, Remove and WorkerFree must be positive, and ClickTips may be any nonzero
            // value.
            SetBooleanProperty(GoodsProperty.MERGEABLE, config.Compoes == 1);
            SetIntProperty(GoodsProperty.SIZE, config.Size);
            SetStringProperty(GoodsProperty.GROUND, config.Ground);
            SetStringProperty(GoodsProperty.DECORATION, config.Decoration);
            // Writes the countdown start, length and auto-cycle flag. UpdateResourcesTreeProperty
            // and UpdateBuildMineralProperty read these back later, so this call has to stay ahead
            // of them.
            SetGoodsWorkData(ctx, config);
            SetBooleanProperty(GoodsProperty.MOVABLE, config.CanMove > 0);
            SetBooleanProperty(GoodsProperty.REMOVABLE, config.Remove > 0);
            SetIntProperty(GoodsProperty.FELLING_TIME, config.FellingTimes);
            SetIntProperty(GoodsProperty.REMOVE_ID, config.RemoveId);
            SetIntProperty(GoodsProperty.DIG_COUNT, ctx.DigCount);
            SetStringProperty(GoodsProperty.GOOD_RESOURCE, config.GoodResource);
            SetStringProperty(GoodsProperty.HARVEST_GOODS, config.HarvestGoods);
            SetStringProperty(GoodsProperty.HARVEST_DROP, config.HarvestDrop);
            // MATURITY_TIME and MATURITY_START_TIME must be stored before the crop ripeness check
            // that follows, since it reads them from the property store rather than from the
            // context.
            SetIntProperty(GoodsProperty.MATURITY_TIME, ctx.MaturityTime);
            SetIntProperty(GoodsProperty.HARVEST_TIMES, config.HarvestTimes);
            SetIntProperty(GoodsProperty.HARVESTED_TIMES, ctx.HarvestTimes);
            SetLongProperty(GoodsProperty.MATURITY_START_TIME, ctx.MaturityStartTimes);
            SetStringProperty(GoodsProperty.GROWING_RESOURCE, config.GrowingResource);

            SetIntProperty(GoodsProperty.DIE_ENERGY, config.DieEnergy);
            SetStringProperty(GoodsProperty.DIE_SHOW, config.DieShow);
            SetIntProperty(GoodsProperty.DIE_DROP, config.DieDrop);
            SetIntProperty(GoodsProperty.DROP_TIME, config.DropTime);
            SetIntProperty(GoodsProperty.TREASURE_REWARD, config.TreasureReward);
            SetIntProperty(GoodsProperty.QUANTITY, config.Quantity);
            SetBooleanProperty(GoodsProperty.CLICK_TIPS, config.ClickTips != 0);
            SetIntProperty(GoodsProperty.HARVEST_EXP, config.HarvestExp);
            SetIntProperty(GoodsProperty.ACTIVITY, config.Activity);
            SetBooleanProperty(GoodsProperty.WORKER_FREE, config.WorkerFree > 0);

            SetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, ctx.CastleFoundationPalaceCount);
            SetIntProperty(GoodsProperty.CASTLE_LEVEL, ctx.CastleLevel);
            SetIntProperty(GoodsProperty.CASTLE_EXP, ctx.CastleExp);
            SetLongProperty(GoodsProperty.CASTLE_RECV_TIME, ctx.CastleRecvTime);
            SetIntProperty(GoodsProperty.CASTLE_PRODUCT_INTERVAL, ctx.CastProductInterval);
            SetLongProperty(GoodsProperty.LAST_MAINTAIN_TIME, ctx.LastMaintainTime);
            SetBooleanProperty(GoodsProperty.Artwork_autoDropped, ctx.autoDropped);
            SetIntProperty(GoodsProperty.EXHIBITION_HAS_REWARD, ctx.HasReward);

            //农作物成熟
            CropsToMature(config);
            // Craftsmen time is stored only for that type; for other goods ExportFastWorker reads
            // the default of 0.
            if (config.GoodType == (int)EmWorldItemTypes.Craftsmen)
            {
                SetIntProperty(GoodsProperty.CRAFTSMEN_TIME, ctx.CraftsmenTime);
            }

            // The exchange drop string is expanded into goods ids once here. An empty or missing
            // string leaves ExchangeDropItems null.
            if (!string.IsNullOrEmpty(config.ExChangeDrop))
            {
                ExchangeDropItems =
                    new GoodsDrop(DropUtils.GetDropRewardItems(config.ExChangeDrop));
            }

            if (!string.IsNullOrEmpty(config.ExChange))
            {
                ExchangeResourceRewards = config.ExChange;
            }

            // These four steps each return early unless GOODS_TYPE matches their own type, so for
            // a given goods at most one of the first three changes anything.
            UpdateResourcesTreeProperty();
            UpdateMineralProperty(ctx.OreStar, ctx.OreLevel);
            // needWorkTime is false here, so a saved build-mineral countdown above zero is kept
            // rather than reloaded from the building record.
            UpdateBuildMineralProperty(ctx.Star, ctx.Level, false);
            UpdateExhibition(ctx);
            var inited = true;
            var item = ctx.Data;
            if (item != null)
            {
                // A saved positive index wins. Otherwise the generator's CurrendId is taken, and
                // the same applies when no saved item exists.
                _goodsIndex = item.Index > 0 ? item.Index : IndexGenerator.CurrendId;
                inited = UpdateProperties(item);
            }
            else
            {
                _goodsIndex = IndexGenerator.CurrendId;
            }

            return inited;
        }

        /// <summary>
        /// Always returns true without reading the item, so InitializeProperties succeeds whenever
        /// it reaches this call.
        /// </summary>
        public bool UpdateProperties(Clientproto.Item context)
        {
            return true;
        }

        /// <summary>
        /// Goods types without a case keep start 0, the config MergeTime as length and auto-cycle
        /// true. Shop also leaves auto-cycle true. Production, Resources and BuildMineral
        /// auto-cycle only when the saved length is 0.
        /// </summary>
        private void SetGoodsWorkData(GoodsEntityContext ctx, GoodsConf_Goods_Record config)
        {
            long startTime = 0;
            int needTime = config.MergeTime;
            var autoCyclic = true;
            switch (config.GoodType)
            {
                case (int)EmWorldItemTypes.Production:
                    startTime = ctx.BuildingTime;
                    needTime = ctx.Interval;
                    autoCyclic = needTime == 0;
                    break;
                case (int)EmWorldItemTypes.Resources:
                    startTime = ctx.DigStartTime;
                    needTime = ctx.DigNeedTime;
                    autoCyclic = needTime == 0;
                    break;
                case (int)EmWorldItemTypes.BuildMineral:
                    startTime = ctx.DigStartTime;
                    needTime = ctx.DigNeedTime;
                    autoCyclic = needTime == 0;
                    break;
                case (int)EmWorldItemTypes.Mineral:
                    startTime = ctx.DigStartTime;
                    needTime = ctx.DigNeedTime;
                    // Mineral also auto-cycles when its dig is already over or was never started.
                    // With start 100 and length 50, server stamp 160 gives 150 <= 160, so true;
                    // stamp 120 gives false unless the length is 0.
                    autoCyclic =
                        startTime + needTime <=
                        Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp() ||
                        startTime <= 0 || needTime == 0;
                    break;
                case (int)EmWorldItemTypes.Shop:
                    // Without a saved building time, a shop's countdown starts at the current
                    // server stamp.
                    startTime = ctx.BuildingTime > 0
                        ? ctx.BuildingTime
                        : Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
                    needTime = ctx.Interval;
                    break;
            }

            SetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, startTime);
            SetIntProperty(GoodsProperty.COUNTDOWN_TIME, needTime);
            SetBooleanProperty(GoodsProperty.COUNTDOWN_AUTO_CYCLE, autoCyclic);
        }


        /// <summary>
        /// With no saved drop ids, DropItems keeps whatever value it had.
        /// </summary>
        private void SetDropItems(GoodsEntityContext ctx)
        {
            var goodIds = ctx.dropGoods;
            if (goodIds == null || goodIds.Count <= 0)
            {
                return;
            }

            var items = new List<GoodsDropItem>();
            foreach (var goodsId in goodIds)
            {
                var item = new GoodsDropItem(goodsId);
                items.Add(item);
            }

            SetGoodsDrop(items);
        }

        private void UpdateExhibition(GoodsEntityContext ctx)
        {
            SetIntProperty(GoodsProperty.EXHIBITION_LEVEL, ctx.ExhibitionLevel);
            SetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, ctx.ExhibitionLastRecvTime);
            SetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, ctx.ExhibitionInterval);
        }

        /// <summary>
        /// For crops only, DropItems is refilled from the harvest drop when the crop is ripe or no
        /// maturity start was saved. With start 1000 and maturity 300, stamp 1250 is below 1300 and
        /// returns early, while stamp 1300 fills the drops. Any drop ids restored by SetDropItems
        /// are replaced.
        /// </summary>
        private void CropsToMature(GoodsConf_Goods_Record config)
        {
            if (GetIntProperty(GoodsProperty.GOODS_TYPE, 0) != (int)EmWorldItemTypes.Crops)
            {
                return;
            }

            var lastStamp = GetLongProperty(GoodsProperty.MATURITY_START_TIME, 0);
            var currentStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var maturityTime = GetIntProperty(GoodsProperty.MATURITY_TIME, 0);
            var ripe = currentStamp >= lastStamp + maturityTime;
            if (lastStamp > 0 && !ripe)
            {
                return;
            }

            if (string.IsNullOrEmpty(config.HarvestDrop))
            {
                return;
            }

            // HarvestDrop is text parsed with invariant culture and truncated by the int cast, so
            // "12.7" becomes drop 12. A non-numeric string makes Convert throw a FormatException.
            var dropids = Convert.ToDouble(config.HarvestDrop, System.Globalization.CultureInfo.InvariantCulture);
            var items = DropUtils.GetDropRewardItems((int)dropids);
            SetGoodsDrop(items);
        }


        /// <summary>
        /// For Resources goods with no pending drops, this computes the felling drop once the dig
        /// countdown has finished. It does nothing when the countdown never started (start at or
        /// below 0) or is still running.
        /// </summary>
        private void UpdateResourcesTreeProperty()
        {
            if (GetIntProperty(GoodsProperty.GOODS_TYPE, 0) != (int)EmWorldItemTypes.Resources)
            {
                return;
            }

            if (DropItems != null && !DropItems.IsEmpty())
            {
                return;
            }

            var lastStamp = GetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            if (lastStamp <= 0)
            {
                return;
            }

            var needTime = GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            var currentStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if (currentStamp < lastStamp + needTime)
            {
                return;
            }

            var itemId = GetIntProperty(GoodsProperty.ID, 0);
            var maxFellingTimes = GetIntProperty(GoodsProperty.FELLING_TIME, 0);
            var digCount = GetIntProperty(GoodsProperty.DIG_COUNT, 0);
            // The felling round is min(max, max - digCount + 1). With max 3, digCount 1 gives 3,
            // digCount 3 gives 1, and digCount 0 gives min(3, 4) = 3, so the round never exceeds
            // max.
            var goodsIds = ConfigUtils.GetCurrentFellingDropIds(itemId, Math.Min(maxFellingTimes,
                maxFellingTimes - digCount + 1));
            var fellingItems = DropUtils.GetDropRewardItems(goodsIds);
            DropItems = new GoodsDrop(fellingItems);
            // An empty felling result at dig count 1 or lower marks the goods to be destroyed as
            // empty.
            if (DropItems.IsEmpty() && digCount <= 1)
            {
                SetBooleanProperty(GoodsProperty.DESTROY_EMPTY, true);
            }
        }

        /// <summary>
        /// For Mineral goods only, this stores star and level and then, if a matching star record
        /// exists, replaces the config FELLING_TIME with the record's mining times. A missing
        /// record keeps the config value.
        /// </summary>
        public void UpdateMineralProperty(int oreStar, int oreLevel)
        {
            var type = GetIntProperty(GoodsProperty.GOODS_TYPE, 0);
            if ((int)EmWorldItemTypes.Mineral != type)
            {
                return;
            }

            SetIntProperty(GoodsProperty.STAR, oreStar);
            SetIntProperty(GoodsProperty.LEVEL, oreLevel);
            var record = GoodsUtils.GetMineralStarRecode(GetIntProperty(GoodsProperty.ID, 0), oreStar, oreLevel);
            if (record == null)
            {
                return;
            }

            SetIntProperty(GoodsProperty.FELLING_TIME, record.MiningTimes);
        }

        /// <summary>
        /// For BuildMineral goods, star and stage are always stored. The countdown is reloaded from
        /// the building record when asked to, or when no positive countdown remains, and its start
        /// time is reset to 0. A missing record leaves the countdown as it was.
        /// </summary>
        public void UpdateBuildMineralProperty(int star, int stage, bool needWorkTime)
        {
            var type = GetIntProperty(GoodsProperty.GOODS_TYPE, 0);
            if ((int)EmWorldItemTypes.BuildMineral != type)
            {
                return;
            }

            SetIntProperty(GoodsProperty.STAR, star);
            SetIntProperty(GoodsProperty.LEVEL, stage);
            var goodid = GetIntProperty(GoodsProperty.ID, 0);
            var leftTime = GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            if (needWorkTime || leftTime <= 0)
            {
                var record = GoodsUtils.GetMineralBuildingRecord(goodid, star, stage);
                if (record == null)
                {
                    return;
                }

                SetIntProperty(GoodsProperty.COUNTDOWN_TIME, record.Time);
                SetIntProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            }
        }

        public bool Interactive()
        {
            return State != GoodsState.Locked && State != GoodsState.Unactivated;
        }

        public bool Movable()
        {
            if (!Interactive())
            {
                return false;
            }

            if (!GetBooleanProperty(GoodsProperty.MOVABLE, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pending drops block merging even when the config allows it. State is not checked here,
        /// unlike in Movable and Removable.
        /// </summary>
        public bool Mergeable()
        {
            if (DropItems != null && !DropItems.IsEmpty())
            {
                return false;
            }

            return GetBooleanProperty(GoodsProperty.MERGEABLE, false);
        }

        public bool Removable()
        {
            if (State == GoodsState.Locked || State == GoodsState.Unactivated)
            {
                return false;
            }

            return GetBooleanProperty(GoodsProperty.REMOVABLE, false);
        }

        /// <summary>
        /// Sellable when unlocked and either an exchange drop or an exchange resource string is
        /// set.
        /// </summary>
        public bool CanSell()
        {
            if (State == GoodsState.Locked || State == GoodsState.Unactivated)
            {
                return false;
            }

            return ExchangeDropItems != null || !string.IsNullOrEmpty(ExchangeResourceRewards);
        }

        /// <summary>
        /// Yields size × size tiles from Location, growing in +x then +y. Size 2 at (5,3) yields
        /// (5,3), (5,4), (6,3), (6,4). Size 0 or below yields nothing. Because it is an iterator,
        /// SIZE and Location are read when the result is enumerated, not when the method is called.
        /// </summary>
        public IEnumerable<Vector2Int> CalculateOccupiedPositions()
        {
            var startPos = Location;
            var size = GetIntProperty(GoodsProperty.SIZE, 0);
            for (var i = 0; i < size; i++)
            for (var j = 0; j < size; j++)
            {
                var pos = startPos + new Vector2Int(i, j);
                yield return pos;
            }
        }

        public Clientproto.ItemBuilding ExportItemBuilding()
        {
            var buildTime = GetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            var interval = GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            // Status is recomputed against the current server stamp on each export.
            var buildingState = GetBuildingState();
            var star = GetIntProperty(GoodsProperty.STAR, 0);
            var level = GetIntProperty(GoodsProperty.LEVEL, 0);
            return new Clientproto.ItemBuilding
            {
                BuildTime = buildTime,
                Interval = interval,
                Status = buildingState,
                Star = star,
                Level = level,
            };
        }

        /// <summary>
        /// Only Production and BuildMineral have a build state. No start time gives NoCompo.
        /// Otherwise, with start 500 and length 60, stamp 559 gives Building and stamp 560 gives
        /// Compo.
        /// </summary>
        private Clientproto.EmBuildingStatus GetBuildingState()
        {
            var goodsType = GetIntProperty(GoodsProperty.GOODS_TYPE, 0);
            if (goodsType != (int)EmWorldItemTypes.Production &&
                goodsType != (int)EmWorldItemTypes.BuildMineral)
            {
                return Clientproto.EmBuildingStatus.NoCompo;
            }

            var startTime = GetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            var haveTime = GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            if (startTime <= 0)
            {
                return Clientproto.EmBuildingStatus.NoCompo;
            }

            var curStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();

            if (curStamp >= startTime + haveTime)
            {
                return Clientproto.EmBuildingStatus.Compo;
            }

            return Clientproto.EmBuildingStatus.Building;
        }

        public Clientproto.ItemCastleFoundation ExportItemCastleFoundation()
        {
            var palaceNum = GetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT, 0);
            return new Clientproto.ItemCastleFoundation
            {
                Num = palaceNum,
            };
        }

        public Clientproto.ItemCastle ExportItemCastle()
        {
            // The castle stage defaults to 1, not 0, when the property is unset.
            var stage = GetIntProperty(GoodsProperty.CASTLE_LEVEL, 1);
            var recvTime = GetLongProperty(GoodsProperty.CASTLE_RECV_TIME, 0);
            var exp = GetIntProperty(GoodsProperty.CASTLE_EXP, 0);
            var interval = GetIntProperty(GoodsProperty.CASTLE_PRODUCT_INTERVAL, 0);
            return new Clientproto.ItemCastle
            {
                RecvTime = recvTime,
                Stage = stage,
                Exp = exp,
                Interval = interval,
            };
        }

        /// <summary>
        /// The maturity start time is sent as LastCollectTime and the maturity length as Interval.
        /// </summary>
        public Clientproto.ItemTree ExportItemTree()
        {
            var collectTimes = GetIntProperty(GoodsProperty.HARVESTED_TIMES, 0);
            var maturityStartTimes = GetLongProperty(GoodsProperty.MATURITY_START_TIME, 0);
            var maturityTime = GetIntProperty(GoodsProperty.MATURITY_TIME, 0);
            return new Clientproto.ItemTree
            {
                CollectTimes = collectTimes,
                LastCollectTime = maturityStartTimes,
                Interval = maturityTime
            };
        }

        public Clientproto.ItemFastWorker ExportFastWorker()
        {
            var seconds = GetIntProperty(GoodsProperty.CRAFTSMEN_TIME, 0);
            return new Clientproto.ItemFastWorker
            {
                Seconds = seconds
            };
        }

        public Clientproto.ItemMineResource ExportMinerResources()
        {
            return new Clientproto.ItemMineResource
            {
                Star = GetIntProperty(GoodsProperty.STAR, 0),
                Level = GetIntProperty(GoodsProperty.LEVEL, 0),
                DigCount = GetIntProperty(GoodsProperty.DIG_COUNT, 0),
                StartTime = GetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0),
                NeedTime = GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0),
                Status = GetMineResourcesStatus(),
            };
        }

        /// <summary>
        /// Only Resources and Mineral report a status. Pending drops come first and report Going
        /// even after the countdown has ended. Without drops, an unstarted countdown is Idle, a
        /// finished one is WaitCollect, and a running one is Going.
        /// </summary>
        private Clientproto.EmMineStatus GetMineResourcesStatus()
        {
            var goodsType = GetIntProperty(GoodsProperty.GOODS_TYPE, 0);
            if (goodsType != (int)EmWorldItemTypes.Resources &&
                goodsType != (int)EmWorldItemTypes.Mineral)
            {
                return Clientproto.EmMineStatus.None;
            }

            if (DropItems != null && !DropItems.IsEmpty())
            {
                return Clientproto.EmMineStatus.Going;
            }

            var startTime = GetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
            var haveTime = GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
            if (startTime <= 0)
            {
                return Clientproto.EmMineStatus.Idle;
            }

            var curStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();

            if (curStamp >= startTime + haveTime)
            {
                return Clientproto.EmMineStatus.WaitCollect;
            }

            return Clientproto.EmMineStatus.Going;
        }

        /// <summary>
        /// Returns a new empty list rather than null when there are no drops.
        /// </summary>
        public List<int> ExportGoodsDropItems()
        {
            if (DropItems == null || DropItems.IsEmpty())
            {
                return new List<int>();
            }

            return DropItems.GetGoodsDropIds();
        }

        public Clientproto.ItemExhibition ExportItemExhibition()
        {
            return new Clientproto.ItemExhibition
            {
                Interval = GetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, 0),
                RecvTime = GetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, 0),
                Level = GetIntProperty(GoodsProperty.EXHIBITION_LEVEL, 0),
                HasReward = GetIntProperty(GoodsProperty.EXHIBITION_HAS_REWARD, 0)
            };
        }

        public Clientproto.ItemArtwork ExportArtwork()
        {
            return new Clientproto.ItemArtwork
            {
                MaintainTime = GetLongProperty(GoodsProperty.LAST_MAINTAIN_TIME, 0)
            };
        }
    }
}
