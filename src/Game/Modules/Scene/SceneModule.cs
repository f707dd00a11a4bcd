/*
 * Keeps the active scene entity and every per-scene counter in step with the server and the game's
 * event system. EnterScene and GetSceneInfo request scene data; LoadScene creates or refreshes the
 * matching SceneEntity, restarts the recovery timer and announces the load. Resources are added
 * through ExecuteAddResources, which writes the entity property at once and may dispatch
 * SCENE_RESOURCE_ADDED later, while SubtractionResources checks and deducts immediately. Every
 * loaded scene's power refills on a one-second timer, and a second timer watches the
 * unlimited-power window of the current scene; both timers are cancelled on deactivation.
 */
using System.Linq;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Network;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Entity;
using Hotfix.Engine.Module;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Player;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Worker = Hotfix.Game.Entities.Worker;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// Module that other modules reach through GetModule; it reads every stored value straight from
    /// the SceneEntity properties rather than caching them.
    /// </summary>
    public class SceneModule: ModuleBase
    {
        /// <summary>
        /// Set only by SetCurrentScene; it can be null, in which case every Current* accessor below
        /// returns 0.
        /// </summary>
        public SceneEntity CurrentScene { get; private set; }

        public int CurrentSceneId => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.SceneId) ?? 0;
        public int CurrentExp => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.Exp) ?? 0;
        public int CurrentKey => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.Key) ?? 0;
        public int CurrentLevel => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.CurrentLevel) ?? 0;
        public int CurrentWorker => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.WorkerCount) ?? 0;
        public int CurrentPower => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.Power) ?? 0;
        public int CurrentTicketLow => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.TicketLow) ?? 0;
        public int CurrentTicketMiddle => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.TicketMiddle) ?? 0;
        public int CurrentTicketHigh => CurrentScene?.GetIntProperty(EntityProperty.SceneDef.TicketHigh) ?? 0;
        public long LastPowerRecoverTime => CurrentScene?.GetLongProperty(EntityProperty.SceneDef.LastRecoverTime) ?? 0;

        /// <summary>
        /// The expiry is the window's start stamp plus its length in seconds. It is compared
        /// against GetGameServerStamp, so both must use the same unit. With no scene it is 0, which
        /// counts as already expired.
        /// </summary>
        public long UnlimitedPowerExpireTime =>
            CurrentScene == null
                ? 0
                : (CurrentScene.GetLongProperty(EntityProperty.SceneDef.UnlimitedPowerStartTime) +
                   CurrentScene.GetIntProperty(EntityProperty.SceneDef.UnlimitedPowerSec));
        /// <summary>
        /// Fetched once when the module is constructed; it supplies the server clock used for all
        /// recovery and expiry checks.
        /// </summary>
        private readonly INetworkManager _network = HotfixApp.Instance().GetNetworkManager();
        /// <summary>
        /// Periodic power-recovery timer, replaced by each ActiveRecoverTimer call.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Timer that watches for the end of the unlimited-power window; it exists only while the
        /// window is open.
        /// </summary>
        private Timer _unlimitedTimer;
        private PlayerModule _playerModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            // Cached here because level-up rewards in AddExp credit some resources to the player
            // module.
            _playerModule = GetModule<PlayerModule>();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Both timers are cancelled so no tick fires against a deactivated module.
            _timer?.Cancel();
            _unlimitedTimer?.Cancel();
        }

        #region scene

        public void SetCurrentScene(int sceneId)
        {
            // Selecting the scene that is already current does nothing, so its unlimited-power
            // timer is not restarted.
            if (sceneId == CurrentSceneId) return;
            // If no entity with this id is loaded, CurrentScene becomes null and every accessor
            // reads 0.
            var currentScene = GetScene(sceneId);
            CurrentScene = currentScene;

            // Re-evaluates the unlimited-power timer for the newly selected scene; with a null
            // scene the expiry is 0, so no timer is started.
            StartUnlimitedTimer();
        }

        /// <summary>
        /// 查询Scene
        /// </summary>
        public SceneEntity GetScene(int sceneId)
        {
            // Linear lookup by the SceneId property among all Scene-type entities; returns null
            // when none matches.
            return HotfixApp.Instance().GetEntityManager().GetEntity<SceneEntity>(
                EntityType.Scene,
                entity => entity.GetIntProperty(EntityProperty.SceneDef.SceneId) == sceneId);
        }

        /// <summary>
        /// 销毁Scene
        /// </summary>
        public void DestroyScene(int sceneId)
        {
            var scene = GetScene(sceneId);
            // Unknown ids are ignored, so destroying a scene twice is harmless.
            if (scene == null) return;
            HotfixApp.Instance().GetEntityManager().DestroyEntity(scene);
        }

        #endregion

        #region 场景数据更新

        /// <summary>
        /// 加载Scene Entity
        /// </summary>
        private void LoadScene(bool enterGame, Clientproto.Scene data)
        {
            // Records whether this load built a new entity; listeners receive it through
            // LoadSceneContext.
            var create = false;

            var entityMgr = HotfixApp.Instance().GetEntityManager();
            var scene = GetScene(data.SceneId);
            
            // The first load of a scene creates the entity from the server payload; later loads
            // overwrite the existing entity's properties in place, so references held elsewhere
            // stay valid.
            if (scene == null)
            {
                var context = new SceneEntityContext(data.ActId, data);
                entityMgr.CreateEntity<SceneEntity>(context);
                create = true;
            }
            else
            {
                scene.UpdateProperties(data.ActId, data);
            }

            // Restarts the one-second recovery timer on every load, so scenes loaded later are
            // picked up by the next tick.
            ActiveRecoverTimer();

            // One context object is shared by all five load events below, which are dispatched in
            // this fixed order so scene listeners run before block, area, goods and earnings
            // listeners.
            var loadModel = new LoadSceneContext(create, enterGame, data);
            var eventDispatcher = GameApp.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent(GameEvent.SCENE_HAS_LOADED, loadModel);
            eventDispatcher.DispatchEvent(GameEvent.BLOCK_HAS_LOADED, loadModel);
            eventDispatcher.DispatchEvent(GameEvent.AREA_HAS_LOADED,loadModel);
            eventDispatcher.DispatchEvent(GameEvent.GOODS_HAS_LOADED,loadModel);
            eventDispatcher.DispatchEvent(GameEvent.EARN_MODULE_HAS_LOADED,loadModel);
        }

        #endregion

        #region 队伍调度相关

        /// <summary>
        /// 添加劳工
        /// </summary>
        /// <param name="expireTime">劳工的过期时间戳</param>
        /// <returns>添加的劳工</returns>
        public Worker AddWorker(long expireTime)
        {
            // Requires CurrentScene to be set. The event reports a delta of 1 and the scene's
            // worker count read after the entity has added the worker.
            var worker = CurrentScene.AddWorker(expireTime);
            var resEvent = new ResourceAddedEventContext
            {
                ResourceType = ResourceType.Worker, DeltaValue = 1,
                NewValue = CurrentScene.GetIntProperty(EntityProperty.SceneDef.WorkerCount)
            };
            GameApp.Instance().GetEventDispatcher()
                .DispatchEvent(GameEvent.SCENE_RESOURCE_ADDED, resEvent);
            return worker;
        }

        /// <summary>
        /// 更新劳工过期时间
        /// </summary>
        public bool SetWorkerExpireTime(long expireTime)
        {
            // Nothing is dispatched when the entity rejects the update. On success the event
            // carries a delta of 0, so listeners refresh the displayed count without treating it
            // as a gain.
            if (!CurrentScene.SetWorkerExpireTime(expireTime)) return false;
            var resEvent = new ResourceAddedEventContext
            {
                ResourceType = ResourceType.Worker, DeltaValue = 0,
                NewValue = CurrentScene.GetIntProperty(EntityProperty.SceneDef.WorkerCount)
            };
            GameApp.Instance().GetEventDispatcher()
                .DispatchEvent(GameEvent.SCENE_RESOURCE_ADDED, resEvent);
            return true;
        }

        /// <summary>
        /// delegate method when goods drag to FreeAssignment whip
        /// </summary>
        public bool UseWorker(ulong goodsIndex)
        {
            // When every worker is busy, the method returns false and changes nothing.
            var freeWorker = CurrentScene.GetFreeWorker();
            if (freeWorker == null) return false;
            // Binds the worker to the goods item before writing it back, so the countdown event
            // receives a worker that already carries its assignment.
            freeWorker.ItemIndex = goodsIndex;
            CurrentScene.UpdateWorker(freeWorker);
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            dispatcher.DispatchEvent(GameEvent.WORKER_HAS_CHANGED);
            dispatcher.DispatchEvent(GameEvent.START_WORKER_COUNTDOWN, freeWorker);

            return true;
        }

        #endregion

        #region http request

        public async UniTask<Response> EnterScene(int sceneId)
        {
            var req = new C2S_EnterScene
            {
                SceneId = sceneId
            };

            // On a failed response, the method returns it untouched and no local state changes.
            var response = await SendHttpRequest<C2S_EnterScene, S2C_EnterScene>(ID.EnterSceneReq, req);
            if (!response.Ok)
            {
                return response;
            }

            var rsp = response.Data as S2C_EnterScene;
            var eventDispatcher = GameApp.Instance().GetEventDispatcher();
            // The goods index counter is seeded from the server before any load event fires, so
            // goods created by listeners continue from the server's index.
            GoodsEntity.SetStartIndex(rsp.ItemIndex);
            var context = new EnterGameContext(rsp);
            eventDispatcher.DispatchEvent(GameEvent.BEGIN_ENTER_GAME_HTTP_REQUEST, context);

            // Order matters: BEGIN event, ad manager init, LoadScene with enterGame true, then END
            // event, so END listeners see the scene entity already loaded.
            HotfixApp.Instance().GetAdManager().Init();
            LoadScene(true, rsp.Scene);
            eventDispatcher.DispatchEvent(GameEvent.END_ENTER_GAME_HTTP_REQUESET, context);
            return response;
        }

        public async UniTask<Response> GetSceneInfo(int sceneId)
        {
            var req = new C2S_GetSceneInfo
            {
                SceneId = sceneId
            };
            // Same request pattern as EnterScene, but the load is flagged as not entering the
            // game, and no enter-game events or ad initialisation happen.
            var response = await SendHttpRequest<C2S_GetSceneInfo, S2C_GetSceneInfo>(ID.GetSceneInfoReq, req);
            if (!response.Ok)
            {
                return response;
            }

            var rsp = response.Data as S2C_GetSceneInfo;
            LoadScene(false, rsp.Scene);

            return response;
        }

        #endregion

        #region 经验相关(is update level)

        /// <summary>
        /// Returns (applied, expBefore, expAfter); applied is false only when the scene is already
        /// at its maximum level. Example: level 2, exp 80, expMax 100, adding 150 gives sum 230;
        /// the loop subtracts 100 twice to reach level 4 with 30 left, looking up the next expMax
        /// after each level gained.
        /// </summary>
        private (bool, int, int) AddExp(int exp, SceneEntity entity)
        {
            var sceneId = entity.SceneId;
            var currentLevel = entity.GetIntProperty(EntityProperty.SceneDef.CurrentLevel);
            var currentExp = entity.GetIntProperty(EntityProperty.SceneDef.Exp);
            var levelMax = LevelUtils.GetLevelMax(sceneId);
            var expMax = LevelUtils.GetExpMax(sceneId, currentLevel);

            // At max level the exp is left unchanged and the tuple reports the same value twice.
            if (currentLevel >= levelMax) return (false, currentExp, currentExp);
            var upgrade = false;
            var sum = currentExp.Plus(exp);
            while (sum >= expMax)
            {
                sum -= expMax;
                currentLevel++;
                upgrade = true;
                // Once the cap is reached the loop stops, and any remaining sum is stored as exp
                // even if it exceeds that level's expMax.
                if (currentLevel >= levelMax)
                {
                    break;
                }

                expMax = LevelUtils.GetExpMax(sceneId, currentLevel);
            }

            entity.SetIntProperty(EntityProperty.SceneDef.Exp, sum);

            // 如果升级,计算奖励,并重置部分属性
            if (upgrade)
            {
                // The old level is read before the new level is written, so the reward lookup and
                // the upgrade event get the full from-to range even when several levels are gained
                // at once.
                var from = entity.GetIntProperty(EntityProperty.SceneDef.CurrentLevel);
                entity.SetIntProperty(EntityProperty.SceneDef.CurrentLevel, currentLevel);
                var reward = LevelUtils.GetUpgradeReward(sceneId, currentLevel, from);
                if (reward.Count > 0)
                {
                    foreach (var pair in reward)
                    {
                        var item = pair.Key;
                        var value = pair.Value;
                        switch (item)
                        {
                            // Coin and diamond rewards go to the player module, stamina rewards go
                            // to the scene, and other reward types are ignored here.
                            case ResourceType.WeakSpeed:
                            case ResourceType.StrongSpeed:
                                // Player resources are added with a zero delay and the last flag
                                // false.
                                _playerModule.AddPlayerResources(item, value, 0, false);
                                break;
                            case ResourceType.Power:
                                // Power rewards go to this same entity with sendEvent false, so no
                                // SCENE_RESOURCE_ADDED event is raised for them.
                                ExecuteAddResources(item, value, 0, entity, false).Forget();
                                break;
                        }
                    }
                }

                // 添加进入新关卡的事件记录
                HotfixApp.Instance().GetModuleManager().GetModule<EventLogModule>().LogProgressLevel(currentLevel);
                // The payload is a tuple of (sceneId, newLevel, oldLevel).
                GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.SCENE_HAS_UPGRADE, (sceneId, currentLevel, from));
                GetModule<EventLogModule>().SubmitUserInfo(false);

            }

            // 最后一个元素是升级后剩余的exp
            return (true, currentExp, sum);
        }

        #endregion
        
        /// <summary>
        /// All state changes happen synchronously before the first await; only the
        /// SCENE_RESOURCE_ADDED event is delayed, by delayTime milliseconds. The delay is bound to
        /// the module's destroy token, so the event is skipped when that token cancels. Callers
        /// fire and forget it.
        /// </summary>
        private async UniTaskVoid ExecuteAddResources(ResourceType resourceType, int resourcesCount, int delayTime = 0
            ,SceneEntity entity = null, bool sendEvent = true)
        {
            // Zero or negative amounts are logged and ignored, so this path never subtracts.
            if (resourcesCount <= 0)
            {
                Logger.Warning(LogTagDef.View,"Scene Resources Add Fail,AddCount is 0,ResourcesType:{0} ResourcesCount:{1}",resourceType,resourcesCount);
                return;
            }
            int curr = 0;
            // An explicit entity lets recovery and level-up rewards target scenes other than the
            // current one.
            var scene = entity ?? CurrentScene;
            switch (resourceType)
            {
                case ResourceType.Exp:
                    // For exp the reported new value is the exp remaining after any level-ups, not
                    // a running total.
                    curr = AddExp(resourcesCount, scene).Item3;
                    break;
                case ResourceType.Power:
                {
                    var currPower = scene.GetIntProperty(EntityProperty.SceneDef.Power);
                    var value = currPower.Plus(resourcesCount);
                    curr = value;
                    scene.SetIntProperty(EntityProperty.SceneDef.Power, curr);
                    break;
                }
                case ResourceType.Worker:
                {
                    var count = scene.GetIntProperty(EntityProperty.SceneDef.WorkerCount);
                    var value = count.Plus(resourcesCount);
                    curr = value;
                    scene.SetIntProperty(EntityProperty.SceneDef.WorkerCount, curr);
                    break;
                }
                case ResourceType.Key:
                {
                    var key = scene.GetIntProperty(EntityProperty.SceneDef.Key);
                    var value = key.Plus(resourcesCount);
                    curr = value;
                    scene.SetIntProperty(EntityProperty.SceneDef.Key, curr);
                    // Key changes raise an extra dedicated event immediately, separate from the
                    // delayed resource event.
                    GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.SCENE_KEY_HAS_CHANGED);
                    break;
                }
                case ResourceType.TicketLow:
                {
                    var count = scene.GetIntProperty(EntityProperty.SceneDef.TicketLow);
                    var value = count.Plus(resourcesCount);
                    curr = value;
                    scene.SetIntProperty(EntityProperty.SceneDef.TicketLow, curr);
                    break;
                }
                case ResourceType.TicketMiddle:
                {
                    var count = scene.GetIntProperty(EntityProperty.SceneDef.TicketMiddle);
                    var value = count.Plus(resourcesCount);
                    curr = value;
                    scene.SetIntProperty(EntityProperty.SceneDef.TicketMiddle, curr);
                    break;
                }
                case ResourceType.TicketHigh:
                {
                    var count = scene.GetIntProperty(EntityProperty.SceneDef.TicketHigh);
                    var value = count.Plus(resourcesCount);
                    curr = value;
                    scene.SetIntProperty(EntityProperty.SceneDef.TicketHigh, curr);
                    break;
                }
                default:
                    // Unhandled resource types return without changing anything or dispatching an
                    // event.
                    return;
            }

            if (!sendEvent) return;
                
            // With delayTime 0 the event still waits for the next Update tick rather than firing
            // inline.
            await UniTask.Delay(delayTime, false, PlayerLoopTiming.Update, GetDestroyToken());
            var eventArgs = new ResourceAddedEventContext
            {
                ResourceType = resourceType, NewValue = curr, DeltaValue = resourcesCount
            };
            GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.SCENE_RESOURCE_ADDED, eventArgs);
        }
        
        /// <summary>
        /// 添加场景内资源
        /// </summary>
        public void AddSceneResources(ResourceType resType, int resCount,int delayTime = 0,SceneEntity entity = null
            ,bool sendEvent = true)
        {
            // Only zero is filtered here; negative counts reach ExecuteAddResources, which logs a
            // warning and drops them.
            if (resCount == 0) return;
            ExecuteAddResources(resType, resCount, delayTime,entity,sendEvent).Forget();
        }

        /// <summary>
        /// Convenience overload for the current scene. Each positive amount starts its own
        /// independent add with the same delay, so exp, power, worker and key events may arrive as
        /// separate dispatches.
        /// </summary>
        public void AddSceneResources(int exp = 0, int power = 0,
            int worker = 0, int key = 0, int delayTime = 0)
        {
            if (exp > 0)
            {
                ExecuteAddResources(ResourceType.Exp, exp, delayTime).Forget();
            }

            if (power > 0)
            {
                ExecuteAddResources(ResourceType.Power, power, delayTime).Forget();
            }

            if (worker > 0)
            {
                ExecuteAddResources(ResourceType.Worker, worker, delayTime).Forget();
            }

            if (key > 0)
            {
                ExecuteAddResources(ResourceType.Key, key, delayTime).Forget();
            }
        }

        /// <summary>
        /// 扣除指定类型的资源,数量不足时返回false
        /// </summary>
        public bool SubtractionResources(ResourceType resourceType, int resourcesCount)
        {
            // Stays 0 when power is skipped during an unlimited window, so the consumed event then
            // reports NewValue 0.
            var subtractionCount = 0;
            switch (resourceType)
            {
                case ResourceType.Exp:
                    // Each case fails without changing anything when the stored amount is below
                    // the request; an exact match drains the amount to 0.
                    if (CurrentExp < resourcesCount) return false;
                    subtractionCount = CurrentExp.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.Exp, subtractionCount);
                    break;
                case ResourceType.Power:
                    // While unlimited power is active, the stored power is left untouched, yet the
                    // call still succeeds and the consumed event is dispatched.
                    if (_network.GetGameServerStamp() < UnlimitedPowerExpireTime) break;
                    if (CurrentPower < resourcesCount) return false;
                    subtractionCount = CurrentPower.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.Power, subtractionCount);
                    break;
                case ResourceType.Worker:
                    if (CurrentWorker < resourcesCount) return false;
                    subtractionCount = CurrentWorker.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.WorkerCount, subtractionCount);
                    break;
                case ResourceType.Key:
                    if (CurrentKey < resourcesCount) return false;
                    subtractionCount = CurrentKey.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.Key, subtractionCount);
                    GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.SCENE_KEY_HAS_CHANGED);
                    break;
                case ResourceType.TicketLow:
                    if (CurrentTicketLow < resourcesCount) return false;
                    subtractionCount = CurrentTicketLow.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.TicketLow, subtractionCount);
                    break;
                case ResourceType.TicketMiddle:
                    if (CurrentTicketMiddle < resourcesCount) return false;
                    subtractionCount = CurrentTicketMiddle.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.TicketMiddle, subtractionCount);
                    break;
                case ResourceType.TicketHigh:
                    if (CurrentTicketHigh < resourcesCount) return false;
                    subtractionCount = CurrentTicketHigh.Minus(resourcesCount);
                    CurrentScene.SetIntProperty(EntityProperty.SceneDef.TicketHigh, subtractionCount);
                    break;
                default:
                    // Unknown resource types return false and dispatch no event.
                    return false;
            }

            var eventArgs = new ResourceConsumedEventContext
            {
                ResourceType = resourceType, NewValue = subtractionCount, DeltaValue = resourcesCount
            };

            GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.SCENE_RESOURCE_CONSUMED, eventArgs);

            return true;
        }

        public int GetCurrentPowerMax()
        {
            // Requires CurrentScene; the maximum comes from the entity itself.
            return CurrentScene.GetCurrentPowerMax();
        }

        /// <summary>
        /// 获取当前场景,空闲的劳工数量
        /// </summary>
        public int GetCurrentSceneFreeWorkerCount()
        {
            return CurrentScene.GetFreeWorkCount();
        }

        public void CheckExpireWorker()
        {
            // Null-safe, unlike the other worker helpers, so it can be called before any scene is
            // selected.
            CurrentScene?.CheckExpireWorker();
        }

        /// <summary>
        /// Clamps the gain to the room left below the entity's maximum. For example, power 8, max
        /// 10 and recoverValue 5 adds 2; at or above max nothing is added and the timestamp is not
        /// touched.
        /// </summary>
        private void NormalRecoverPower(SceneEntity entity, int recoverValue)
        {
            var powerMax = entity.GetCurrentPowerMax();
            var powerCurr = entity.GetIntProperty(EntityProperty.SceneDef.Power);
            if (powerCurr >= powerMax) return;
            if (powerCurr + recoverValue >= powerMax)
            {
                recoverValue = powerMax - powerCurr;
            }

            var time = _network.GetGameServerStamp();
            // Goes through the normal add path, so a SCENE_RESOURCE_ADDED event is raised for the
            // targeted entity.
            AddSceneResources(ResourceType.Power, recoverValue, entity: entity);
            // The recovery timestamp is reset to now, so any leftover part of an interval is
            // dropped. With 650 seconds elapsed and a 300-second interval, 2 points are added and
            // the remaining 50 seconds do not carry over.
            entity.SetLongProperty(EntityProperty.SceneDef.LastRecoverTime, time);
        }

        /// <summary>
        /// 工位时间结束
        /// </summary>
        public void WorkerCompleted(ulong entityId)
        {
            // Requires CurrentScene; WORKER_HAS_CHANGED is dispatched after the entity has
            // released the worker.
            CurrentScene.WorkerCompleted(entityId);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.WORKER_HAS_CHANGED);
        }

        public int GetCurrentPowerRecoverInterval() => GetPowerRecoverInterval(CurrentSceneId);

        public int GetPowerRecoverInterval(int sceneId)
        {
            // The main scene and every other scene read separate configured recovery intervals.
            return sceneId == SceneDef.MainId
                ? FunctionUtils.GetIntValue(FunctionField.MainPowerRecoverInterval)
                : FunctionUtils.GetIntValue(FunctionField.CommonSceneRecoverInterval);
        }

        public void ActiveRecoverTimer()
        {
            _timer?.Cancel();
            // Cancelling first ensures only one recovery timer is ever registered, however often
            // scenes are loaded.
            _timer = Timer.Register(1f, UpdateRecoverTimer);
        }

        private void UpdateRecoverTimer()
        {
            // Walks every loaded scene, not just the current one, so power in background scenes
            // also keeps refilling. The list is a snapshot of the entities at this tick.
            var scenes = HotfixApp.Instance().GetEntityManager().GetEntities(EntityType.Scene).ToList();
            if (scenes.Count <= 0)
            {
                return;
            }

            foreach (var entity in scenes)
            {
                if (entity is SceneEntity sceneEntity) CalcPhysicalRecover(sceneEntity);
            }
        }

        private void CalcPhysicalRecover(SceneEntity sceneEntity)
        {
            var sceneLevel = sceneEntity.GetIntProperty(EntityProperty.SceneDef.CurrentLevel);
            var sceneId = sceneEntity.GetIntProperty(EntityProperty.SceneDef.SceneId);
            // The cap used here comes from the level table, while NormalRecoverPower clamps
            // against the entity's own GetCurrentPowerMax.
            var powerMax = LevelUtils.GetPowerMax(sceneId,sceneLevel);
            var powerCurr = sceneEntity.GetIntProperty(EntityProperty.SceneDef.Power);
            var time = _network.GetGameServerStamp();
            // While power is full, the timestamp keeps tracking now, so time spent full earns
            // nothing once power drops.
            if (powerCurr >= powerMax)
            {
                sceneEntity.SetLongProperty(EntityProperty.SceneDef.LastRecoverTime, time);
                return;
            }

            // The current time is passed as the second argument to the long-property read.
            var lastRecoverTime = sceneEntity.GetLongProperty(EntityProperty.SceneDef.LastRecoverTime, time);
            var deltaTime = (int)(time - lastRecoverTime);
            var intervalValue = GetPowerRecoverInterval(sceneId);
            // Recovers one point per whole interval elapsed; partial intervals wait for a later
            // tick.
            if (deltaTime >= intervalValue)
            {
                NormalRecoverPower(sceneEntity, deltaTime / intervalValue);
            }
        }

        public bool HaveEnoughPhysical(int physical)
        {
            var unlimitedExpire = UnlimitedPowerExpireTime;
            // An active unlimited window satisfies any cost; otherwise the check is a plain
            // comparison against stored power.
            if (unlimitedExpire > 0 && unlimitedExpire > _network.GetGameServerStamp())
            {
                return true;
            }

            return CurrentPower >= physical;
        }

        public bool TryCalcRecoverFullPhysicalTime(out long endTime)
        {
            // Returns false with endTime 0 when power is already at or above the maximum.
            var lackPowerValue = GetCurrentPowerMax() - CurrentPower;
            if (lackPowerValue <= 0)
            {
                endTime = 0;
                return false;
            }

            // Always uses the main-scene interval, whichever scene is current.
            var interval = FunctionUtils.GetIntValue(FunctionField.MainPowerRecoverInterval);
            // 恢复一个体力的间隔
            endTime = lackPowerValue * interval;
            var now = _network.GetGameServerStamp();
            var lastRecoverTime = LastPowerRecoverTime + interval;
            // The arithmetic reduces to LastPowerRecoverTime plus lack times interval. Example:
            // lack 3, interval 300, last recovery 1000, now 1100 gives 900, then 900 minus (300 +
            // (1100 - 1300)) = 800, plus now = 1900.
            endTime -= interval + (now - lastRecoverTime);

            endTime += now;
            return true;
        }
        #region 无限体力相关

        /// <summary>
        /// Extends an active window or starts a new one. Example: start 1000, 600 seconds, now
        /// 1200, adding 300 gives 900 seconds with expiry 1900. If now is 2000 instead, the start
        /// resets to 2000 and the length to 300, giving expiry 2300.
        /// </summary>
        public bool AddUnlimitedPowerTime(int addTime, int delay = 0)
        {
            if (CurrentScene == null) return false;
            var now = _network.GetGameServerStamp();
            var te = CurrentScene.GetIntProperty(EntityProperty.SceneDef.UnlimitedPowerSec);
            if (now >= UnlimitedPowerExpireTime)
            {
                // 重置
                CurrentScene.SetLongProperty(EntityProperty.SceneDef.UnlimitedPowerStartTime, now);
                te = 0;
            }
            CurrentScene.SetIntProperty(EntityProperty.SceneDef.UnlimitedPowerSec,
                te + addTime);
            // The delay value is forwarded as the event payload; this dispatch is not itself
            // delayed.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.UNLIMITED_POWER_HAS_CHANGED,delay);
            StartUnlimitedTimer();
            return true;
        }

        private void StartUnlimitedTimer()
        {
            _unlimitedTimer?.Cancel();
            // No timer is registered when the window has already ended, which also covers a null
            // current scene.
            if (_network.GetGameServerStamp() >= UnlimitedPowerExpireTime)
            {
                return;
            }

            // Registered with an interval of 1; each tick checks whether the window has closed.
            _unlimitedTimer = Timer.Register(1, OnUnlimitedPowerTick);
        }

        private void OnUnlimitedPowerTick()
        {
            // Ticks before expiry do nothing. The first tick at or after expiry cancels the timer
            // and announces the change once.
            if (_network.GetGameServerStamp() < UnlimitedPowerExpireTime)
            {
                return;
            }

            _unlimitedTimer?.Cancel();
            GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.UNLIMITED_POWER_HAS_CHANGED);
        }

        #endregion
    }
}
