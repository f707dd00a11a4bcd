/*
 * Shows a build countdown popup for the goods entity passed as context and lets the player start
 * the build with a worker, hand the job to a pet, or dismiss the popup. OnOpen adds up a speed
 * bonus percentage from the hero build attribute and an active craftsman activity. With any bonus
 * it shows the boosted countdown, otherwise the plain one. Each closing path recycles the boosted
 * countdown and then this view. Starting a build also fires worker and goods refresh events and
 * runs the optional callback set through SetSendClickCallBack.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using UnityEngine;
using vFrame.Core.Singletons;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Scene;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/BuildPopup.prefab", false)]
    public class BuildPopup : UIObject
    {
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private GoodsEntity _entity;
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private readonly GuideTipsArrowModule _guideTipsArrowModule = GetModule<GuideTipsArrowModule>();

        [Component("PanelBG")]
        public Transform PanelBg;
        
        [Component("PanelBG/ButtonCraftsmenSend")]
        public Transform ButtonCraftsmenSend;

        [SubView("PanelBG/TimeCountdown")]
        public TimeCountdownItem Countdown;

        [SubView("PanelBG/TimeCountdownPro")]
        public TimeCountdownProItem CountdownPro;

        /// <summary>
        /// Optional hook run after a build starts; the opener sets it through SetSendClickCallBack.
        /// </summary>
        private Func<UniTaskVoid> _sendCallBack;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Context is expected to be a GoodsEntity; a null result fails on the next property
            // read.
            _entity = context as GoodsEntity;
            // Accumulated speed-up as a percentage.
            var buildResult = 0f;
            var workerBuildTime = _entity.GetIntProperty(215);
            //策划逻辑删改，为了卡牌相关功能，保留了修改家具时间的逻辑，
            //策划确认不会出现出工时间大于100%的情况，这里多加了一层判断
            if (workerBuildTime >= 100)
            {
                var attributeCount = _heroModule.GetAttributeCount(NpcAttributeType.Build);
                if (attributeCount != null && attributeCount.AttributeUp > 0)
                {
                    // The hero bonus counts only when its raw AttributeUp is positive.
                    buildResult += attributeCount.AttributeUpFloat;
                }
            }
            //添加活动任务增加速度
            if (_activityModule.HasValidActivity(ActivityType.Craftsman))
            {
                var speedPro = FunctionUtils.GetIntValue(66);
                buildResult += speedPro;
            }

            if (buildResult > 0)
            {
                Countdown.SetActive(false);
                CountdownPro.SetActive(true);
                // Shortens the time by the percentage: 600 with a 20% bonus becomes round(600 /
                // 1.2) = 500.
                var build = Mathf.RoundToInt(workerBuildTime / (1f + buildResult * 0.01f));
                
                CountdownPro.InitTime(workerBuildTime, build);
                //添加加速效果
                CountdownPro.SetPropertyType(NpcPropertyType.Build, workerBuildTime);
            }
            else
            {
                Countdown.InitTime(workerBuildTime, true);
            }
            ButtonCraftsmenSend.gameObject.SetActive(IsShowCraftsmenMark());
            return true;
        }

        [ComponentEvent("PanelBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        [ComponentEvent("PanelBG/ButtonSend", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public void OnSendClick()
        {
            //增加浪费点击，检查是否有空闲工人[bug#42556]
            if (!_entity.GetBooleanProperty(258)
                && !_sceneModule.UseWorker(_entity.GoodsIndex))
            {
                // Reached only when property 258 is false and UseWorker fails: show the guide tip,
                // ask the building to refresh to its payment status, and stop before StartBuild.
                _guideTipsArrowModule.OnResponseTime(GuideTipsResponseTime.WorkerNoEnough);
                Singleton<GameApp>.Instance().GetEventDispatcher()
                    .DispatchEvent(EventIdDef.RefreshBuildingToPaymentStatus, _entity.EntityId);
                //添加飘字提示
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_WORKER");
                return;
            }
            // Start the build, then notify the worker and goods views about this entity before
            // tearing the popup down.
            _goodsModule.StartBuild(_entity);
            _sendCallBack?.Invoke();
            PlaySoundById(SoundIdDef.Building);
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent(EventIdDef.WorkerResourcesRefresh, _entity.EntityId);
            eventDispatcher.DispatchEvent(EventIdDef.SingleGoodsViewUpdate, _entity.EntityId);
            // The boosted countdown is recycled explicitly on every closing path, before this view
            // itself.
            CountdownPro.RecyclePopup();
            Recycle();
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public void OnBackgroundClick()
        {
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // Dismissing skips the build but still refreshes the goods view.
            eventDispatcher.DispatchEvent(EventIdDef.SingleGoodsViewUpdate, _entity.EntityId);
            CountdownPro.RecyclePopup();
            Recycle();
        }

        public override void SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            var camera = Singleton<GameApp>.Instance().SceneCamera;
            // World point to screen through the scene camera, then into this view's local space,
            // then shifted by the offset.
            var oPos = camera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                Transform as RectTransform, oPos, camera, out var oPosLocal);
            PanelBg.localPosition = oPosLocal + offset;
            //UI位置发生变化后通知SurroundView进行检测，检查目标UI有没有超出屏幕外面或者被遮挡
            SendCheckUIInScreenEvent(PanelBg as RectTransform);
        }

        [ComponentEvent("PanelBG/ButtonCraftsmenSend", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public void OnBtnCraftsmenSendClick()
        {
            var craftsmenEntityId = GetCraftsmenTimesEntity();
            // Zero means no eligible pet, so only a warning is logged and the popup stays open.
            if (craftsmenEntityId == 0)
            {
                Logger.Warning(LogTagDef.View, "Using Quick Men error，Not free men");
                return;
            }
            _goodsModule.CraftsmenWorking(craftsmenEntityId, _entity.Location);
            CountdownPro.RecyclePopup();
            Recycle();
        }

        //判断是否显示工匠使用快捷标识
        public bool IsShowCraftsmenMark()
        {
            // Hidden when property 216 is positive or when the scene has any free worker;
            // otherwise shown when the craftsman max times reaches the build time value.
            if (_entity.GetLongProperty(216) > 0)
            {
                return false;
            }
            var goodsCount = _sceneModule.GetCurrentSceneFreeWorkerCount();
            if (goodsCount > 0)
            {
                return false;
            }
            var havePropertyTime = _entity.GetIntProperty(215);
            return _goodsModule.GetCraftsmenMaxTimes() >= havePropertyTime;
        }

        //过滤家具->宠物
        private bool Filter(EntityBase entity)
        {
            // Keeps only non-null GoodsEntity objects in the Using state whose property 208 equals
            // GoodsType.Pet.
            if (entity == null)
            {
                return false;
            }
            var goodsEntity = entity as GoodsEntity;
            if (goodsEntity == null)
            {
                return false;
            }
            if (goodsEntity.State != GoodsState.Using)
            {
                return false;
            }
            return entity.GetIntProperty(208) ==
                   (int)GoodsType.Pet;
        }
        
        public ulong GetCraftsmenTimesEntity()
        {
            var goodsEntityList = HotfixApp.Instance().GetEntityManager().GetEntities(EntityDef.EntityType.Goods, Filter);
            if (goodsEntityList == null)
            {
                return 0;
            } 
            ulong id = 0;
            var havePropertyTime = _entity.GetIntProperty(215);
            // Pets with property 240 set are skipped. The first remaining pet whose property 239
            // is at least the build time value is returned. If no pet qualifies, the id of the
            // last pet that wasn't skipped is returned, and 0 if every pet was skipped or none was
            // found.
            foreach (var petEntity in goodsEntityList)
            { 
                //判断是否在存在在活动状态中
                var boolean = petEntity.GetBooleanProperty(240);
                if (boolean)
                {
                    continue;
                }
                id = petEntity.EntityId;
                var usedTimes = petEntity.GetIntProperty(239);
                if (havePropertyTime <= usedTimes)
                {
                    return petEntity.EntityId;
                }
            }
            return id;
        }

        public void SetSendClickCallBack(Func<UniTaskVoid> callBack)
        {
            // Replaces any earlier callback.
            _sendCallBack = callBack;
        }
    }
}
