/*
 * Registers guide actions from config once the scene with context 1 has been entered. Each action
 * row's Condition is parsed as "type_id", and type 1 turns it into a universal trigger that fires
 * when the given main task is obtained. When the trigger fires, a new goods entity is placed next
 * to the first existing goods with the row's drop goods id, without a view, and the player is
 * synced. A separate PlayAddGoodsAnimation handler then adds the view and plays the drop effect.
 * _uts stops the same row from registering twice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.Modules.Guide
{
    public class GuideActionModule:ModuleBase
    {
        /// <summary>
        /// Keyed by the row id; holds only the GetMainTask trigger, not the animation handler.
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _uts = new();

        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            // Unboxes the event context as int, so the context must be a boxed int; any other
            // scene value returns before anything is registered.
            if ((int)e.GetContext() != 1) return;
            RegisterActionTrigger();
        }
        
        private void RegisterActionTrigger()
        {
            var records = GuideUtils.GetGuideActionRecords();
            foreach (var record in records)
            {
                CreateGuideActionTrigger(record);
            }
        }

        private void CreateGuideActionTrigger(GuideConf_GuideOther_Record record)
        {
            // The condition must be exactly two underscore-separated parts, e.g. "1_1001" gives
            // turn-on type 1 and task id 1001; "1" or "1_2_3" logs a config error with the row id.
            var conditions = record.Condition.Split('_');
            if (conditions.Length != 2)
            {
                Logger.Error(LogTagDef.Config, "GuideAction Config Error,Action Id :{0}", record.Id);
                return;
            }

            // Non-numeric parts return silently, with no log.
            if (!int.TryParse(conditions[0], out var turnOnType) ||
                !int.TryParse(conditions[1], out var moduleConfId))
            {
                return;
            }
            
            switch (turnOnType)
            {
                case 1: CreateGetNewTaskTrigger(record.Id, moduleConfId);
                    break;
                // Any type other than 1 throws, which leaves RegisterActionTrigger and skips the
                // rows after this one.
                default: throw new ArgumentOutOfRangeException();
            }
        }
        
        
        /// <summary>
        /// The row's own id is passed as the action id, so each row registers its trigger once.
        /// </summary>
        public void CreateGetNewTaskTrigger(int actionId, int  taskId)
        {
            var utModule = GetModule<UniversalTriggerModule>();
            // A second call with the same row id adds neither trigger.
            if (_uts.ContainsKey(actionId))
            {
                return;
            }
            
            // Forget starts the spawn and sync without the trigger callback waiting for them.
            var ut1 = utModule.AddTrigger(TriggerTypeDef.GetMainTask,
                new UTAGetMainTask(taskId), (_) => { GuideActionAddNewGoods(actionId).Forget(); });
            utModule.AddTrigger(TriggerTypeDef.PlayAddGoodsAnimation, new UTAPlayAddGoodsAnimation(0), 
                new UTHFunctorAsync(async (trigger, _) => { await PlayAddGoodsAnimation(trigger); }, TriggerPriorityDef.Normal));
            _uts.Add(actionId, ut1);
        }  
        
        private async UniTask GuideActionAddNewGoods(int actionId)
        {
            var goodsModule = GetModule<GoodsModule>();
            var guideActionRecord = GuideUtils.GetGuideActionRecord(actionId);
            if (guideActionRecord == null) return;
            // CommonParam is read as a double under the invariant culture and then truncated, so
            // "1002.0" gives 1002 on any device locale.
            var newGoodsID = (int)Convert.ToDouble(guideActionRecord.CommonParam, CultureInfo.InvariantCulture);
            
            var goodsList =  goodsModule.FilterByGoodsId(guideActionRecord.DropGoodsId);
            // Nothing happens when no goods with the drop id exist; only the first match anchors
            // the spawn.
            if (goodsList.Count <= 0) return;
            if (goodsList[0] is not GoodsEntity goods) return;
            
            var t = TilesUtils.GetTileCenter(goods.Location);
            var findValidGrid = goodsModule.FindNearBySpace(t, out var location);
            // When FindNearBySpace finds no free grid near the anchor's tile center, nothing is
            // added.
            if (!findValidGrid) return;
            
            var newGoodsEID = goodsModule.AddSingleGoodsButNoView(newGoodsID, location);
            // The new entity id is broadcast so the view and animation can be created later, since
            // the entity was added without a view.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.PlayAddGoodsAnimation, newGoodsEID);
            await GetModule<PlayerSyncModule>().SyncImmediately();
        }

        public async UniTask PlayAddGoodsAnimation(IUniversalTrigger trigger)
        {
            // Anything other than UTRPlayAddGoodsAnimation is ignored, as is an id that no longer
            // resolves to a GoodsEntity.
            if (trigger.GetResult() is not UTRPlayAddGoodsAnimation result) return;
            var goodsEntity = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, result.EntityId) as GoodsEntity;
            if (goodsEntity == null) return;
            // Int property 201, default 0, is sent as the goods id of the drop effect.
            var getConfigID = goodsEntity.GetIntProperty(201, 0);
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            var unit = new List<ulong>()
            {
                goodsEntity.EntityId
            };
            eventDispatcher.DispatchEvent(EventIdDef.GoodsViewAdd, new GoodsViewAddContext(500, unit));
            
            var goodIDs = new List<int>(){ getConfigID };
            var goodLocations = new List<Vector2Int>() {goodsEntity.Location};
            // A one-item drop effect whose start and target are both the entity's own location.
            eventDispatcher.DispatchEvent(EventIdDef.DropGoodsEffect, new DropGoodsContext(0, goodsEntity.Location, goodIDs, goodLocations));

            // Keeps the handler pending for 1000 ms on the Update loop; the module's destroy token
            // cancels the wait.
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyToken());
        }
        
    }
}
