/*
 * Runs the main-screen layer: it builds a home page that matches the current scene, then plays
 * fly-to-UI animations and sounds when resources or materials are gained. OnOpen creates the page
 * and then fills a queue of reusable ResourcesFlyItem views, and OnClose recycles both. Event
 * handlers turn board tile positions into SafeArea-local points in three steps: GoodsLayer local
 * to world, world to screen with the scene camera, then screen to SafeArea with the UI camera.
 * They ask _homePage for target positions, so the handlers need OnOpen to have finished first.
 * Particle and sound playback share the ResFlyDuration delay.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Effects;
using Hotfix.Game.UI.GM;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using GameApp = Game.GameApp;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Home
{
    /// <summary>
    /// 主界面页面层
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/Home/Prefabs/HomeLayer.prefab")]
    [UIView("Layer")]
    public class HomeLayer : UILayer
    {
        #region Definition

        // ReSharper disable once IdentifierTypo
        private const int ViewPreloadCount = 10;

        // ReSharper disable once IdentifierTypo
        private const int MaterialViewPreloadCount = 10;

        // ReSharper disable once InconsistentNaming
        private const int ResFlyDuration = 800;

        #endregion


        #region UI

        /// <summary>
        /// Parent of the pooled fly items, and the rectangle that start and end screen points are
        /// converted into, so the fly items' positions are in its local space.
        /// </summary>
        [Component("SafeArea")]
        public RectTransform SafeArea;

        [Component("SafeArea/HomePageContainer")]
        public Transform HomePageContainer;

        /// <summary>
        /// allowNull lets this be missing. OnResourceAddEffect returns early when it is null, while
        /// the other board-based handlers call TransformPoint on it directly and need it present.
        /// </summary>
        [Component("Board/GoodsLayer", allowNull: true)]
        public Transform GoodsLayer;

        /// <summary>
        /// Shown or hidden only by the SetGuideHelpMask event.
        /// </summary>
        [Component("SafeArea/GuideHelpMask")]
        public Transform GuideHelpMask;

        [GameObject("SafeArea/ButtonGM")]
        public GameObject ButtonGM;

        #endregion

        #region Fields

        /// <summary>
        /// Resolved when the layer object is constructed; CurrentSceneId is read when the page is
        /// built and again in OnMerge.
        /// </summary>
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        /// <summary>
        /// Set by CreateHomePage and cleared in OnClose; the handlers query target positions from
        /// it.
        /// </summary>
        private HomePage _homePage;

        /// <summary>
        /// Pool of resource fly items. It is topped up to ViewPreloadCount on open, and an item is
        /// taken for each particle and returned ResFlyDuration after its Play finishes. It is
        /// emptied on close.
        /// </summary>
        private readonly Queue<ResourcesFlyItem> _resourcesAddFlyItems = new();

        #endregion


        #region LifeCircle

        /// <summary>
        /// The base open runs first, then the page and the pool are awaited one after the other, so
        /// _homePage is set before the open reports success.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            // The GM button is visible only when the game config's release value is 0.
            ButtonGM.gameObject.SetActive(GameApp.Instance().GetGameConfig().release == 0);
            GuideHelpMask.gameObject.SetActive(false); // default closed

            await CreateHomePage();
            await CreateEffects();

            return true;
        }

        /// <summary>
        /// Effects and the page are recycled after the base close, and _homePage is nulled so a
        /// later open builds a fresh page.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();

            RecycleEffects();
            if (_homePage != null)
            {
                _homePage.Recycle();
            }
            _homePage = null;

            return true;
        }

        #endregion


        #region SubView

        /// <summary>
        /// Scene 1 gets MainHomePage and scene 2 gets MysteryHomePage. Any other id gets
        /// ActivityHomePage when SceneDef.IsActivityScene accepts it, and MainHomePage otherwise.
        /// For example, an id that is neither 1, 2 nor an activity scene falls back to
        /// MainHomePage.
        /// </summary>
        private async UniTask CreateHomePage()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            switch (sceneId)
            {
                case 1:
                {
                    var page = await CreateSubView<MainHomePage>(HomePageContainer);
                    _homePage = page;
                    break;
                }

                case 2:
                {
                    var page = await CreateSubView<MysteryHomePage>(HomePageContainer);
                    _homePage = page;
                    break;
                }

                default:
                {
                    // 简单兼容活动场景
                    if (SceneDef.IsActivityScene(sceneId))
                    {
                        var page = await CreateSubView<ActivityHomePage>(HomePageContainer);
                        _homePage = page;
                    }
                    else
                    {
                        var page = await CreateSubView<MainHomePage>(HomePageContainer);
                        _homePage = page;
                    }

                    break;
                }
            }
        }

        private async UniTask CreateEffects()
        {
            // Creates only the shortfall. With 3 items already queued, leftCount is 10 - 3 = 7.
            // Because OnClose clears the queue, a normal open creates all 10, each awaited one at
            // a time.
            if (_resourcesAddFlyItems.Count < ViewPreloadCount)
            {
                var leftCount = ViewPreloadCount - _resourcesAddFlyItems.Count;
                for (var i = 0; i < leftCount; i++)
                {
                    var flyItem = await CreateSubView<ResourcesFlyItem>(SafeArea);
                    _resourcesAddFlyItems.Enqueue(flyItem);
                }
            }
        }

        /// <summary>
        /// Recycles every queued item. Items still flying are not in the queue at that moment.
        /// </summary>
        private void RecycleEffects()
        {
            foreach (var flyItem in _resourcesAddFlyItems)
            {
                flyItem.Recycle();
            }

            _resourcesAddFlyItems.Clear();
        }

        #endregion


        #region Flying

        /// <summary>
        /// 飞行粒子动画
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="resourcesContext"></param>
        private async UniTaskVoid PlayResourcesAddParticle(Vector3 startPoint, Vector3 endPoint,
            ResourcesContext resourcesContext)
        {
            // A zero or negative count shows no particle. The sound is handled separately in
            // PlayResourcesAddSounds.
            if (resourcesContext.ResourcesCount <= 0) return;

            ResourcesFlyItem item;
            // When the pool is empty a new item is created. It is also enqueued afterwards, so the
            // pool can grow past ViewPreloadCount.
            if (_resourcesAddFlyItems.Count > 0)
            {
                item = _resourcesAddFlyItems.Dequeue();
            }
            else
            {
                item = await CreateSubView<ResourcesFlyItem>(SafeArea);
            }

            item.SetLocalPosition(startPoint);
            await item.Play(endPoint, resourcesContext.ResourcesCount, resourcesContext.ResourceType);

            // wait for playing
            await UniTask.Delay(ResFlyDuration, false, PlayerLoopTiming.Update,
                GetDestroyCancellationToken());

            _resourcesAddFlyItems.Enqueue(item);
        }

        /// <summary>
        /// 资源增加音效
        /// </summary>
        /// <param name="context"></param>
        private async UniTaskVoid PlayResourcesAddSounds(ResourcesContext context)
        {
            // Only Gold, Diamond and Power map to a sound; every other type keeps None and returns
            // without waiting.
            var soundId = SoundIdDef.None;
            switch (context.ResourceType)
            {
                case ResourceType.Gold:
                {
                    soundId = SoundIdDef.GoldGot;
                    break;
                }
                case ResourceType.Diamond:
                {
                    soundId = SoundIdDef.DiamondGot;
                    break;
                }
                case ResourceType.Power:
                {
                    soundId = SoundIdDef.PowerGot;
                    break;
                }
            }

            if (soundId == SoundIdDef.None) return;

            // wait for playing
            await UniTask.Delay(ResFlyDuration, false, PlayerLoopTiming.Update,
                GetDestroyCancellationToken());
            PlaySoundById(soundId);
        }

        /// <summary>
        /// 飞行动画 共用逻辑
        /// </summary>
        private void PlayResourcesAddAnimation(Vector3 localPoint, ResourceAddContext resCtx)
        {
            // CastleExp and HeroExp entries are skipped; every other entry gets a particle and a
            // sound from the same start point.
            foreach (var ctx in resCtx.ResourcesContexts)
            {
                if (ctx.ResourceType != ResourceType.CastleExp && ctx.ResourceType != ResourceType.HeroExp)
                {
                    this.PlayResourcesAddAnimation(ctx, localPoint);
                }
            }
        }

        /// <summary>
        /// 飞行动画 共用逻辑
        /// </summary>
        private void PlayResourcesAddAnimation(ResourcesContext ctx, Vector3 startPoint)
        {
            //请求HomePage获取目标位置信息
            var endPosition = _homePage.GetResourcesTargetPosition(ctx.ResourceType);

            // 粒子流动效果
            PlayResourcesAddParticle(startPoint, endPosition, ctx).Forget();
            // 音效
            PlayResourcesAddSounds(ctx).Forget();
        }

        /// <summary>
        /// 飞行动画 指定目标位置
        /// </summary>
        private void PlayResourcesAddAnimation(ResourcesContext ctx, Vector3 startPoint, Vector3 endPosition)
        {
            // 粒子流动效果
            PlayResourcesAddParticle(startPoint, endPosition, ctx).Forget();
            // 音效
            PlayResourcesAddSounds(ctx).Forget();
        }

        #endregion

        #region MaterialAddAnimation

        /// <summary>
        /// 材料产出动效
        /// </summary>
        /// <param name="entity"></param>
        private async UniTaskVoid PlayMaterialAddAnimation(GoodsEntity entity)
        {
            // The board tile centre goes GoodsLayer local to world, to screen with the scene
            // camera, then to SafeArea local with the UI camera. The home page target goes world
            // to screen to SafeArea local the same way.
            var game = GameApp.Instance();

            var worldPos = GoodsLayer.TransformPoint(entity.TileCenter);
            var screenPoint = game.SceneCamera.WorldToScreenPoint(worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, screenPoint, game.UICamera,
                out var localPoint);

            var targetPosition = _homePage.GetMaterialTargetPosition();
            var targetPoint = RectTransformUtility.WorldToScreenPoint(game.UICamera, targetPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, targetPoint, game.UICamera,
                out var endPosition);

            // The icon path comes from the goods entity's integer property 201.
            var path = GoodsUtils.GetGoodsResourcesPath(entity.GetIntProperty(201));
            var item = await PlayMaterialAddAnimation(path);
            item.DoArcMove(localPoint, endPosition);
        }

        #endregion

        #region Event

        /// <summary>
        /// Plays the handbook fly-in for a merged item only if the home page's handbook target
        /// state allows it, the item's scenes include the current one, and the album marks it
        /// UnLock while the entity is Stable.
        /// </summary>
        [Event(EventIdDef.HandBookMergeAnimation)]
        public void OnMerge(IEvent e)
        {
            // 是否达到条件
            if (!_homePage.GetHandBookTargetState()) return;

            var entity = e.GetContext() as GoodsEntity;
            // 判断是否解锁图鉴
            var photoAlbumModule = GetModule<PhotoAlbumModule>();
            var goodsCfgId = entity.GetIntProperty(201);
            // A null list means the goods are not tied to any scene, so the check below passes.
            var goodsSceneIds = GoodsUtils.GetGoodsSceneIds(goodsCfgId);
            
            // 与场景有关的材料，进入图鉴页面被由 HomeLevel 处理
            if (goodsSceneIds != null && !goodsSceneIds.Contains(_sceneModule.CurrentSceneId))
            {
                return;
            }

            // TryGetState returning -1 ends the handler with no animation.
            if (photoAlbumModule.TryGetState(goodsCfgId) == -1) //未开启
            {
                return;
            }

            if (photoAlbumModule.TryGetState(goodsCfgId) != (int) PhotoAlbumGoodState.UnLock ||
                entity.State != EntityDef.EntityState.Stable) //材料状态不为Stable停留
            {
                //材料未处于默认展示状态的话继续执行正常的整合材料飞铲子的方法
                return;
            }

            PlayGoodsAddAnimation(entity).Forget();
        }

        [Event(EventIdDef.HandBookUnLockNewViewAnimation)]
        public void OnHandBookUnLockNewViewAnimation(IEvent e)
        {
            if (!_homePage.GetHandBookTargetState()) return;

            // The context is read as a sequence of entity ids and copied to a list before the
            // loop.
            var goodsIds = ((IEnumerable<ulong>) e.GetContext()).ToList();
            var photoAlbumModule = GetModule<PhotoAlbumModule>();
            for (var i = 0; i < goodsIds.Count; i++)
            {
                var entity =
                    Singleton<HotfixApp>.Instance().GetEntityManager()
                        .GetEntity(EntityDef.EntityType.Goods, goodsIds[i]) as GoodsEntity;
                if (entity != null)
                {
                    var goodsId = entity.GetIntProperty(201);
                    // Ids with no goods entity are skipped. The rest animate only when their album
                    // state is UnLock and the entity is Stable.
                    if (photoAlbumModule.TryGetState(goodsId) != -1 &&
                        photoAlbumModule.TryGetState(goodsId) == (int) PhotoAlbumGoodState.UnLock &&
                        entity.State == EntityDef.EntityState.Stable)
                    {
                        PlayGoodsAddAnimation(entity).Forget();
                    }
                }
            }
        }


        /// <summary>
        /// 材料产出动效
        /// </summary>
        /// <param name="entity"></param>
        private async UniTaskVoid PlayGoodsAddAnimation(GoodsEntity entity)
        {
            // Same coordinate chain as PlayMaterialAddAnimation(GoodsEntity), but the destination
            // is the home page's handbook target instead of the material target.
            var worldPos = GoodsLayer.TransformPoint(entity.TileCenter);
            var screenPoint = GameApp.Instance().SceneCamera.WorldToScreenPoint(worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, screenPoint,
                GameApp.Instance().UICamera, out var localPoint);

            var targetPosition = _homePage.GetHandBookTargetPosition();

            var targetPoint =
                RectTransformUtility.WorldToScreenPoint(GameApp.Instance().UICamera, targetPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, targetPoint,
                GameApp.Instance().UICamera, out var endPosition);

            var path = GoodsUtils.GetGoodsResourcesPath(entity.GetIntProperty(201));

            var item = await PlayMaterialAddAnimation(path);
            item.DoArcMove(localPoint, endPosition);
        }


        /// <summary>
        /// Creates a top-level RawMaterialFlyItem with the icon path as its open context, tied to
        /// the layer's destroy token.
        /// </summary>
        private async UniTask<RawMaterialFlyItem> PlayMaterialAddAnimation(string iconPath)
        {
            return await CreateTopView<RawMaterialFlyItem>(GetDestroyCancellationToken(), (object)iconPath);
        }

        /// <summary>
        /// 响应资源飞行效果事件
        /// </summary>
        [Event(EventIdDef.ResourceAddEffect)]
        public async UniTaskVoid OnResourceAddEffect(IEvent e)
        {
            // Returns with nothing played if the board layer or the layer's own GameObject is
            // gone.
            if (GoodsLayer == null || GameObject == null)
                return;

            var ctx = e.GetContext() as ResourceAddEventContext;
            var positionDic = new Dictionary<ulong, Vector3>();

            var em = Singleton<HotfixApp>.Instance().GetEntityManager();
            var game = GameApp.Instance();

            // 准备阶段 拿到坐标
            foreach (var addContext in ctx.ResourceAddContexts)
            {
                var entity = em.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, addContext.EntityId);
                if (entity == null)
                {
                    Logger.Warning(LogTagDef.View, "PlayResourcesAddAnimation Try get entity:{0}, entity is not exist",
                        addContext.EntityId);
                    return;
                }

                var worldPos = GoodsLayer.TransformPoint(entity.TileCenter);
                var screenPoint = game.SceneCamera.WorldToScreenPoint(worldPos);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, screenPoint, game.UICamera,
                    out var localPoint);
                
                // 建造奖励移动位置
                if (addContext.EntityId > 0 && entity.GetIntProperty(210) == (int) ResFlyType.Wood)
                {
                    localPoint = new Vector2(localPoint.x + 1.3f, localPoint.y);
                }

                // Dictionary.Add throws on a duplicate key, so each EntityId may appear only once
                // per event.
                positionDic.Add(addContext.EntityId, localPoint);
            }

            // 等待延迟时间
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, false, PlayerLoopTiming.Update,
                    GetDestroyCancellationToken());
            }

            // 播放动效
            foreach (var addContext in ctx.ResourceAddContexts)
            {
                if (positionDic.TryGetValue(addContext.EntityId, out var position))
                {
                    PlayResourcesAddAnimation(position, addContext);
                }
            }
        }

        /// <summary>
        /// 材料接收动效
        /// </summary>
        [Event(EventIdDef.UIPlayEffect)]
        public async UniTaskVoid OnUIResourceAddEffect(IEvent e)
        {
            // Unlike the board handlers, StartPoint is already a world point in UI space. It goes
            // through the UI camera to the screen and then into SafeArea, and the home page
            // chooses each destination by resource type.
            var ctx = e.GetContext() as UIPlayEffectEventContext;

            // 等待延迟时间
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, false, PlayerLoopTiming.Update,
                    GetDestroyCancellationToken());
            }

            var game = GameApp.Instance();
            var camera = game.UICamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea,
                game.UICamera.WorldToScreenPoint(ctx.StartPoint),
                camera, out var localPoint);

            foreach (var resCtx in ctx.ResourcesContexts)
            {
                PlayResourcesAddAnimation(resCtx, localPoint);
            }
        }

        /// <summary>
        /// 材料接收动效
        /// </summary>
        [Event(EventIdDef.CustomUIPlayEffect)]
        public async UniTaskVoid OnCustomUIPlayEffect(IEvent e)
        {
            // Converts only StartPoint. EndPoint is handed to the particle unconverted, so it must
            // already be in the space the fly item uses.
            var ctx = e.GetContext() as CustomUIPlayEffectEventContext;

            // 等待延迟时间
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, false, PlayerLoopTiming.Update,
                    GetDestroyCancellationToken());
            }

            var game = GameApp.Instance();
            var camera = game.UICamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea,
                game.UICamera.WorldToScreenPoint(ctx.StartPoint),
                camera, out var localPoint);

            foreach (var resCtx in ctx.ResourcesContexts)
            {
                PlayResourcesAddAnimation(resCtx, localPoint, ctx.EndPoint);
            }
        }

        /// <summary>
        /// Converts both world positions through the UI camera into SafeArea space, then moves the
        /// icon from start to end with ctx.From passed along.
        /// </summary>
        [Event(EventIdDef.UIMaterialAdd)]
        public async UniTaskVoid OnUIMaterialAddAnimation(IEvent e)
        {
            var ctx = e.GetContext() as UIMaterialAddEventContext;

            var game = GameApp.Instance();
            var camera = game.UICamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea,
                game.UICamera.WorldToScreenPoint(ctx.StartPosition),
                camera, out var startPosition);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea,
                game.UICamera.WorldToScreenPoint(ctx.EndPosition),
                camera, out var endPosition);

            var item = await PlayMaterialAddAnimation(ctx.IconPath);
            item.DoUIMove(startPosition, endPosition, ctx.From);
        }
        
        [Event(EventIdDef.UseMaintainItem)]
        public async UniTaskVoid OnMaintainItemUseAnimation(IEvent e)
        {
            // The context is unboxed as a ulong; id 0 returns at once, as does an id with no goods
            // entity.
            var entityId = (ulong) e.GetContext();
            if (entityId <= 0) return;
            
            var goodsEntity =
                Singleton<HotfixApp>.Instance().GetEntityManager()
                    .GetEntity(EntityDef.EntityType.Goods, entityId) as GoodsEntity;
            if (goodsEntity == null) return;
            
            var game = GameApp.Instance();

            // The board point and the material target are computed as in PlayMaterialAddAnimation,
            // but DoLocalMove receives the UI target first and the board point second.
            var worldPos = GoodsLayer.TransformPoint(goodsEntity.TileCenter);
            var screenPoint = game.SceneCamera.WorldToScreenPoint(worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, screenPoint, game.UICamera,
                out var localPoint);
            
            var targetPosition = _homePage.GetMaterialTargetPosition();
            var targetPoint = RectTransformUtility.WorldToScreenPoint(game.UICamera, targetPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, targetPoint, game.UICamera,
                out var endPosition);
            // The icon comes from function value 1004, not from the entity's own properties.
            var path = GoodsUtils.GetGoodsResourcesPath(FunctionUtils.GetIntValue(1004));
            var item = await PlayMaterialAddAnimation(path);
            item.DoLocalMove(endPosition, localPoint);
        }

        [Event(EventIdDef.DropOtherSceneData)]
        public async UniTaskVoid OnDropOtherSceneData(IEvent e)
        {
            var ctx = e.GetContext() as DropOtherSceneDataContext;

            // The tile origin of StartPosition is converted into SafeArea space. If the screen
            // point cannot be mapped onto the rectangle, the conversion returns false and the
            // handler logs and stops.
            var worldPos = GoodsLayer.TransformPoint(TilesUtils.GetTileOrigin(ctx.StartPosition));
            var screenPoint = GameApp.Instance().SceneCamera.WorldToScreenPoint(worldPos);
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(SafeArea, screenPoint,
                GameApp.Instance().UICamera, out var endPosition))
            {
                Debug.LogError("OnDropOtherSceneData cannot get startPosition!");
                return;
            }
            
            var item = await CreateTopView<RawFlyItemMulti>(GetDestroyCancellationToken());
            // The converted board point is the second argument and the home page's goto position
            // the third; the item is awaited until DoArc finishes.
            await item.DoArc(ctx.GoodsIds, endPosition, _homePage.GetGotoPosition(),1145);
        }

        [Event(EventIdDef.MaterialAddAnimation)]
        public void OnMaterialAddAnimation(IEvent e)
        {
            // The context is cast to a GoodsEntity and the animation is fired without awaiting.
            var entity = e.GetContext() as GoodsEntity;
            PlayMaterialAddAnimation(entity).Forget();
        }

        [Event(EventIdDef.SetGuideHelpMask)]
        public void OnSetGuideHelpMask(IEvent e)
        {
            // The context is unboxed as a bool that sets the mask's active state.
            var isActive = (bool) e.GetContext();
            GuideHelpMask.transform.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// 领取材料飞向主界面
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.RawFlyItemToUI)]
        public async UniTaskVoid OnRawFlyItemToUI(IEvent e)
        {
            var entity = e.GetContext() as GoodsEntity;
            if (entity == null)
            {
                Debug.LogError("OnRawFlyItemToUI invalid context!");
                return;
            }

            // Property 208 gives the goods type, which picks both the home page target and the
            // movement style below.
            var goodsType = (GoodsTypeDef) entity.GetIntProperty(208);
            var worldPos = GoodsLayer.TransformPoint(entity.TileCenter);
            var screenPoint = GameApp.Instance().SceneCamera.WorldToScreenPoint(worldPos);
            // The start point is mapped through UIDef.UILevel's "Window" level instead of
            // SafeArea, while the end point comes straight from the home page.
            var startPosition = UIDef.UILevel.GetLocalPositionByScreenPoint("Window", screenPoint);
            var endPosition = _homePage.GetFlyItemTargetPosition(goodsType);
            var path = GoodsUtils.GetGoodsResourcesPath(entity.GetIntProperty(201));
            var item = await CreateTopView<RawFlyItem>(GetDestroyCancellationToken(), (object)path);
            // MaintainItem goods use DoArcMove1 and all others DoArcMove. The null-conditional
            // call skips the move when no item was created.
            if (goodsType == GoodsTypeDef.MaintainItem)
            {
                item?.DoArcMove1(startPosition, endPosition, goodsType);
            }
            else
            {
                item?.DoArcMove(startPosition, endPosition, goodsType);
            }
        }

        #endregion

        #region DebugCode

        // debug code
        [ComponentEvent("SafeArea/ButtonGM")]
        public async UniTaskVoid OnGMClick()
        {
            // Opens the GM window, waits until it is recycled, then logs whatever context it
            // returned.
            var window = await CreateTopView<GMWindow>(GetDestroyCancellationToken());
            var context = await window.WaitForRecycle(GetDestroyCancellationToken());
            Logger.Warning(LogTagDef.View, "GM window close {0}", context);
        }

        #endregion
    }
}
