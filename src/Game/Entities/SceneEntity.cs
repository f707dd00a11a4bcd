/*
 * Keeps one scene's server state as entity properties, along with its list of workers. A Worker
 * mirrors a server worker. An Expire of zero or less means the worker never expires. ItemIndex is
 * the goods entity it is working on, with 0 meaning none. UpdateProperties rewrites every scene
 * property and rebuilds the worker list from the server, dropping workers that have already
 * expired. A worker counts as free when it has not expired and its goods job has finished. The
 * WorkerCount property is rewritten after each change to the list made here. All time checks use
 * the game server stamp from HotfixApp's network manager.
 */
using Clientproto;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hotfix.Game.Entities
{
    public class Worker
    {
        /// <summary>
        /// An Id above 0 marks a valid worker.
        /// </summary>
        public int Id;
        public long Expire; // 有过期时间的，表示他是临时买的
        public ulong ItemIndex; // 物品实体ID
        
        public Worker(Clientproto.Worker worker)
        {
            Id = worker.Id;
            Expire = worker.Expire;
            ItemIndex = worker.ItemId;
        }

        public void CopyFrom(Worker other)
        {
            if (this == other)
            {
                return;
            }

            Id = other.Id;
            Expire = other.Expire;
            ItemIndex = other.ItemIndex;
        }

        public bool IsValid()
        {
            return Id > 0;
        }

        /// <summary>
        /// A worker counts as expired once the server stamp reaches Expire, including the stamp
        /// being exactly equal to it.
        /// </summary>
        public bool IsExpire()
        {
            if (Expire <= 0)
            {
                return false;
            }

            var networkManager = HotfixApp.Instance().GetNetworkManager();
            var stamp        = networkManager.GetGameServerStamp();
            return Expire <= stamp;
        }

        /// <summary>
        /// A worker is free when it has no item, when the goods entity can no longer be found, or
        /// when the drop job has ended. With start 1000 and need 300, the worker is free at stamp
        /// 1300 and busy at 1299.
        /// </summary>
        public bool WorkerIsFree()
        {
            if (ItemIndex <= 0)
            {
                return true;
            }

            var goods = HotfixApp.Instance().GetEntityManager().GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, ItemIndex);
            if (goods == null)
            {
                return true;
            }

            var networkManager = HotfixApp.Instance().GetNetworkManager();
            var stamp        = networkManager.GetGameServerStamp();
            var needTime     = goods.GetIntProperty(GoodsEntity.PropertyKeyDef.DropNeedTime);
            var startTime    = goods.GetLongProperty(GoodsEntity.PropertyKeyDef.DropStartTime);
            var finishTime   = startTime + needTime;
            return finishTime <= stamp;
        }
    }

    public class SceneEntity : EntityBase
    {
        private readonly List<Worker> _workers = new List<Worker>();
        private int _workerId;

        public int SceneId => GetIntProperty(SceneKeyTypeDef.SceneId);

        public override EntityDef.EntityType GetEntityType()
        {
            return EntityDef.EntityType.Scene;
        }

        /// <summary>
        /// Ids continue from the counter seeded by the server's WorkerIndex, so an index of 4 gives
        /// the new worker id 5. ItemId 0 makes the new worker free straight away.
        /// </summary>
        public Worker AddWorker(long expireTime)
        {
            _workerId++;
            var worker = new Worker(new Clientproto.Worker{ Id = _workerId, Expire = expireTime, ItemId = 0});
            _workers.Add(worker);
            SetIntProperty(SceneKeyTypeDef.WorkerCount, _workers.Count);
            return worker;
        }

        /// <summary>
        /// Only the first worker with a positive Expire is changed. Returns false when every worker
        /// is permanent.
        /// </summary>
        public bool SetWorkerExpireTime(long expireTime)
        {
            foreach (var worker in _workers)
            {
                if (worker.Expire > 0)
                {
                    worker.Expire = expireTime;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Delegates to UpdateProperties, which always returns true.
        /// </summary>
        protected override bool InitializeProperties(object context)
        {
            var sce = context as SceneEntityContext;
            return UpdateProperties(sce.ActivityId, sce.Data);
        }

        public bool UpdateProperties(int activityId, Scene ctx)
        {
            SetIntProperty(SceneKeyTypeDef.SceneId, ctx.SceneId);
            SetIntProperty(SceneKeyTypeDef.Level, ctx.Level);
            SetIntProperty(SceneKeyTypeDef.Exp, ctx.Exp);
            SetIntProperty(SceneKeyTypeDef.Star, ctx.Stars);
            
            SetIntProperty(SceneKeyTypeDef.ReTicketLow, ctx.TicketLow);
            SetIntProperty(SceneKeyTypeDef.ReTicketMiddle, ctx.TicketMiddle);
            SetIntProperty(SceneKeyTypeDef.ReTicketHigh, ctx.TicketHigh);
            SetIntProperty(SceneKeyTypeDef.ActivityId, activityId);
            InitPhysicalValue(ctx);
            UpdateWorkers(ctx.WorkerList, ctx.WorkerIndex);
            SetIntProperty(SceneKeyTypeDef.WorkerCount, _workers.Count);
            SetLongProperty(SceneKeyTypeDef.UnlimitActionStartTime, ctx.UnlimitActionStartTime);
            SetIntProperty(SceneKeyTypeDef.UnlimitActionConitnueTime, ctx.UnlimitActionConitnueTime);
            return true;
        }

        /** 计算行动力的状态 */
        public void InitPhysicalValue(Scene ctx)
        {
            // Trace: with interval 300, LastRecoverTime 1000, now 1950, Action 3 and max 10,
            // floor(950 / 300) = 3 points are recovered. Power becomes 6 and the start time
            // becomes 1900, so the leftover 50 seconds count toward the next point. If the result
            // exceeds the max it is capped, but the start time still advances by every interval
            // counted. Scenes with id 4 or above use the second interval key.
            var maxActionPoint = LevelUtils.GetPowerMax(ctx.SceneId, ctx.Level);
            var networkManager = HotfixApp.Instance().GetNetworkManager();
            var nowTime = networkManager.GetGameServerStamp();
            if (ctx.Action >= maxActionPoint)
            {
                // 直接到上限，不判断后续时间。
                SetLongProperty(SceneKeyTypeDef.PowerStartTime, nowTime);
                // At or above the max, the server value is kept unchanged, even when it is above
                // the max, and recovery is treated as starting now.
                SetIntProperty(SceneKeyTypeDef.Power, ctx.Action);
            }else{
                var powerInterval = FunctionUtils.GetIntValue(FunctionKeyDef.LittlePowerTime);
                if (ctx.SceneId >= 4)
                {
                    powerInterval = FunctionUtils.GetIntValue(FunctionKeyDef.LittlePowerTime2);
                }
                var intervalTime = (int)Math.Floor((nowTime - ctx.LastRecoverTime) / (float)powerInterval);
                var newActionPoint = ctx.Action + intervalTime;
                newActionPoint = Math.Min(newActionPoint, maxActionPoint);
                SetIntProperty(SceneKeyTypeDef.Power, newActionPoint);
                var finalActionTime = ctx.LastRecoverTime + intervalTime * powerInterval;
                SetLongProperty(SceneKeyTypeDef.PowerStartTime, finalActionTime);
            }
        }

        /// <summary>
        /// Workers that have already expired are dropped on load. Permanent workers and workers
        /// that expire later are kept.
        /// </summary>
        private void UpdateWorkers(IEnumerable<Clientproto.Worker> workers, int workerIndex)
        {
            _workerId = workerIndex;
            var networkManager = HotfixApp.Instance().GetNetworkManager();
            var stamp        = networkManager.GetGameServerStamp();
            _workers.Clear();
            foreach (var worker in workers)
            {
                if (worker.Expire <= 0 || worker.Expire > stamp)
                {
                    _workers.Add(new Worker(worker));
                }
            }
        }

        /// <summary>
        /// Returns the first free worker in list order, or null when none is free.
        /// </summary>
        public Worker GetFreeWorker()
        {
            foreach (var worker in _workers)
            {
                if (!worker.IsExpire() && worker.WorkerIsFree())
                {
                    return worker;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies into every worker whose id matches, not just the first one.
        /// </summary>
        public void UpdateWorker(Worker w)
        {
            foreach (var t in _workers)
            {
                if (t.Id == w.Id)
                {
                    t.CopyFrom(w);
                }
            }
        }

        public int GetFreeWorkCount()
        {
            var count = 0;
            
            foreach (var worker in _workers)
            {
                if (!worker.IsExpire() && worker.WorkerIsFree())
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Clears the first worker assigned to this entity. An expired worker is kept while it is
        /// busy, so it is removed here once its job ends.
        /// </summary>
        public void WorkerCompleted(ulong entityId)
        {
            for (var i = 0; i < _workers.Count; i++)
            {
                var worker = _workers[i];
                if (worker.ItemIndex == entityId)
                {
                    worker.ItemIndex = 0;
                    if (worker.IsExpire())
                    {
                        _workers.Remove(worker);
                        SetIntProperty(SceneKeyTypeDef.WorkerCount, _workers.Count);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Removes workers that are both expired and free. Decrementing i after a removal keeps the
        /// loop from skipping the next worker. WorkerCount is rewritten even when nothing was
        /// removed.
        /// </summary>
        public void CheckExpireWorker()
        {
            for (var i = 0; i < _workers.Count; i++)
            {
                var worker = _workers[i];
                if (!worker.WorkerIsFree() || !worker.IsExpire())
                {
                    continue;
                }

                _workers.Remove(worker);
                i--;
            }
            SetIntProperty(SceneKeyTypeDef.WorkerCount, _workers.Count);
        }

        /// <summary>
        /// Reports the expiry of the first worker with a positive Expire.
        /// </summary>
        public bool ContainsBuyWorker(out long expire)
        {
            foreach (var worker in _workers)
            {
                if (worker.Expire > 0)
                {
                    expire = worker.Expire;
                    return true;
                }
            }

            expire = 0;
            return false;
        }

        /// <summary>
        /// Returns the live list. Changes made to it by a caller do not update WorkerCount.
        /// </summary>
        public List<Worker> GetWorkers()
        {
            return _workers;
        }

        public int GetWorkerIndex()
        {
            return _workerId;
        }

        /// <summary>
        /// Recomputes the power cap from the current scene id and level properties on each call.
        /// </summary>
        public int GetCurrentPowerMax()
        {
            var sceneId = GetIntProperty(SceneKeyTypeDef.SceneId);
            var level = GetIntProperty(SceneKeyTypeDef.Level);
            var powerMax = LevelUtils.GetPowerMax(sceneId, level);
            return powerMax;
        }
    }
    
    public class SceneEntityContext
    {
        public readonly int ActivityId;
        public readonly Scene Data;
        public SceneEntityContext(int activityId,Scene data)
        {
            ActivityId = activityId;
            Data = data;
        }
    }
}
