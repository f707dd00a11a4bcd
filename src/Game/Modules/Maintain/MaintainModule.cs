/*
 * Keeps a capped set of art goods flagged for maintenance, plus a point counter that pays out a
 * reward goods once it reaches a threshold. Point and item counts come from the vice island data
 * on scene load. Entering scene 2 clears the set, fills it and starts a refill timer, and entering
 * any other scene cancels that timer. The set is also refilled when goods are added or removed, an
 * item is gained or a goods is maintained, and each newly flagged entity is announced with
 * SingleGoodsViewUpdate.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Network;
using Game.Scenes;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using Object = System.Object;

namespace Hotfix.Game.Modules.Maintain
{
    public class MaintainModule : ModuleBase
    {
        /// <summary>
        /// Board cell whose goods is flagged ahead of random picks while guide group 11 is
        /// incomplete.
        /// </summary>
        private static readonly Vector2Int FixGrid = new Vector2Int(-8, -2);
        /// <summary>
        /// Upper bound on flagged entities, read once from config 1006 when the class is first
        /// used.
        /// </summary>
        private static readonly int MAXMAINTAINCOUNT = FunctionUtils.GetIntValue(1006);

        /// <summary>
        /// Ids of flagged entities; being a List, lookups are linear and entries keep insertion
        /// order.
        /// </summary>
        private readonly List<ulong> _currentMaintainEntities = new List<ulong>();

        private readonly IEventDispatcher _dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
        private GoodsModule _goodsModule;
        private BubbleModule _bubbleModule;
        private const int GroupId = 11;

        private Timer _timer;
        private GuideModule _guideModule;

        private int _maintainPoint;
        /// <summary>
        /// Number of flags that may be handed out; FilterMaintainGoods and FilterSpecialArtGoods
        /// stop adding once the set reaches it.
        /// </summary>
        private int _maintainItemNum;
        private int _maintainPointMax;

        protected override void OnActivate()
        {
            base.OnActivate();
            _goodsModule = GetModule<GoodsModule>();
            _bubbleModule = GetModule<BubbleModule>();
            _guideModule = GetModule<GuideModule>();
        }

        protected override void OnDeactivate()
        {
            StopTimer();
            base.OnDeactivate();
        }

        [Hotfix.Engine.Base.Components.Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            // Only the counters are restored here; the flagged set is rebuilt later in
            // OnAfterEnterScene.
            var ctx = e.GetContext() as LoadSceneContext;
            if (ctx == null)
            {
                return;
            }

            if (ctx.Data.ViceIsland == null)
            {
                return;
            }

            _maintainPoint = ctx.Data.ViceIsland.MaintainPoint;
            _maintainItemNum = ctx.Data.ViceIsland.MaintainItemNum;
        }

        [Hotfix.Engine.Base.Components.Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            // A context that is not an int, or any scene id other than 2, leaves the set and the
            // timer untouched.
            var sceneId = e.GetContext();
            if (sceneId is int)
            {
                var toId = (int)sceneId;
                if (toId != 2)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            _currentMaintainEntities.Clear();
            FilterMaintainGoods();
            StartTimer();
        }
        
        [Hotfix.Engine.Base.Components.Event(EventIdDef.BeforeEnterScene)]
        public void OnBeforeEnterScene(IEvent e)
        {
            var sceneId = e.GetContext();
            int toId;
            if (sceneId is int)
            {
                toId = (int)sceneId;
            }
            else
            {
                return;
            }
            // Moving to another scene cancels the refill timer; the set is cleared for any int
            // scene id, including 2, where OnAfterEnterScene then rebuilds it.
            if (toId != 2)
            {
                _timer?.Cancel();
            }
            _currentMaintainEntities.Clear();
        }

        public int GetMaintainPoint()
        {
            return _maintainPoint;
        }

        public int GetMaintainItemNum()
        {
            return _maintainItemNum;
        }

        public int GetMaintainPointMax()
        {
            return _maintainPointMax;
        }

        public void ResetPointMax(bool isGuideComplete = false)
        {
            // Before guide group 11 is complete the threshold is 2, afterwards config 1001;
            // passing true forces the config value, as OnReceiveScoreReward does.
            _maintainPointMax = _guideModule.GuideGroupIsComplete(GroupId) || isGuideComplete 
                ? FunctionUtils.GetIntValue(1001) 
                : 2;
        }
        
        public void AddMaintainItem(GoodsEntity goodsEntity)
        {
            // Only goods whose property 208 equals 26 count; each adds one allowed flag and
            // triggers a refill.
            var star = goodsEntity.GetIntProperty(208, 0);
            if (star != 26)
            {
                return;
            }

            _maintainItemNum++;
            FilterMaintainGoods();
        }

        public bool EntityIsMaintain(ulong entityId)
        {
            foreach (var t in _currentMaintainEntities)
            {
                if (entityId == t)
                {
                    return true;
                }
            }

            return false;
        }
        
        private void FilterMaintainGoods()
        {
            // Fills the set up to the smallest of _maintainItemNum, MAXMAINTAINCOUNT and the art
            // goods count, trying the fixed cell first. Example: 3 items, 1 already flagged, a cap
            // of 5 and 10 art goods leads to two more random picks.
            FilterSpecialArtGoods();
            
            var artGoods = _goodsModule.FilterAllArtGoods();
            if (artGoods == null || artGoods.Count <= 0)
            {
                return;
            }

            if (artGoods.Count <= _currentMaintainEntities.Count)
            {
                return;
            }
            
            if (MAXMAINTAINCOUNT - _currentMaintainEntities.Count <= 0)
            {
                return;
            }

            // i is a copy of _maintainItemNum and never changes, so the loop runs until one of the
            // count conditions fails; a pick that is already flagged is simply retried.
            for (var i = _maintainItemNum; i - _currentMaintainEntities.Count > 0 
                    && _currentMaintainEntities.Count < MAXMAINTAINCOUNT
                    && _currentMaintainEntities.Count < artGoods.Count;)
            {
                var index = RandomUtils.Range(0, artGoods.Count);
                
                if (EntityIsMaintain(artGoods[index].EntityId))
                {
                    continue;
                }
                
                _currentMaintainEntities.Add(artGoods[index].EntityId);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SingleGoodsViewUpdate, artGoods[index].EntityId);
            }
        }

        private void FilterSpecialArtGoods()
        {
            var guideModule = GetModule<GuideModule>();
            // Once the guide group is complete, the fixed cell gets no special treatment.
            if (guideModule.GuideGroupIsComplete(GroupId))
            {
                return;
            }
            if (_maintainItemNum - _currentMaintainEntities.Count <= 0)
            {
                return;
            }
            var gridId = _goodsModule.GetGoodsByLocation(FixGrid);
            var artGoods = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, gridId);
            if (artGoods == null)
            {
                return;
            }

            // Only a goods whose property 208 equals 25 qualifies at the fixed cell.
            var star = artGoods.GetIntProperty(208, 0);
            if (star != 25)
            {
                return;
            }

            if (EntityIsMaintain(gridId))
            {
                return;
            }
            
            _currentMaintainEntities.Add(gridId);    
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SingleGoodsViewUpdate, gridId);
        }

        public void RemoveMaintainGoods(ulong entityId)
        {
            _currentMaintainEntities.Remove(entityId);
        }

        public void ArtGoodsMaintenance(ulong entityId)
        {
            // Spends one item, adds config 1005 points, unflags the entity and refills from the
            // items that remain.
            _maintainItemNum--;
            var point = FunctionUtils.GetIntValue(1005);
            _maintainPoint += point;
            RemoveMaintainGoods(entityId);
            FilterMaintainGoods();
        }

        private void StartTimer()
        {
            // The earlier timer is cancelled first so that only one refill timer is registered.
            _timer?.Cancel();
            _timer = Timer.Register(5, UpdateTimer);
        }

        private void UpdateTimer()
        {
            // No refill is attempted once the cap is reached.
            if (_currentMaintainEntities.Count >= MAXMAINTAINCOUNT)
            {
                return;
            }
            FilterMaintainGoods();
        }

        private void StopTimer()
        {
            _timer?.Cancel();
            _timer = null;
        }
        
        public void OnGoodsEntityRemoved(List<ulong> list)
        {
            // Null or empty lists do nothing; otherwise every removed id still in the set is
            // unflagged, then a single refill runs.
            if (list == null || list.Count <= 0)
            {
                return;
            }
            
            foreach (var t in list)
            {
                var index = _currentMaintainEntities.IndexOf(t);
                if (index >= 0)
                {
                    _currentMaintainEntities.RemoveAt(index);
                }
            }
            FilterMaintainGoods();
        }

        public void OnNewGoodsEntityAdd()
        {
            // New goods can raise the art goods count above the flagged count, so a refill is
            // tried.
            FilterMaintainGoods();
        }

        public bool OnReceiveScoreReward(Vector2Int start)
        {
            // Example: 7 points with a threshold of 5 pays out and leaves 2; below the threshold
            // nothing changes and false is returned.
            if (_maintainPoint < _maintainPointMax)
            {
                return false;
            }

            var rewardId = FunctionUtils.GetIntValue(1002);
            // The reward is placed next to start if a free cell is found, and the camera moves
            // there only while guide group 11 is incomplete; with no free cell it appears as a
            // bubble at the screen center instead.
            if (CreateRewardGoods(rewardId, start, out var targetPos))
            {
                if (!_guideModule.GuideGroupIsComplete(GroupId))
                {
                    _dispatcher.DispatchEvent(EventIdDef.MoveCameraLookTiles, targetPos);
                }
            }
            else
            {
                _bubbleModule.CreateBubbleToScene(new List<int> { rewardId }, Hotfix.Common.Constant.UIDef.UILevel.GetLocalPositionByScreenCenter("Object"));
            }

            // Clamped at 0, then the threshold is reset as if the guide were complete.
            _maintainPoint = Mathf.Max(0, _maintainPoint - _maintainPointMax);
            ResetPointMax(true);
            return true;
        }

        private bool CreateRewardGoods(int rewardId, Vector2Int start, out Vector2Int targetPos)
        {
            // On failure no goods is added and targetPos holds whatever FindNearBySpace set.
            if (!_goodsModule.FindNearBySpace(start, out targetPos))
            {
                return false;
            }

            _goodsModule.AddSingleGoods(rewardId, targetPos, false, 0, true);
            _dispatcher.DispatchEvent(EventIdDef.DropGoodsEffect, new DropGoodsContext(0, start, new int[] { rewardId }, new[] { targetPos }));
            return true;
        }
    }
}
