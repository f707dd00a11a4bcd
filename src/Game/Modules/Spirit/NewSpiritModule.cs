/*
 * Decides when and which spirits appear in the current scene, and keeps their state per scene. On
 * scene load the server's sprite record is cached by scene id. After entering a scene the cached
 * values are copied into working fields, and OnLineCheckSpirit chooses one path: show leftover
 * spirits, spawn a new batch, poll until a batch is due, or poll for the daily reset once every
 * batch is used. Spawning builds SpiritContext objects, gives each a distinct random grid cell and
 * dispatches AppearSpirit. Completing all spirits records the appear time and rechecks, and
 * RefreshClientData and ExportSprite write the working state back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clientproto;
using Cysharp.Threading.Tasks;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using XlsxConvert.Auto.ResourcesConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Spirit
{
    public class NewSpiritModule : ModuleBase
    {
        /// <summary>
        /// Grid position per spirit id for the current batch; RandomGeneratePosition rebuilds it.
        /// </summary>
        private readonly Dictionary<int, Vector2> _spiritPosition = new Dictionary<int, Vector2>();
        /// <summary>
        /// Saved state per scene id, filled from server data on scene load and updated by
        /// RefreshClientData; the underscore fields below are the working copy for the scene
        /// currently entered.
        /// </summary>
        private readonly Dictionary<int, SceneSpiritData> _sceneSpiritData = new Dictionary<int, SceneSpiritData>();
        private SceneModule _sceneModule;
        private AreaModule _areaModule;
        private ActivityModule _actModule;
        /// <summary>
        /// Saved time used to detect a daily reset; 0 or less means no batch has appeared yet.
        /// </summary>
        private long _passDayUpdateTime;
        private long _lastAppearTime;
        private int _leftSpiritNumber;
        private bool _isContainerAdSpirit;
        private bool _isContainerViceIslandSpirit;//副岛
        private bool _isContainerActivitySpirit;//节日
        /// <summary>
        /// Batches spawned since the last reset, compared against SpiritUtils.GetMaxSpiritBatch.
        /// </summary>
        private int _spiritAppearBatch;
        private List<SpiritContext> _currentSpirits;
        private Timer _appearSpiritTimer;
        private Timer _passDayTimer;
        /// <summary>
        /// Set from scene data or from the area check on entering a scene; CreateSpiritContexts
        /// adds an island spirit only while it is true.
        /// </summary>
        private bool _isUnlockMainSceneViceIslandSprite;
        private IUniversalTrigger _universalTriggers;

        protected override void OnActivate()
        {
            // The live list is created here, before any scene event reaches the handlers that read
            // it.
            _currentSpirits = new List<SpiritContext>();
            _sceneModule = GetModule<SceneModule>();
            _areaModule = GetModule<AreaModule>();
            _actModule = GetModule<ActivityModule>();
            _sceneSpiritData.Clear();
            
            base.OnActivate();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Timers are cancelled so their callbacks cannot run against a deactivated module.
            UnRegisterTrigger();
            _appearSpiritTimer?.Cancel();
            _sceneSpiritData.Clear();
            _appearSpiritTimer = null;
            _passDayTimer?.Cancel();
            _passDayTimer = null;
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            if (e.GetContext() is not LoadSceneContext ctx) return;
            int sceneId = ctx.Data.SceneId;
            Clientproto.Sprite spriteData = ctx.Data.Sprite;
            //判断解锁
            RegisterTrigger(sceneId, ctx.Data.Level);

            _isUnlockMainSceneViceIslandSprite = ctx.Data.UnlockSpriteProduceMaintainMaterial;

            //Save SomeScene Data
            if (!_sceneSpiritData.TryGetValue(sceneId, out var sceneSpiritData))
            {
                sceneSpiritData = new SceneSpiritData();
                _sceneSpiritData.Add(sceneId, sceneSpiritData);
            }

            // The server record overwrites any cached values for this scene, and the ad reward map
            // is rebuilt from it.
            sceneSpiritData.PassDayUpdateTime = spriteData.UpdateTime;
            sceneSpiritData.LastAppearTime = spriteData.AppearTime;
            sceneSpiritData.LeftSpiritNumber = spriteData.NumLeft;
            sceneSpiritData.IsContainerAdSpirit = spriteData.HasAd;
            sceneSpiritData.IsContainerViceIslandSpirit = spriteData.HasViceIsland;
            sceneSpiritData.IsContainerActivitySpirit = spriteData.HasAct;
            sceneSpiritData.SpiritAppearBatch = spriteData.AppearCount;

            sceneSpiritData.AdSpiritRewardDic.Clear();
            foreach (var pair in spriteData.Items)
                sceneSpiritData.AdSpiritRewardDic.Add(pair.Key, pair.Value);
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            // This event's context is the scene id as an int.
            var sceneId = (int)e.GetContext();

            // Once the flag is true it is not rechecked; until then, the area looked up with
            // config value 65 sets it when that area is unlocked.
            if (!_isUnlockMainSceneViceIslandSprite)
            {
                var area = _areaModule.GetArea(2, FunctionUtils.GetIntValue(65));
                if (area is { State: AreaState.Unlock })
                    _isUnlockMainSceneViceIslandSprite = true;
            }
            //Load SomeScene Data
            _currentSpirits.Clear();
            // Without cached data for this scene, every working field falls back to zero or false
            // and no check is run.
            bool hasGetSceneData = _sceneSpiritData.TryGetValue(sceneId, out var sceneSpiritData);
            _passDayUpdateTime = hasGetSceneData ? sceneSpiritData.PassDayUpdateTime : 0;
            _lastAppearTime = hasGetSceneData ? sceneSpiritData.LastAppearTime : 0;
            _leftSpiritNumber = hasGetSceneData ? sceneSpiritData.LeftSpiritNumber : 0;
            _isContainerAdSpirit = hasGetSceneData && sceneSpiritData.IsContainerAdSpirit;
            _isContainerViceIslandSpirit = hasGetSceneData && sceneSpiritData.IsContainerViceIslandSpirit;
            _isContainerActivitySpirit = hasGetSceneData && sceneSpiritData.IsContainerActivitySpirit;
            _spiritAppearBatch = hasGetSceneData ? sceneSpiritData.SpiritAppearBatch : 0;

            if (!hasGetSceneData)
                return;
            OnLineCheckSpirit();
        }

        [Event(EventIdDef.BeforeEnterScene)]
        public void OnBeforeEnterScene(IEvent e)
        {
            // Stops the previous scene's timers before the working fields are replaced for the
            // next scene.
            _passDayTimer?.Cancel();
            _passDayTimer = null;
            _appearSpiritTimer?.Cancel();
            _appearSpiritTimer = null;
        }

        private void RegisterTrigger(int sceneId, int sceneLevel)
        {
            var uniModule = GetModule<UniversalTriggerModule>();
            // The level threshold is config value 41 for scene 1 and 1007 for other scenes, the
            // same as in OnLineCheckSpirit. At or above it no trigger is needed; below it, a
            // level-up trigger reruns the check.
            var level = FunctionUtils.GetIntValue(sceneId == 1 ? 41 : 1007);
            if (sceneLevel >= level) return;
            var args = new UTASceneLevelUp(sceneId, level);
            _universalTriggers = uniModule.AddTrigger(TriggerTypeDef.SceneLevelUp, args, (_) => OnLineCheckSpirit());
        }

        private void UnRegisterTrigger()
        {
            GetModule<UniversalTriggerModule>()?.RemoveTrigger(_universalTriggers);
        }

        public void OnLineCheckSpirit()
        {
            // Checks run in this order: level threshold, available normal rewards, leftover
            // spirits from saved data, a new batch being due, all batches used (wait for reset),
            // and otherwise poll once a second. Each spawning branch cancels the appear timer
            // first.
            var level = FunctionUtils.GetIntValue(_sceneModule.CurrentSceneId == 1 ? 41 : 1007);
            if (_sceneModule.CurrentLevel < level) return;
            //检查当前可生成的资源
            var goodsItems = SpiritUtils.GetSpiritRewardItems(SpiritType.Normal);
            if (goodsItems == null || goodsItems.Count <= 0)
            {
                Logger.Warning(LogTagDef.View, "没有对应场景的小精灵奖励 无法刷出小精灵");
                return;
            }

            if (_leftSpiritNumber > 0)
            {
                _appearSpiritTimer?.Cancel();
                RefreshLeftSpirits();
                return;
            }

            if (CheckRefreshNewBatSpirit())
            {
                _appearSpiritTimer?.Cancel();
                RefreshNewBatSpirits();
                return;
            }

            var maxSpiritBatch = SpiritUtils.GetMaxSpiritBatch();
            if (_spiritAppearBatch >= maxSpiritBatch)
            {
                _appearSpiritTimer?.Cancel();
                StartPassDayTimer();
                return;
            }

            StartTimer();
        }

        private void StartTimer()
        {
            _appearSpiritTimer?.Cancel();
            // UpdateTimer cancels this timer and spawns as soon as CheckRefreshNewBatSpirit turns
            // true.
            _appearSpiritTimer = Timer.Register(1.0f, UpdateTimer, null, true, false, null);
        }

        private void UpdateTimer()
        {
            if (!CheckRefreshNewBatSpirit())
                return;
            _appearSpiritTimer?.Cancel();
            RefreshNewBatSpirits();
        }

        private void StartPassDayTimer()
        {
            // Starts only once the batch limit is reached; UpdatePassDayTimer, on a 3 second
            // interval, reruns the full check after a reset is seen.
            var maxSpiritBatch = SpiritUtils.GetMaxSpiritBatch();
            if (_spiritAppearBatch < maxSpiritBatch)
                return;
            _passDayTimer?.Cancel();
            _passDayTimer = Timer.Register(3f, UpdatePassDayTimer, null, true, false, null);
        }

        private void UpdatePassDayTimer()
        {
            if (!CheckPassDay())
                return;
            _passDayTimer?.Cancel();
            OnLineCheckSpirit();
        }

        public List<SpiritContext> GetSpirits()
        {
            return _currentSpirits;
        }

        private bool CheckPassDay()
        {
            // A reset counts as passed when the update stamp the network manager computes for the
            // saved time differs from the server's current update stamp.
            var service = Singleton<HotfixApp>.Instance();
            var gameServerUpdate = service.GetNetworkManager().GetGameServerUpdateStamp();
            var updateStamp = service.GetNetworkManager().GetUpdateStamp(_passDayUpdateTime);
            if (gameServerUpdate != updateStamp)
                return true;
            return false;
        }

        /// <summary>
        /// This check also changes state: after a reset it moves the saved reset time to the
        /// current stamp and sets the batch count to 0 before returning true.
        /// </summary>
        public bool CheckRefreshNewBatSpirit()
        {
            if (_leftSpiritNumber > 0)
                return false;

            //Check IfItWasFirstLoad 没有之前记录，说明是一次打开，那么审核的时候一定要调前后台检查精灵是否满足出怪条件
            if (_passDayUpdateTime <= 0)
                return true;

            if (CheckPassDay())
            {
                _passDayUpdateTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerUpdateStamp();
                _spiritAppearBatch = 0;
                return true;
            }

            var maxSpiritBatch = SpiritUtils.GetMaxSpiritBatch();
            if (_spiritAppearBatch >= maxSpiritBatch)
                return false;

            //调整前后台Check逻辑来可以精准在刷新时间点刷新
            var curUpdateStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
          
            // Scene 1 waits for the interval of the next batch's record; e.g. last appear time
            // 1000 and interval 300 means a batch is due once the server stamp reaches 1300.
            if (_sceneModule.CurrentSceneId == 1)
            {
                var batch = SpiritUtils.GetSpiritBatchRecord(_spiritAppearBatch + 1);
                return curUpdateStamp >= _lastAppearTime + batch.IntervalTime;
            }

            // Other scenes use the elf island record of the highest level at or below the current
            // level; if no level down to 1 has a record, nothing is due.
            for (var level = _sceneModule.CurrentLevel; level > 0; level--)
            {
                var elfIsland = SpiritUtils.GetElfIslandRecord(level);
                if (elfIsland != null)
                    return curUpdateStamp >= _lastAppearTime + elfIsland.Time;
            }

            return false;
        }

        private void RefreshLeftSpirits()
        {
            // Leftovers are built only when no spirits are showing; isLocal false tells
            // CreateSpiritContexts that the saved count already includes the special spirits.
            if (_currentSpirits.Count > 0)
                return;
            if (_leftSpiritNumber <= 0)
                return;

            CreateSpiritContexts(_leftSpiritNumber, false, _isContainerAdSpirit, _isContainerViceIslandSpirit, _isContainerActivitySpirit);
            RandomGeneratePosition();
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AppearSpirit, _currentSpirits);
        }

        private void RefreshNewBatSpirits()
        {
            if (_currentSpirits.Count > 0)
                return;
            var maxSpiritBatch = SpiritUtils.GetMaxSpiritBatch();
            if (_spiritAppearBatch >= maxSpiritBatch)
                return;

            // The batch counter advances before the record lookup, so batch n uses record n; on a
            // missing record it stays advanced and no spirits appear.
            _spiritAppearBatch++;
            if (_sceneModule.CurrentSceneId == 1)
            {
                var spiritNumber = FunctionUtils.GetIntValue(39);
                var batchRecord = SpiritUtils.GetSpiritBatchRecord(_spiritAppearBatch);
                if (batchRecord == null)
                {
                    Logger.Error(LogTagDef.Config, $"Spirit Config Error,batchNotExit,batchId:{_spiritAppearBatch}");
                    return;
                }

                // Scene 1 takes its count from config value 39 and its special spirits from the
                // batch record. Other scenes get a count of 1, which after the ad subtraction is a
                // single ad spirit and no normal ones.
                CreateSpiritContexts(spiritNumber, true, batchRecord.VideoAdvertising > 0, batchRecord.Airplane > 0, batchRecord.ActivityConf > 0);
            }
            else
                CreateSpiritContexts(1, true, true, false, false);

            // Setting the reset time on the first batch ends the first-load shortcut in
            // CheckRefreshNewBatSpirit.
            if (_passDayUpdateTime <= 0)
                _passDayUpdateTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            RandomGeneratePosition();
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AppearSpirit, _currentSpirits);
        }

        private SpiritContext CreateSpiritContext(int spiritId, SpiritType spiritType)
        {
            // Ad spirits draw rewards with a consume value of 3, others with 1. An ad spirit
            // reuses the saved server rewards for the current scene when there are any, so a
            // restored ad spirit keeps its items.
            var consumeNum = spiritType == SpiritType.Ad ? 3 : 1;
            List<SpiritGoodsContext> rewardItems;
            if (spiritType == SpiritType.Ad && // 是广告精灵
                _sceneSpiritData.TryGetValue(_sceneModule.CurrentSceneId, out var sceneData) && // 能获取数据
                sceneData.AdSpiritRewardDic.Count > 0) // 数据中包含广告精灵的奖励
            {
                rewardItems = new List<SpiritGoodsContext>();
                foreach (var pair in sceneData.AdSpiritRewardDic)
                    rewardItems.Add(new SpiritGoodsContext(pair.Key, pair.Value));
            }
            else
                rewardItems = SpiritUtils.RandomSpiritRewardItem(spiritType, consumeNum);

            // No rewards means no spirit, and callers skip null results.
            if (rewardItems.Count <= 0) return null;
            return new SpiritContext(spiritId, rewardItems, spiritType == SpiritType.Ad, _sceneModule.CurrentSceneId);
        }

        //生成副岛精灵
        private SpiritContext CreateViceIslandSpiritContext(int spiritId, bool isMainScene)
        {
            // In the main scene: ViceNormal rewards, consume 1, marked as an island spirit. In
            // other scenes: ViceNormal2, consume 3, and the spirit gets the flag
            // CreateSpiritContext sets for ad spirits instead.
            var consumeNum = isMainScene ? 1 : 3;//主岛精灵消耗1点生产，副岛精灵消耗3点生产
            var rewardItems = SpiritUtils.RandomViceIslandSpiritRewardItem(isMainScene ? SpiritType.ViceNormal : SpiritType.ViceNormal2, consumeNum);
            if (rewardItems == null || rewardItems.Count <= 0)
                return null;
            return new SpiritContext(spiritId, rewardItems, !isMainScene, _sceneModule.CurrentSceneId) { IsViceIslandSpirit = isMainScene };
        }

        //节日精灵
        private SpiritContext CreateActivitySpiritContext(int spiritId)
        {
            // Rewards come from the activity reward table, and the spirit never gets the ad flag.
            var rewardItems = SpiritUtils.RandomActivityRewardItem();
            if (rewardItems == null || rewardItems.Count <= 0)
            {
                Logger.Error(LogTagDef.Config, "没有对应场景的小精灵奖励 无法刷出小精灵");
                return null;
            }
            return new SpiritContext(spiritId, rewardItems, false, _sceneModule.CurrentSceneId) { IsActivitySpirit = true };
        }

        private void CreateSpiritContexts(int spiritCount, bool isLocal, bool hasAdSpirit, bool hasViceIslandSpirit, bool hasActivitySpirit)
        {
            // The ad spirit is always taken out of the count; island and activity spirits only
            // when isLocal is false, since a saved count already includes them. E.g. a saved count
            // of 5 with all three flags gives 2 normal spirits plus 3 special ones, while a new
            // batch of 5 with ad and island flags gives 4 normal, 1 ad and 1 island.
            _currentSpirits.Clear();
            //广告精灵的默认只计算1个，还剩几个小精灵都是直接根据数据取得，所以这里不减
            spiritCount -= hasAdSpirit ? 1 : 0;
            spiritCount -= isLocal == false & hasViceIslandSpirit ? 1 : 0;
            spiritCount -= isLocal == false & hasActivitySpirit ? 1 : 0;
            var curSpiritId = 0;
            // Ids run from 1 and advance even when a context comes back null, so ids can have
            // gaps.
            for (int i = 0; i < spiritCount; i++)
            {
                curSpiritId += 1;
                var normalSpiritContext = CreateSpiritContext(curSpiritId, SpiritType.Normal);
                if (normalSpiritContext != null) _currentSpirits.Add(normalSpiritContext);
            }
            if (hasAdSpirit)
            {
                curSpiritId += 1;
                var advertisingContext = CreateSpiritContext(curSpiritId, SpiritType.Ad);
                if (advertisingContext != null) _currentSpirits.Add(advertisingContext);
            }
            // Island and activity spirits also need the unlock flag and a valid crop activity;
            // when these fail they are dropped, so the list can hold fewer spirits than the count.
            if (_isUnlockMainSceneViceIslandSprite & hasViceIslandSpirit)
            {
                curSpiritId += 1;
                var viceSpiritContext = CreateViceIslandSpiritContext(curSpiritId, _sceneModule.CurrentSceneId == 1);
                if (viceSpiritContext != null) _currentSpirits.Add(viceSpiritContext);
            }

            if (hasActivitySpirit && _actModule.HasValidActivity(ActivityType.Crop, false))
            {
                curSpiritId += 1;
                var activitySpiritContext = CreateActivitySpiritContext(curSpiritId);
                if (activitySpiritContext != null) _currentSpirits.Add(activitySpiritContext);
            }
        }

        public void RandomGeneratePosition()
        {
            // Positions are rebuilt from scratch, so each spirit in the batch gets a cell no other
            // spirit uses.
            if (_currentSpirits == null || _currentSpirits.Count <= 0) return;
            _spiritPosition.Clear();
            foreach (var spiritContext in _currentSpirits)
            {
                GetRandomPos(out var ret);
                _spiritPosition.Add(spiritContext.SpiritId, ret);
            }
        }

        public void GetRandomPos(out Vector2 ret)
        {
            // Up to 7 spirits use the fixed bounds -7 and 8; above that the bounds scale with the
            // count, e.g. 10 spirits give -10 and 10. The loop keeps drawing until
            // RandomDiffPosition accepts a cell.
            var minX = _currentSpirits.Count <= 7 ? -7 : -_currentSpirits.Count;
            var maxX = _currentSpirits.Count <= 7 ? 8 : _currentSpirits.Count;
            int xBhv;
            int yBhv;
            Vector2 randPos;
            do
            {
                xBhv = RandomUtils.Range(minX, 1);
                yBhv = RandomUtils.Range(0, maxX);
                randPos = new Vector2(xBhv, yBhv);
            } while (!RandomDiffPosition(randPos));

            ret = randPos;
        }

        private bool RandomDiffPosition(Vector2 ret)
        {
            foreach (var pair in _spiritPosition)
            {
                // Coordinates are whole numbers, so the 0.1 tolerance amounts to an exact cell
                // match.
                if (Math.Abs(pair.Value.x - ret.x) < 0.1f && Math.Abs(pair.Value.y - ret.y) < 0.1)
                {
                    return false;
                }
            }

            return true;
        }

        public Vector2 GetSpiritGeneratePosition(int id)
        {
            if (_spiritPosition.TryGetValue(id, out var pos))
            {
                return pos;
            }

            // Unknown ids get the zero vector.
            return Vector2.zero;
        }

        public void MarkSpiritToComplete(int spiritId)
        {
            foreach (var spirit in _currentSpirits)
            {
                // Only the first spirit with this id is marked.
                if (spirit.SpiritId != spiritId) continue;
                spirit.IsComplete = true;
                break;
            }
        }

        // 精灵激活
        public void SpiritComplete()
        {
            // Returns while any spirit is still incomplete; an empty list passes straight through.
            foreach (var spiritContext in _currentSpirits)
            {
                if (!spiritContext.IsComplete)
                    return;
            }

            //Record SpiritAppearTime
            _lastAppearTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();

            // The appear time just recorded is the base of the next batch interval. Clearing the
            // list and the leftover count lets OnLineCheckSpirit move on to the new-batch or wait
            // branches.
            _currentSpirits.Clear();
            _leftSpiritNumber = 0;
            OnLineCheckSpirit();
        }

        public void RefreshClientData()
        {
            // Does nothing for a scene with no cached entry. The leftover count and flags cover
            // only incomplete spirits, and the cached ad reward map is cleared and refilled from
            // them.
            if (!_sceneSpiritData.TryGetValue(_sceneModule.CurrentSceneId, out var sceneSpiritData))
                return;
            var left = GetCurrentSpriteInfo(out var containsAd, out var containsIsland, out var containsActivity, sceneSpiritData.AdSpiritRewardDic);

            sceneSpiritData.PassDayUpdateTime = _passDayUpdateTime;
            sceneSpiritData.LastAppearTime = _lastAppearTime;
            sceneSpiritData.SpiritAppearBatch = _spiritAppearBatch;
            sceneSpiritData.LeftSpiritNumber = left;
            sceneSpiritData.IsContainerAdSpirit = containsAd;
            sceneSpiritData.IsContainerViceIslandSpirit = containsIsland;
            sceneSpiritData.IsContainerActivitySpirit = containsActivity;
        }
        
        public Clientproto.Sprite ExportSprite()
        {
            RefreshClientData();

            // The export gets its own map, filled the same way. RefreshClientData runs first, so
            // the cache matches what is exported.
            var adSpriteRewardDic = new Dictionary<int, int>();
            var left = GetCurrentSpriteInfo(out var containsAd, out var containsIsland, out var containsActivity, adSpriteRewardDic);

            var sprite = new Clientproto.Sprite
            {
                UpdateTime = _passDayUpdateTime
                , AppearTime = _lastAppearTime
                , AppearCount = _spiritAppearBatch
                , NumLeft = left
                , HasAd = containsAd
                , HasViceIsland = containsIsland
                , HasAct = containsActivity
                , Items = { adSpriteRewardDic }
            };

            return sprite;
        }

        /// <summary>
        /// Counts spirits not yet complete and notes which special kinds remain; the passed map is
        /// cleared and then filled with the goods of each remaining ad spirit.
        /// </summary>
        private int GetCurrentSpriteInfo(out bool hasAdSprite, out bool hasViceIslandSprite, out bool hasActivitySprite, Dictionary<int, int> adSpriteRewardDic)
        {
            hasAdSprite = false;
            hasViceIslandSprite = false;
            hasActivitySprite = false;
            adSpriteRewardDic.Clear();

            var left = 0;
            foreach (var spirit in _currentSpirits)
            {
                if (spirit.IsComplete) continue;
                if (spirit.IsAdvertisingSpirit)
                {
                    hasAdSprite = true;
                    foreach (var goods in spirit.GoodsItems)
                        adSpriteRewardDic.Add(goods.GoodsId, goods.GoodsCount);
                }

                if (spirit.IsViceIslandSpirit) hasViceIslandSprite = true;
                if (spirit.IsActivitySpirit) hasActivitySprite = true;

                left++;
            }

            return left;
        }

        [Event(EventIdDef.GoodsCropChange)]
        public void OnCropChange(IEvent evt)
        {
            // The context maps old goods ids to new ones; only live spirits are updated, not the
            // cached ad reward maps.
            if (evt.GetContext() is not Dictionary<int, int> cropChangIds || cropChangIds.Count == 0) return;
            foreach (var spirit in _currentSpirits)
            {
                foreach (var goods in spirit.GoodsItems)
                {
                    if (cropChangIds.TryGetValue(goods.GoodsId, out var newId)) goods.GoodsId = newId;
                }
            }
        }
    }
}
