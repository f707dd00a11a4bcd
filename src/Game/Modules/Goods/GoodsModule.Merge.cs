using System;
using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Game.Scenes;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.BalloonPackage;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.Goods
{
    /// <summary>
    /// Dragging and merging. The goods movement on the board announces a drag with
    /// GoodsViewMovingBegin, every tile it crosses with GoodsViewMoving and the drop with
    /// GoodsViewMovingEnd (the same events the board scene uses for the view); the module previews
    /// the merge while dragging and applies the move, push or merge on the drop, then sends the view
    /// to the goods' final tile (SingleGoodsViewBePushed).
    /// </summary>
    public partial class GoodsModule
    {
        /// <summary>
        /// At least this many connected equal goods merge.
        /// </summary>
        private const int MergeMinCount = 3;

        /// <summary>
        /// Delay in milliseconds before the merged goods appear, while the sources fly in.
        /// </summary>
        private const int MergeAppearDelay = 200;

        /// <summary>
        /// Last tile each dragged goods was over; the drop happens there.
        /// </summary>
        private readonly Dictionary<ulong, Vector2Int> _dragLocations = new Dictionary<ulong, Vector2Int>();

        private bool _mergePreviewing;

        #region 拖拽

        [Event(EventIdDef.GoodsViewMovingBegin)]
        public void OnGoodsMovingBegin(IEvent e)
        {
            if (e.GetContext() is not GoodsViewMovingContext ctx)
            {
                return;
            }

            var entity = GetGoodsEntity(ctx.EntityId);
            if (entity == null)
            {
                return;
            }

            _dragLocations[entity.EntityId] = entity.Location;
            switch (GetGoodsType(entity))
            {
                case GoodsTypeDef.HeroExp:
                    Dispatch(EventIdDef.HeroOnDragExpGoods, entity.EntityId);
                    break;
                case GoodsTypeDef.CastleExp:
                    Dispatch(EventIdDef.CastleCanDevourOnDragBuilding, entity.EntityId);
                    break;
                default:
                    if (FilterCastleToDevouredGoods(entity.EntityId) != 0)
                    {
                        Dispatch(EventIdDef.CastleCanDevourOnDragBuilding, entity.EntityId);
                    }
                    break;
            }
        }

        [Event(EventIdDef.GoodsViewMoving)]
        public void OnGoodsMoving(IEvent e)
        {
            if (e.GetContext() is not GoodsViewMovingContext ctx)
            {
                return;
            }

            var entity = GetGoodsEntity(ctx.EntityId);
            if (entity == null)
            {
                return;
            }

            if (_dragLocations.TryGetValue(entity.EntityId, out var last) && last == ctx.MovingLocation &&
                _mergePreviewing)
            {
                return;
            }

            _dragLocations[entity.EntityId] = ctx.MovingLocation;
            EndMergePreview();
            if (!entity.Interactive() || !entity.Mergeable())
            {
                return;
            }

            var group = FindMergeGroup(entity, ctx.MovingLocation);
            if (group.Count < MergeMinCount)
            {
                return;
            }

            _mergePreviewing = true;
            Dispatch(EventIdDef.GoodsViewMergePreview, new GoodsViewMergePreviewContext(ctx.MovingLocation,
                group.Where(g => g.EntityId != entity.EntityId).Select(g => g.EntityId)));
        }

        [Event(EventIdDef.GoodsViewMovingEnd)]
        public void OnGoodsMovingEnd(IEvent e)
        {
            if (e.GetContext() is not ulong entityId)
            {
                return;
            }

            EndMergePreview();
            var entity = GetGoodsEntity(entityId);
            if (!_dragLocations.TryGetValue(entityId, out var location))
            {
                location = entity?.Location ?? Vector2Int.zero;
            }

            _dragLocations.Remove(entityId);
            if (entity == null)
            {
                return;
            }

            switch (GetGoodsType(entity))
            {
                case GoodsTypeDef.HeroExp:
                    Dispatch(EventIdDef.HeroOnDragExpCancel, entityId);
                    break;
                default:
                    Dispatch(EventIdDef.CastleCanDevourOnDragBuildingCancel, entityId);
                    break;
            }

            DropDraggedGoods(entity, location);
        }

        private void EndMergePreview()
        {
            if (!_mergePreviewing)
            {
                return;
            }

            _mergePreviewing = false;
            Dispatch(EventIdDef.GoodsViewMergePreviewEnd);
        }

        /// <summary>
        /// The drop of a dragged goods: fed to a hero or a castle when dropped on one, otherwise
        /// moved (pushing aside what stands there) and merged with its equals. A drop that is not
        /// allowed sends the goods back.
        /// </summary>
        private void DropDraggedGoods(GoodsEntity entity, Vector2Int location)
        {
            if (!entity.Movable() || !IsOnBoard(entity))
            {
                Dispatch(EventIdDef.SingleGoodsViewBePushed, entity.EntityId);
                return;
            }

            var target = GetGoodsEntity(GetGoodsByLocation(location));
            if (target != null && target.EntityId != entity.EntityId && target.Interactive())
            {
                if (GetGoodsType(entity) == GoodsTypeDef.HeroExp && GetGoodsType(target) == GoodsTypeDef.Character)
                {
                    Dispatch(EventIdDef.PotionMoveToHeroDevour, new DevouredMessage(target.EntityId, entity.EntityId));
                    return;
                }

                if (CanCastleDevour(entity, target))
                {
                    Dispatch(EventIdDef.BuildingMoveToCastleDevour, new DevouredMessage(target.EntityId, entity.EntityId));
                    return;
                }
            }

            var pushed = new List<ulong>();
            if (location != entity.Location && !MoveWithPush(entity, location, pushed))
            {
                Dispatch(EventIdDef.SingleGoodsViewBePushed, entity.EntityId);
                return;
            }

            if (pushed.Count > 0)
            {
                Dispatch(EventIdDef.GoodsViewBePushed, pushed);
            }

            if (entity.Interactive() && entity.Mergeable())
            {
                var group = FindMergeGroup(entity, entity.Location);
                if (group.Count >= MergeMinCount && Merge(group, entity.Location, entity))
                {
                    return;
                }
            }

            Dispatch(EventIdDef.SingleGoodsViewBePushed, entity.EntityId);
        }

        /// <summary>
        /// Moves a goods to location. Goods standing there are pushed: to the moved goods' old place
        /// when they fit there, else to the nearest free place. Nothing changes, and false is
        /// returned, when a cell is not an open block or a goods there cannot be pushed.
        /// </summary>
        private bool MoveWithPush(GoodsEntity entity, Vector2Int location, List<ulong> pushed)
        {
            var size = GetSize(entity);
            var occupants = new List<GoodsEntity>();
            for (var x = 0; x < size; x++)
            {
                for (var y = 0; y < size; y++)
                {
                    var cell = location + new Vector2Int(x, y);
                    if (!_blockModule.CanPlace(cell))
                    {
                        return false;
                    }

                    var occupantId = GetGoodsByLocation(cell);
                    if (occupantId == 0 || occupantId == entity.EntityId ||
                        occupants.Any(o => o.EntityId == occupantId))
                    {
                        continue;
                    }

                    var occupant = GetGoodsEntity(occupantId);
                    if (occupant == null || !occupant.Movable())
                    {
                        return false;
                    }

                    occupants.Add(occupant);
                }
            }

            var sceneId = _sceneModule.CurrentSceneId;
            var oldLocation = entity.Location;
            _goodsMap.Remove(oldLocation, size);
            foreach (var occupant in occupants)
            {
                _goodsMap.Remove(occupant.Location, GetSize(occupant));
            }

            _goodsMap.Add(sceneId, location, entity.EntityId, size);
            var moved = new List<(GoodsEntity goods, Vector2Int from)>();
            foreach (var occupant in occupants)
            {
                var occupantSize = GetSize(occupant);
                Vector2Int? place = null;
                if (IsPlaceable(oldLocation, occupantSize, occupant.EntityId, null))
                {
                    place = oldLocation;
                }
                else
                {
                    var spaces = FindNearestSpaces(location, occupantSize, 1, new HashSet<Vector2Int>());
                    if (spaces.Count > 0)
                    {
                        place = spaces[0];
                    }
                }

                if (place == null)
                {
                    // Undo: the pushed goods go back, then the moved one.
                    foreach (var (goods, from) in moved)
                    {
                        _goodsMap.Remove(goods.Location, GetSize(goods));
                        goods.Location = from;
                    }

                    _goodsMap.Remove(location, size);
                    foreach (var other in occupants)
                    {
                        _goodsMap.Add(sceneId, other.Location, other.EntityId, GetSize(other));
                    }

                    _goodsMap.Add(sceneId, oldLocation, entity.EntityId, size);
                    return false;
                }

                moved.Add((occupant, occupant.Location));
                occupant.Location = place.Value;
                _goodsMap.Add(sceneId, place.Value, occupant.EntityId, occupantSize);
                pushed.Add(occupant.EntityId);
            }

            entity.Location = location;
            return true;
        }

        #endregion

        #region 合成

        /// <summary>
        /// Merges the given goods at location, as the GM command does for a group it picked.
        /// </summary>
        public void GMMerge(Vector2Int location, GoodsEntity entity, List<GoodsEntity> goodsList)
        {
            if (goodsList == null || goodsList.Count < MergeMinCount)
            {
                return;
            }

            Merge(goodsList, location, entity);
        }

        /// <summary>
        /// The goods connected to the given one (sharing an edge, cell by cell) that have the same
        /// config id and can merge, the given one first, as if it stood at location.
        /// </summary>
        private List<GoodsEntity> FindMergeGroup(GoodsEntity entity, Vector2Int location)
        {
            var goodsId = GetGoodsId(entity);
            var size = GetSize(entity);
            var group = new List<GoodsEntity> { entity };
            var visited = new HashSet<ulong> { entity.EntityId };
            var frontier = new Queue<(Vector2Int location, int size)>();
            frontier.Enqueue((location, size));
            while (frontier.Count > 0)
            {
                var (origin, originSize) = frontier.Dequeue();
                foreach (var cell in GetNeighbourCells(origin, originSize))
                {
                    var id = GetGoodsByLocation(cell);
                    if (id == 0 || visited.Contains(id))
                    {
                        continue;
                    }

                    var other = GetGoodsEntity(id);
                    if (other == null || GetGoodsId(other) != goodsId || !other.Interactive() || !other.Mergeable())
                    {
                        continue;
                    }

                    // The dragged goods covers the cells it would leave, so it is not found twice.
                    visited.Add(id);
                    group.Add(other);
                    frontier.Enqueue((other.Location, GetSize(other)));
                }
            }

            return group;
        }

        private static IEnumerable<Vector2Int> GetNeighbourCells(Vector2Int location, int size)
        {
            for (var i = 0; i < size; i++)
            {
                yield return location + new Vector2Int(i, -1);
                yield return location + new Vector2Int(i, size);
                yield return location + new Vector2Int(-1, i);
                yield return location + new Vector2Int(size, i);
            }
        }

        /// <summary>
        /// Merges a group of equal goods into goods of their next id: every five give two, every
        /// three of the rest give one; the remainder stays. The first result takes location, the
        /// others the places of the consumed goods nearest to it. Returns false when nothing merged.
        /// </summary>
        private bool Merge(List<GoodsEntity> group, Vector2Int location, GoodsEntity anchor)
        {
            var first = anchor ?? group[0];
            var nextId = first.GetIntProperty(GoodsProperty.NEXT_ID, 0);
            var total = group.Count;
            var resultCount = total / 5 * 2 + total % 5 / 3;
            var consumeCount = total / 5 * 5 + total % 5 / 3 * 3;
            if (nextId <= 0 || resultCount <= 0 || GoodsUtils.GetGoodsConfig(nextId) == null)
            {
                return false;
            }

            var consumed = group
                .OrderBy(g => g.EntityId == first.EntityId ? 0 : 1)
                .ThenBy(g => (g.Location - location).sqrMagnitude)
                .Take(consumeCount)
                .ToList();
            foreach (var goods in consumed)
            {
                if (IsOnBoard(goods))
                {
                    _goodsMap.Remove(goods.Location, GetSize(goods));
                }
            }

            var resultSize = Math.Max(1, GoodsUtils.GetGoodsConfig(nextId).Size);
            var reserved = new HashSet<Vector2Int>();
            var places = new List<Vector2Int>();
            var candidates = new List<Vector2Int> { location };
            candidates.AddRange(consumed.Select(g => g.Location));
            foreach (var candidate in candidates)
            {
                if (places.Count >= resultCount)
                {
                    break;
                }

                if (IsPlaceable(candidate, resultSize, 0, reserved))
                {
                    places.Add(candidate);
                    Reserve(reserved, candidate, resultSize);
                }
            }

            if (places.Count < resultCount)
            {
                places.AddRange(FindNearestSpaces(location, resultSize, resultCount - places.Count, reserved));
            }

            var results = new List<GoodsEntity>();
            foreach (var place in places)
            {
                var result = CreateGoods(nextId, place, GoodsState.Normal);
                if (result != null)
                {
                    results.Add(result);
                }
            }

            var mergedContext = new GoodsMergedEventContext();
            mergedContext.FromEntities.AddRange(consumed.Select(g => g.EntityId));
            mergedContext.ToEntities.AddRange(results.Select(g => g.EntityId));

            var effectPosition = TilesUtils.GetTileOrigin(location);
            Dispatch(EventIdDef.GoodsViewMergeRemove,
                new GoodsViewRemoveContext(location, consumed.Select(g => g.EntityId)));
            Dispatch(EventIdDef.MergeDisappearEffect, new EffectViewEventContext(0, effectPosition));
            Dispatch(EventIdDef.GoodsViewAdd,
                new GoodsViewAddContext(MergeAppearDelay, results.Select(g => g.EntityId), true));
            Dispatch(EventIdDef.MergeAppearEffect, new EffectViewEventContext(MergeAppearDelay, effectPosition));
            if (total >= 5)
            {
                // The super-merge popup: Two for 5 goods at once, Three for 10, up to Five for 20.
                var superMergeType = (SuperMergeType)Math.Min(total / 5 + 1, (int)SuperMergeType.Five);
                Dispatch(EventIdDef.SuperMergeEffect, new SuperMergeContext(MergeAppearDelay, location, superMergeType));
            }

            GrantCreationRewards(results);
            AddMergeContestPoints(results);
            // The sources are still entities while the merge is announced, so listeners can read
            // what was merged; they go right after.
            Dispatch(EventIdDef.GoodsMerged, mergedContext);
            foreach (var goods in consumed)
            {
                RemoveGoodsEntity(goods, ViewRemoveMode.None, location);
            }

            foreach (var result in results)
            {
                AfterGoodsAdded(result, true);
                OnMergedInto(result);
            }

            if (GoodsUtils.GetGoodsConfig(nextId).BuyQuantity > 0)
            {
                // Goods that are sold are offered once more, in a balloon over the merge.
                GetModule<BalloonPackageModule>()?.AddPackageToScene(nextId, location);
            }

            GetModule<MergeTipsModule>()?.MergeCheck(total);
            return true;
        }

        /// <summary>
        /// A merged character joins the characters (and may take an order); a merged crop may
        /// change the crop product of the board.
        /// </summary>
        private void OnMergedInto(GoodsEntity result)
        {
            var goodsId = GetGoodsId(result);
            switch (GetGoodsType(result))
            {
                case GoodsTypeDef.Character:
                    GetModule<NpcModule>()?.AddNewNpcAndTryToPlaceOrder(result.EntityId, goodsId);
                    GetModule<MainTaskModule>()?.FinishHero(goodsId);
                    break;
                case GoodsTypeDef.FruitTrees:
                    OnCropMerged(result);
                    break;
            }
        }

        /// <summary>
        /// The event points merged goods are worth (their Activity) go to a running merge contest
        /// and rise from them.
        /// </summary>
        private void AddMergeContestPoints(List<GoodsEntity> results)
        {
            var activityModule = GetModule<ActivityModule>();
            if (activityModule == null)
            {
                return;
            }

            var context = new ResourceAddEventContext(0);
            foreach (var result in results)
            {
                activityModule.CreatResourceAddEventContexts(result, ref context);
            }

            activityModule.AddActivity(ActivityType.Compound,
                results.Sum(r => r.GetIntProperty(GoodsProperty.ACTIVITY, 0)), context);
        }

        #endregion
    }
}
