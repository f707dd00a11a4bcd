/*
 * Tracks which NPC characters exist, both as Goods entity ids and as sorted npc ids, and decides
 * which of them may take an order. A character is free once it holds no order id and a cooldown
 * has passed since CharacterOrderRecv stamped it with server time. CharacterIsFree and
 * TryToPlaceOrder measure that same cooldown against FunctionUtils.GetIntValue(20).
 * RandomSelectCharacter picks among the free characters. SearchCurrentMergeCharacter walks the Npc
 * config by Order to find the first character not yet present.
 */
using System.Collections.Generic;
using System.Linq;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using vFrame.Core;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.ResourcesConf;

namespace Hotfix.Game.Modules.Npc
{
    public class NpcModule : ModuleBase
    {
        private OrderModule _orderModule;
        private HeroModule _heroModule;
        private MainTaskModule _mainTaskModule;
        private SceneModule _sceneModule;

        /// <summary>
        /// Entity ids in the order they were added; duplicates are not filtered.
        /// </summary>
        private readonly List<ulong> _npcEntityIds = new List<ulong>();
        /// <summary>
        /// AddNewNpcId keeps this list sorted ascending, so indexes follow npc id rather than
        /// unlock order.
        /// </summary>
        private readonly List<int> _npcIds = new List<int>();

        protected override void OnActivate()
        {
            base.OnActivate();
            _orderModule = GetModule<OrderModule>();
            _heroModule = GetModule<HeroModule>();
            _mainTaskModule = GetModule<MainTaskModule>();
            _sceneModule = GetModule<SceneModule>();
        }

        public int GetNpcCount()
        {
            return _npcIds.Count;
        }

        public int GetNpcIdByIndex(int index)
        {
            // An index past the end returns -1, but a negative index still reaches the List
            // indexer, which throws.
            if (index >= _npcIds.Count)
            {
                return -1;
            }

            return _npcIds[index];
        }

        public void SetNpcOrderId(int orderId, ulong entityId)
        {
            var entityManager = HotfixApp.Instance().GetEntityManager();
            // Only a registered entity id gets the order id; an unknown id is ignored.
            foreach (var id in _npcEntityIds)
            {
                if (id == entityId)
                {
                    entityManager.GetEntity(EntityDef.EntityType.Goods, id)
                        .SetIntProperty(GoodsEntity.PropertyDef.GoodsOrderId, orderId);
                }
            }
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var context = e.GetContext() as LoadSceneContext;
            if (!context.FirstLoad)
            {
                return;
            }

            var sceneData = context.Data;
            if (sceneData.SceneId != 1)
            {
                return;
            }

            LoadScene();
        }

        public void LoadScene()
        {
        }

        public void AddNewNpc(ulong entityId, int npcId)
        {
            _npcEntityIds.Add(entityId);
            AddNewNpcId(npcId);
        }

        public void AddNewNpcAndTryToPlaceOrder(ulong entityId, int npcId)
        {
            _heroModule.GetHeroEntity(npcId);

            _npcEntityIds.Add(entityId);
            AddNewNpcId(npcId);

            // The newcomer is registered first, so it can take the order the merge opens.
            _orderModule.OnMergeCharacter();

            // NpcGet is dispatched after the order attempt and carries the npc id.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.NpcGet, npcId);
        }

        private void AddNewNpcId(int npcId)
        {
            _npcIds.Add(npcId);
            // Sorting on every add keeps GetNpcIdByIndex in ascending id order.
            _npcIds.Sort();
        }

        public bool IsNpcUnlock(int npcId)
        {
            return _npcIds.Any(id => id == npcId);
        }

        public List<ulong> GetFreeCharacter()
        {
            var list = new List<ulong>();
            foreach (var entityId in _npcEntityIds)
            {
                if (CharacterIsFree(entityId))
                {
                    list.Add(entityId);
                }
            }

            return list;
        }

        public List<ulong> GetAllNpcEntityIds()
        {
            // Returns the module's own list, so a caller that modifies it changes which characters
            // the module tracks.
            return _npcEntityIds;
        }

        private bool IsCompleteCookingTask(ulong entityId)
        {
            var entity = HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, entityId);
            if (entity == null)
            {
                return false;
            }

            var goodsId = entity.GetIntProperty(GoodsEntity.PropertyDef.GoodsId);
            // Maps the character's goods id to its cooking task through OrderUtils, then asks the
            // main task module whether that task is done.
            var cookingTaskId = OrderUtils.GetNpcCookingTask(goodsId);
            return _mainTaskModule.TaskIsComplete(cookingTaskId);
        }

        public ulong RandomSelectCharacter()
        {
            var characterList = GetFreeCharacter();
            // 0 means "no character" and is returned when none is free.
            if (characterList.Count <= 0)
            {
                return 0;
            }

            var randomIndex = RandomUtils.Range(0, characterList.Count);
            // An index equal to the count is logged as an error and treated as no pick.
            if (randomIndex >= characterList.Count)
            {
                Logger.Error(LogTagDef.View, "选取人物时随机错误");
                return 0;
            }

            return characterList[randomIndex];
        }

        public void CharacterOrderRecv(ulong characterEId)
        {
            var entity = HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, characterEId);
            if (!(entity is GoodsEntity))
            {
                return;
            }

            // 设置这个角色的订单ID为-1
            entity.SetIntProperty(GoodsEntity.PropertyDef.GoodsOrderId, -1);
            // This stamp starts the cooldown that CharacterIsFree and TryToPlaceOrder measure.
            var nowStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // 并记录当前时间戳
            entity.SetLongProperty(GoodsEntity.PropertyDef.GoodsWaitOrderTime, nowStamp);
        }

        private bool CharacterIsFree(ulong characterEid)
        {
            var goodsEntity = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, characterEid);
            // An id that does not resolve to a GoodsEntity counts as not free.
            if (!(goodsEntity is GoodsEntity characterEntity))
            {
                return false;
            }

            var goodsId = goodsEntity.GetIntProperty(GoodsEntity.PropertyDef.GoodsId);
            // 如果是蛋糕师，且当前地图小于3，且尚未完成的首次烹饪的任务，则为不可用
            if (goodsId == GoodsDef.NpcCakeId && _sceneModule.CurrentLevel < 3 &&
                !IsCompleteCookingTask(characterEid))
            {
                return false;
            }

            // A missing order id reads as -1, so a character that was never given an order counts
            // as having none; values of 0 and up mean busy.
            var orderId = characterEntity.GetIntProperty(
                GoodsEntity.PropertyDef.GoodsOrderId, -1);
            if (orderId >= 0)
            {
                return false;
            }

            var waitTime = characterEntity.GetLongProperty(GoodsEntity.PropertyDef.GoodsWaitOrderTime);
            var nowTimeStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Example: stamped at 1000, now 1015, required 20 gives 15 < 20, so the character is
            // still busy; at 1020 it is free.
            return nowTimeStamp - waitTime >= FunctionUtils.GetIntValue(20);
        }

        /// <summary>
        /// A character that delivered its order takes the next one once its wait is over.
        /// </summary>
        [Event((EventIdDef)UIEventIdDef.ChangeSongerData)]
        public void OnOrderDelivered(IEvent e)
        {
            // The event context is unboxed as the character's entity id, and Forget lets the wait
            // run without blocking the handler.
            TryToPlaceOrder((ulong)e.GetContext()).Forget();
        }

        public async UniTask TryToPlaceOrder(ulong entityId)
        {
            var refreshStamp = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, entityId)
                .GetLongProperty(GoodsEntity.PropertyDef.GoodsWaitOrderTime);
            var nowStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            var needTime = FunctionUtils.GetIntValue(20);
            // If the cooldown has already passed, the attempt happens at once.
            if (nowStamp - refreshStamp >= needTime)
            {
                _orderModule.FreeCharacterTryToPlace();
                return;
            }

            // Example: stamped at 100, now 110, need 20 gives a wait of 100 + 20 - 110 = 10. The
            // delay below is 10 × 1000 = 10000 ms, so the stamp difference is treated as seconds.
            var waitTime = refreshStamp + needTime - nowStamp;
            // 计算等待时间后再尝试下单
            Logger.Warning(LogTagDef.View, "{0}毫秒后NPC将尝试下单", (int) waitTime * 1000);
            // Destroying the module cancels the delay, so FreeCharacterTryToPlace is not reached
            // after teardown.
            var destroyToken = GetDestroyToken();
            await UniTask.Delay((int) waitTime * 1000, false,
                PlayerLoopTiming.Update, destroyToken);

            // The attempt covers free characters in general, not only this entity.
            _orderModule.FreeCharacterTryToPlace();
        }

        /// <summary>
        /// Returns the Npc value of the lowest-Order config record whose value no registered entity
        /// carries as its GoodsId, or 0 when all are present. Example: with Orders 1, 2 and 3,
        /// where the Order 1 character already exists, it gives Order 2's Npc. List.Sort is not
        /// stable, so records that share an Order have no fixed precedence.
        /// </summary>
        public int SearchCurrentMergeCharacter()
        {
            var configReader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
            var rancCfgList = new List<ResourcesConf_Npc_Record>();
            configReader.TraverseAllRecord<ResourcesConf_Npc_Record>(s => { rancCfgList.Add(s); });

            rancCfgList.Sort((a, b) => a.Order.CompareTo(b.Order));
            for (var i = 0; i < rancCfgList.Count; i++)
            {
                if (!SceneContainerCharacter(rancCfgList[i].Npc))
                {
                    return rancCfgList[i].Npc;
                }
            }

            return 0;
        }

        private bool SceneContainerCharacter(int goodsId)
        {
            var entityManager = HotfixApp.Instance().GetEntityManager();
            foreach (var entityId in _npcEntityIds)
            {
                var entity = entityManager.GetEntity(EntityDef.EntityType.Goods, entityId);

                var gId = entity.GetIntProperty(GoodsEntity.PropertyDef.GoodsId);
                // The config's Npc value is compared directly with the entity's GoodsId.
                if (gId == goodsId)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
