/*
 * Builds and runs the board scene's views. On open it binds the scene camera, registers three UI
 * canvases and preloads effect pools. It then creates one view per goods entity, the saved
 * bubbles, and the shovel and sell drag tools, and on close it recycles all of them. Goods views
 * are held in _goodsViews, keyed by entity id; most event handlers look an id up there, log a
 * warning or return when it is missing, and otherwise forward the call to the view. Short-lived
 * popups and flying effects come from queues or ViewPool pools and are hidden and returned once
 * their clip or animation ends. Every camera move follows one rule: the world point under the
 * screen centre minus the target's world position is subtracted from the camera position and
 * passed to BoardMovement.SetEndCameraPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Scenes;
using Game.Scenes.Tiles;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules;
using Hotfix.Game.Modules.Common;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Objects.Effects;
using Hotfix.Game.Objects.Goods;
using Hotfix.Game.UI.Activity;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.UI.Task.DailyTask;
using Hotfix.Game.UI.Dialog;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Spirit;
using Hotfix.Game.UI.Order;
using Hotfix.Game.Modules.Castle;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.UI.Arrow;
using Hotfix.Game.UI.Guide;
using Clientproto;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Bubble;
using Hotfix.Game.Modules.BalloonPackage;
using UnityEngine;
using vFrame.Core.Events;
using XlsxConvert.Auto.GuideConf;
using App = vFrame.Core.Singletons.Singleton<Game.GameApp>;
using HotfixApp = Hotfix.Engine.Base.Singletons.Singleton<Hotfix.Engine.HotfixApp>;
using Logger = vFrame.Core.Loggers.Logger;
using View = Hotfix.Engine.Views.View;
using Area = Hotfix.Game.Modules.Scene.Area;

namespace Hotfix.Game.Scenes.Board
{
    /// <summary>
    /// Scene view for the merge board. The protected members, such as FogViews, CreateBuyLands,
    /// CreateSpiritViews and MovingTowardsFog, are open to derived scenes, and the event handlers
    /// below read and clear the same dictionaries.
    /// </summary>
    public class BoardScene : Engine.Views.SceneView
    {
        /// <summary>
        /// Fog views keyed by area id. Once an area reaches AreaState.Activation, RefreshFogViews
        /// plays the fog-disappear effect, then recycles the entry and removes it, and it refreshes
        /// the rest. OnFogClick and MovingTowardsFog look areas up here first.
        /// </summary>
        protected readonly Dictionary<int, BaseFogView> FogViews = new Dictionary<int, BaseFogView>();
        /// <summary>
        /// Purchase views for lands not yet bought, keyed by area id. CreateBuyLands fills this map
        /// with Dictionary.Add, which throws on a key already present. OnBuyLandEvent recycles and
        /// removes an entry when its land is bought, and OnFogClick falls back to this map when an
        /// area has no fog view.
        /// </summary>
        protected readonly Dictionary<int, BuyLandView> BuyLandViews = new Dictionary<int, BuyLandView>();
        /// <summary>
        /// Balloon panels paired with BuyLandViews under the same area id. CreateBuyLands adds both
        /// together, and OnBuyLandEvent removes the balloon only after it has removed the land
        /// view.
        /// </summary>
        protected readonly Dictionary<int, LandBalloonPackage> LandBalloons = new Dictionary<int, LandBalloonPackage>();
        
        /// <summary>
        /// Target size for the ResourceAddPopup and FlyGoodsEffect queues and for the GoodsBaseView
        /// and DroppedGoodsEffect pools. CreateEffects tops each queue up to this count rather than
        /// adding this many.
        /// </summary>
        private const int ViewPreloadCount = 10;
        /// <summary>
        /// Per-pool preload counts passed to ViewPool.PreloadViews in CreateEffects: 2 for workers,
        /// 20 each for the locked and unactivated goods effects, 5 for spirits and 5 for activity
        /// work effects.
        /// </summary>
        private const int WorkerPreloadCount = 2;
        private const int GoodsEffectPreloadCount = 20;
        private const int BubblePreloadCount = 5;
        private const int SpiritPreloadCount = 5;
        private const int WorkPreloadCount = 5;
        private const int MaxSpiritCount = 5;

        /// <summary>
        /// Context of the merge preview now running, or null. OnGoodsViewMergePreview refuses to
        /// start while it is set, and OnGoodsViewMergePreviewEnd stops the views listed in it and
        /// clears it, so start and end events are expected to alternate.
        /// </summary>
        private GoodsViewMergePreviewContext _previewContext;

        /// <summary>
        /// CreateEffects makes one instance of each of these and reuses it. Every triggering event
        /// moves the same view and plays it again, so overlapping events share one view and the
        /// later event moves it.
        /// </summary>
        private GoodsAppearEffect _goodsAppearEffect;
        private GoodsDisappearEffect _goodsDisappearEffect;
        private FogDisappearEffect _fogDisappearEffect;
        private SuperMergePopup _superMergePopup;

        /// <summary>
        /// Drag tools created once under the inactive CacheLayer. BeginShovel and BeginSell move a
        /// tool to GoodsLayer while it is dragged, and ResetShovel and ResetSell put it back.
        /// </summary>
        private ShovelView _shovelView;
        private SellView _sellView;
        
        /// <summary>
        /// Activity elves keyed first by activity id, then by bubble id. CreateActivityElf adds an
        /// inner map when it is first needed. OnActivityRefresh and OnClearActivityElf recycle an
        /// activity's elves and drop its inner map.
        /// </summary>
        private readonly Dictionary<int, Dictionary<ulong, ActivityElf>> _actElfDic =
            new Dictionary<int, Dictionary<ulong, ActivityElf>>();

        /// <summary>
        /// Modules are fetched once, when the scene object is constructed, through the static
        /// View.GetModule.
        /// </summary>
        private readonly AreaModule _areaModule = View.GetModule<AreaModule>();
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly BuyLandModule _landModule = View.GetModule<BuyLandModule>();
        private readonly BlockModule _blockModule = View.GetModule<BlockModule>();

        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        private readonly ActivityModule _actModule = View.GetModule<ActivityModule>();
        private readonly NpcModule _npcModule = View.GetModule<NpcModule>();
        private readonly CastleOperationModule _castleOperationModule = View.GetModule<CastleOperationModule>();

        /// <summary>
        /// Goods views keyed by entity id; nearly every goods event handler reads this map.
        /// CreateGoods is the only writer of new entries and refuses an id already present.
        /// RecycleAllGoods empties the map on close.
        /// </summary>
        private readonly Dictionary<ulong, GoodsView> _goodsViews = new Dictionary<ulong, GoodsView>();
        /// <summary>
        /// Bubble views keyed by bubble index. Entries are written with Add, which throws for an
        /// index already present, so OnCreateBubble checks ContainsKey before it creates anything.
        /// </summary>
        private readonly Dictionary<ulong, BubbleItem> _bubbleItem = new Dictionary<ulong, BubbleItem>();
        /// <summary>
        /// Spirit views keyed by SpiritId. CreateSpiritViews overwrites any existing entry for the
        /// same id, and OnBreakSpirit returns a view to ViewPool and removes it.
        /// </summary>
        private readonly Dictionary<int, SpiritView> _spirits = new Dictionary<int, SpiritView>();
        private readonly Dictionary<int, BalloonPackage> _balloonPackages = new Dictionary<int, BalloonPackage>();
        /// <summary>
        /// Hidden ResourceAddPopup views waiting for reuse. PlayResourceAddEffect dequeues one, or
        /// creates one when the queue is empty, shows it for one clip length, then hides it and
        /// enqueues it. After bursts the queue can therefore hold more than ViewPreloadCount.
        /// </summary>
        private readonly Queue<ResourceAddPopup> _resourceAddPopups = new Queue<ResourceAddPopup>();
        /// <summary>
        /// Hidden FlyGoodsEffect views, used the same way by PlayDropGoodsEffect: dequeued when a
        /// flight starts and enqueued again after Play completes.
        /// </summary>
        private readonly Queue<FlyGoodsEffect> _flyGoodsEffects = new Queue<FlyGoodsEffect>();
        /// <summary>
        /// Guide tip arrows and panels keyed by guide arrow id. OnShowGuideArrowTips adds them;
        /// OnRecycleGuideArrowTips removes one at a time and RecycleGuideArrows removes all on
        /// close.
        /// </summary>
        private Dictionary<int, GuideTipsArrow> _guideTipsArrows = new Dictionary<int, GuideTipsArrow>();

        /// <summary>
        /// Camera mover on the board background. Every camera move in this class ends in its
        /// SetEndCameraPoint, and OnSetSceneCameraDragState switches it together with
        /// BoardCollider2D.
        /// </summary>
        [Component("Board/BoardBG")]
        public global::Game.Scenes.BoardMovement BoardMovement;

        [Component("Board/BoardBG")]
        public BoxCollider2D BoardCollider2D;
        
        /// <summary>
        /// OnOpen assigns this to App.Instance().SceneCamera. Screen and world conversions
        /// elsewhere in the class go through that shared property; this field is read directly only
        /// for the camera position.
        /// </summary>
        [Component("BoardCamera")]
        public Camera BoardCamera;
        
        /// <summary>
        /// OnOpen passes this object's local position to TilesUtils as the default origin, before
        /// any goods view is placed on a tile.
        /// </summary>
        [Engine.UI.Attributes.GameObject("Board/BoardBG/Origin")]
        public UnityEngine.GameObject Origin;
        
        /// <summary>
        /// Parent of the goods views and the board effects. Tile coordinates from TilesUtils are
        /// local to this transform and are turned into world points with GoodsLayer.TransformPoint.
        /// </summary>
        [Component("Board/GoodsLayer")]
        public Transform GoodsLayer;
        
        /// <summary>
        /// OnOpen deactivates this layer. Views parked here, such as pool preloads and the idle
        /// shovel and sell tool, stay inactive in the hierarchy until they are moved elsewhere.
        /// </summary>
        [Component("CacheLayer")]
        public Transform CacheLayer;
        
        /// <summary>
        /// Holds the fog-disappear effect and the land purchase views.
        /// </summary>
        [Component("Board/AirLayer")]
        public Transform AirLayer;
        
        /// <summary>
        /// Registered as the "Object" canvas. Most popups and the navigation arrow live here, and
        /// screen-to-local conversions for placing them use this rect.
        /// </summary>
        [Component("Board/UIObject")]
        public RectTransform UIObject;
        
        /// <summary>
        /// Registered as "ObjectHigh". Activity elves are created and positioned in its local
        /// space.
        /// </summary>
        [Component("Board/UIObjectHigh")]
        public RectTransform UIObjectHigh;
        
        /// <summary>
        /// Registered as "FloatUIObject". Parent for spirits and balloon packages.
        /// </summary>
        [Component("Board/FloatUIObject")]
        public RectTransform FloatUIObject;
        
        /// <summary>
        /// The one navigation arrow on screen at a time. OnAddSceneEntityArrow and
        /// OnThemeMoveCameraToGoods recycle the previous arrow before placing a new one, and
        /// closing the photo info dialog recycles it too.
        /// </summary>
        private ArrowItem _arrowItem;

        /// <summary>
        /// Setup runs strictly in sequence. The base view opens first, and CacheLayer is switched
        /// off before pools are preloaded into it. The scene camera and tile origin are set before
        /// any goods view is positioned, and the canvases are registered before CreateBubbleViews
        /// asks the UI manager for "Object". Returns true once every awaited step has completed.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            
            CacheLayer.gameObject.SetActive(false);
            
            App.Instance().SceneCamera = BoardCamera;
            TilesUtils.SetDefaultOrigin(Origin.transform.localPosition);
            
            var uiManager = HotfixApp.Instance().GetUIManager();
            uiManager.AddCanvas("Object", UIObject);
            uiManager.AddCanvas("ObjectHigh", UIObjectHigh);
            uiManager.AddCanvas("FloatUIObject", FloatUIObject);
            
            // Effects are created first, so the single effects and popup queues exist before the
            // goods views. CreateEffects sends the LoadingType.Effects event as its last step.
            await CreateEffects();
            await CreateGoodsViews();
            await CreateBubbleViews();
            
            await CreateShovel();
            await CreateSellView();

            return true;
        }

        /// <summary>
        /// Tears down what OnOpen and the event handlers created: spirits, goods, effects and
        /// pools, popups, bubbles, balloons, land views, drag tools, guide arrows and activity
        /// elves. Then it unregisters the "Object" canvas and returns true.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            
            RecycleSpiritViews();
            RecycleAllGoods();
            RecycleEffects();
            RecycleResourceAddPopups();
            RecycleBubbles();
            RecycleBalloonPackage();
            RecycleBuyLands();
            RecycleShovel();
            RecycleSellView();
            RecycleGuideArrows();
            RecycleAllActivityElf();
            
            HotfixApp.Instance().GetUIManager().RemoveCanvas("Object");

            return true;
        }
        
        // 创建棋盘铲子
        private async UniTask CreateShovel()
        {
            // The tool is created only once, and a later open reuses it. It stays under the
            // inactive CacheLayer until BeginShovel moves it.
            if (_shovelView != null)
            {
                return;
            }

            var shovel = await CreateSubView<ShovelView>(CacheLayer);
            _shovelView = shovel;
        }
        
        // 回收棋盘铲子
        private void RecycleShovel()
        {
            // Does nothing when no shovel was ever created.
            if (_shovelView == null)
            {
                return;
            }

            _shovelView.Recycle();
        }
        
        // 创建出售
        private async UniTask CreateSellView()
        {
            // Same once-only pattern as CreateShovel, for the sell tool; it waits under CacheLayer
            // until BeginSell moves it.
            if (_sellView != null)
            {
                return;
            }

            var sellView = await CreateSubView<SellView>(CacheLayer);
            _sellView = sellView;
        }
        
        // 回收出售
        private void RecycleSellView()
        {
            // Does nothing when no sell tool was ever created.
            if (_sellView == null)
            {
                return;
            }

            _sellView.Recycle();
        }

        /// <summary>
        /// Each single effect is created only when its field is null, and each queue is topped up
        /// to ViewPreloadCount, so running this again after RecycleEffects rebuilds what was
        /// released. The shared ViewPool pools are then preloaded under CacheLayer, one awaited
        /// call after another. The loading event for effects is sent last.
        /// </summary>
        private async UniTask CreateEffects()
        {
            if (_goodsAppearEffect == null)
            {
                var e = await CreateSubView<GoodsAppearEffect>(GoodsLayer);
                _goodsAppearEffect = e;
            }

            if (_goodsDisappearEffect == null)
            {
                var e = await CreateSubView<GoodsDisappearEffect>(GoodsLayer);
                _goodsDisappearEffect = e;
            }

            if (_fogDisappearEffect == null)
            {
                var e = await CreateSubView<FogDisappearEffect>(AirLayer);
                _fogDisappearEffect = e;
            }

            if (_superMergePopup == null)
            {
                var e = await CreateSubView<SuperMergePopup>(UIObject);
                _superMergePopup = e;
                // Stays hidden until OnSuperMergeEffect shows it for one clip length.
                _superMergePopup.SetVisible(false);
            }

            if (_resourceAddPopups.Count < ViewPreloadCount)
            {
                // Example: with 3 popups still queued, leftCount is 10 - 3 = 7, so seven new
                // hidden popups are enqueued and the queue reaches 10.
                var leftCount = ViewPreloadCount - _resourceAddPopups.Count;
                for (int i = 0; i < leftCount; i++)
                {
                    var popup = await CreateSubView<ResourceAddPopup>(UIObject);
                    popup.SetVisible(false);
                    _resourceAddPopups.Enqueue(popup);
                }
            }

            if (_flyGoodsEffects.Count < ViewPreloadCount)
            {
                var leftCount = ViewPreloadCount - _flyGoodsEffects.Count;
                for (int i = 0; i < leftCount; i++)
                {
                    // Fly effects sit under GoodsLayer because PlayDropGoodsEffect places them
                    // with tile-local coordinates.
                    var popup = await CreateSubView<FlyGoodsEffect>(GoodsLayer);
                    popup.SetVisible(false);
                    _flyGoodsEffects.Enqueue(popup);
                }
            }
            
            // preload
            await ViewPool<GoodsBaseView>.Shared.PreloadViews(this, CacheLayer, ViewPreloadCount);
            // Every pool is filled under the inactive CacheLayer, with counts from the constants
            // above.
            await ViewPool<DroppedGoodsEffect>.Shared.PreloadViews(this, CacheLayer, ViewPreloadCount);
            await ViewPool<GoodsLockedEffect>.Shared.PreloadViews(this, CacheLayer, GoodsEffectPreloadCount);
            await ViewPool<GoodsUnactivatedEffect>.Shared.PreloadViews(this, CacheLayer, GoodsEffectPreloadCount);
            await ViewPool<NormalWorkerEffect>.Shared.PreloadViews(this, CacheLayer, WorkerPreloadCount);
            await ViewPool<SpiritView>.Shared.PreloadViews(this, CacheLayer, SpiritPreloadCount);
            await ViewPool<ActivityWorkEffect>.Shared.PreloadViews(this, CacheLayer, WorkPreloadCount);
            
            // Both counts default to 0, so the effects stage reports no progress numbers, unlike
            // the goods stage.
            SendLoadingEvent(LoadingType.Effects);
        }

        /// <summary>
        /// Recycles each single effect and nulls its field so the next CreateEffects makes a fresh
        /// one. Then it recycles and empties both queues and asks each shared ViewPool pool to
        /// recycle its views.
        /// </summary>
        private void RecycleEffects()
        {
            if (_goodsAppearEffect != null)
            {
                _goodsAppearEffect.Recycle();
                _goodsAppearEffect = null;
            }

            if (_goodsDisappearEffect != null)
            {
                _goodsDisappearEffect.Recycle();
                _goodsDisappearEffect = null;
            }
            
            if (_fogDisappearEffect != null)
            {
                _fogDisappearEffect.Recycle();
                _fogDisappearEffect = null;
            }

            if (_superMergePopup != null)
            {
                _superMergePopup.Recycle();
                _superMergePopup = null;
            }

            foreach (var popup in _resourceAddPopups)
            {
                popup.Recycle();
            }
            _resourceAddPopups.Clear();

            foreach (var popup in _flyGoodsEffects)
            {
                popup.Recycle();
            }
            _flyGoodsEffects.Clear();

            ViewPool<GoodsBaseView>.Shared.RecycleViews();
            ViewPool<DroppedGoodsEffect>.Shared.RecycleViews();
            ViewPool<GoodsLockedEffect>.Shared.RecycleViews();
            ViewPool<GoodsUnactivatedEffect>.Shared.RecycleViews();
            ViewPool<NormalWorkerEffect>.Shared.RecycleViews();
            ViewPool<SpiritView>.Shared.RecycleViews();
            ViewPool<ActivityWorkEffect>.Shared.RecycleViews();
        }
        
        /// <summary>
        /// Recycles every popup still in the queue, then empties it.
        /// </summary>
        private void RecycleResourceAddPopups()
        {
            foreach (var popup in _resourceAddPopups)
            {
                popup.Recycle();
            }
            _resourceAddPopups.Clear();
        }

        /// <summary>
        /// Creates one view per goods id from the goods module, awaiting each in turn. The ids are
        /// copied to a list first so the total is known for the progress event. For example, with 4
        /// ids whose entities all exist, the loading events report 1/4, 2/4, 3/4 and 4/4. Ids with
        /// no entity are skipped and send no event.
        /// </summary>
        private async UniTask CreateGoodsViews()
        {
            var finishCount = 0;

            var entityIds = _goodsModule.GetAllGoods();
            var mgr = HotfixApp.Instance().GetEntityManager();
            // A null id collection ends the goods stage before any LoadingType.Goods event is
            // sent.
            if (entityIds == null)
            {
                return;
            }
            
            var eIds = entityIds.ToList();
            foreach (var entityId in eIds)
            {
                var entity = mgr.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, entityId);
                if (entity != null)
                {
                    // finishCount rises after each awaited CreateGoods, whether it returned a view
                    // or null.
                    await CreateGoods(entity, GoodsViewState.Noraml);
                    finishCount = finishCount + 1;
                    SendLoadingEvent(LoadingType.Goods, eIds.Count, finishCount);
                }
            }
        }

        /// <summary>
        /// Creates a view on the "Object" canvas for each saved bubble of this scene, one at a
        /// time. Bubbles flagged as belonging to another scene are skipped;
        /// OnCreateOtherSceneBubble creates them later and clears the flag. A null bubble list
        /// means there is nothing to create.
        /// </summary>
        private async UniTask CreateBubbleViews()
        {
            var context = _bubbleModule.GetAllBubbleData();
            if (context == null)
            {
                return;
            }
            var bubbleParent = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object");
            foreach (var bubbleData in context)
            {
                if (bubbleData.IsOtherSceneFlag)
                {
                    continue;
                }
                
                var view = await CreateSubView<BubbleItem>(bubbleParent, bubbleData.BubbleIndex);
                view.SetLocalPosition(bubbleData.LocalPosition);
                // Add throws if two bubbles share an index.
                _bubbleItem.Add(bubbleData.BubbleIndex, view);
            }
        }

        /// <summary>
        /// Null entries are skipped, and the map is emptied afterwards either way.
        /// </summary>
        private void RecycleBubbles()
        {
            foreach (var view in _bubbleItem)
            {
                if (view.Value == null)
                {
                    continue;
                }

                view.Value.Recycle();
            }
            _bubbleItem.Clear();
        }
        
        /// <summary>
        /// Recycles every non-null goods view, then empties the map so a later CreateGoods can
        /// register the same ids again.
        /// </summary>
        private void RecycleAllGoods()
        {
            foreach (var view in _goodsViews.Where(kv => kv.Value != null))
            {
                view.Value.Recycle();
            }
            _goodsViews.Clear();
        }

        /// <summary>
        /// Reads the view class from string property 202 of the entity and creates it under
        /// GoodsLayer, passing a GoodsViewContext with the id and initial state. It then registers
        /// the view, places it on the entity's tile and awaits its first Refresh. It returns null
        /// with a warning when the entity already has a view or when CreateSubView gives nothing
        /// that casts to GoodsView, and callers skip such entities.
        /// </summary>
        private async UniTask<GoodsView> CreateGoods(GoodsEntity entity, GoodsViewState initState)
        {
            if (_goodsViews.ContainsKey(entity.EntityId))
            {
                Logger.Warning(LogTagDef.View, "Create entity {0} twice", entity.EntityId);
                return null;
            }

            // A null or empty property falls back to "GoodsView". Example: a value of
            // "BuildableGoods" becomes "Hotfix.Game.Objects.Goods.BuildableGoods".
            var goodsTypeName = entity.GetStringProperty(202);
            goodsTypeName = !string.IsNullOrEmpty(goodsTypeName) ? goodsTypeName : "GoodsView";
            goodsTypeName = $"Hotfix.Game.Objects.Goods.{goodsTypeName}";
            
            // Type.GetType with a namespace-qualified name and no assembly name searches only the
            // calling assembly and the core library. Every goods view class named by property 202
            // must therefore be found there.
            var viewType = Type.GetType(goodsTypeName);
            var viewContext = new GoodsViewContext(entity.EntityId, initState);
            var view = await CreateSubView(viewType, GoodsLayer, viewContext) as GoodsView;

            if (view == null)
            {
                Logger.Warning(LogTagDef.View, "Create goods {0} failed", goodsTypeName);
                return null;
            }

            // Goods on grids the block module flags are drawn on the "Operation" sorting layer
            // from the start.
            if (_blockModule.IsContainerLayerChangeGrid(entity.Location))
            {
                view.SetSortingLayerRecursive("Operation");
            }
            
            // The view is registered before the awaited Refresh, so events handled while Refresh
            // is pending already find it.
            _goodsViews[entity.EntityId] = view;
            view.SetTilePosition(entity.Location);
            await view.Refresh();
            
            // Views on grids the block module marks as hidden are created invisible.
            // OnCompleteGuideGroup makes them visible again and clears those grids.
            if (_blockModule.IsHideGoodsView(entity.Location))
            {
                view.SetVisible(false);
            }

            return view;
        }

        /// <summary>
        /// Wraps the stage and its progress counts in a LoadingContext and dispatches it as
        /// EventIdDef.UILoadingChange through the app's event dispatcher.
        /// </summary>
        protected void SendLoadingEvent(LoadingType type, int loadingCount = 0, int loadingFinishCount = 0)
        {
            var loadingContext = new LoadingContext(type, loadingCount, loadingFinishCount);
            App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UILoadingChange, loadingContext);
        }

        /// <summary>
        /// 创建精灵
        /// </summary>
        protected async UniTask CreateSpiritViews(SpiritContext context)
        {
            // A pooled SpiritView is reused when UserSpirit() accepts it. A pooled view it rejects
            // goes back into the pool, and a new view is created under FloatUIObject instead, as
            // also happens when the pool yields null.
            var spirit = await ViewPool<SpiritView>.Shared.Dequeue();
            if (spirit == null || !spirit.UserSpirit())
            {
                if (spirit != null && !spirit.UserSpirit())
                {
                    ViewPool<SpiritView>.Shared.Enqueue(spirit);
                }

                spirit = await CreateSubView<SpiritView>(FloatUIObject);
            }

            // Any existing entry for the same SpiritId is overwritten with the new view.
            if (_spirits.ContainsKey(context.SpiritId) == false)
            {
                _spirits.Add(context.SpiritId, spirit);
            }
            else
            {
                _spirits[context.SpiritId] = spirit;
            }

            // Pooled views were preloaded under CacheLayer, so the view is moved under
            // FloatUIObject before the awaited Refresh with the context.
            spirit.PlaceToParent(FloatUIObject, false);
            await spirit.Refresh(context);
        }

        /// <summary>
        /// Recycles each spirit and empties the map. OnBreakSpirit differs: it returns a single
        /// spirit to the pool.
        /// </summary>
        protected void RecycleSpiritViews()
        {
            foreach (var spirit in _spirits)
            {
                spirit.Value.Recycle();
            }
            _spirits.Clear();
        }

        /// <summary>
        /// Recycles each balloon package still registered and empties the map.
        /// </summary>
        protected void RecycleBalloonPackage()
        {
            foreach (var balloonPackage in _balloonPackages)
            {
                balloonPackage.Value.Recycle();
            }
            _balloonPackages.Clear();
        }

        public void OnEnterScene()
        {
            BuildingGoodsChanged();
        }

        /// <summary>
        /// For each building entity from the goods module, compares the game server stamp with long
        /// property 216 plus int property 215. When the stamp has reached that sum, the matching
        /// view is told to complete at once. Example: with 216 = 1000 and 215 = 60, a stamp of 1059
        /// skips the entity and 1060 completes it. Entities without a view are skipped. The type
        /// checks run in the order written, so only the first matching branch acts.
        /// </summary>
        private void BuildingGoodsChanged()
        {
            var buildingEntityList = _goodsModule.FilterBuildingEntity();
            if (buildingEntityList == null || buildingEntityList.Count <= 0)
            {
                return;
            }

            var serverTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            foreach (var entity in buildingEntityList)
            {
                var buildingEndTime = entity.GetLongProperty(216);
                var buildDuration = entity.GetIntProperty(215);
                if (serverTime < (buildingEndTime + buildDuration))
                {
                    continue;
                }

                if (!_goodsViews.TryGetValue(entity.EntityId, out var goodsBaseView))
                {
                    continue;
                }

                if (goodsBaseView is BuildableGoods buildableGoods)
                {
                    buildableGoods.CompletedImmediately();
                }
                else if (goodsBaseView is ActivityBuildableGoods activityBuildableGoods)
                {
                    activityBuildableGoods.CompletedImmediately();
                }
                else if (goodsBaseView is MineralResourcesBuildableGoods mineralResourcesBuildableGoods)
                {
                    mineralResourcesBuildableGoods.CompletedImmediately();
                }
                else if (goodsBaseView is CastleBuildingGoods castleBuildingGoods)
                {
                    castleBuildingGoods.CompletedImmediately();
                }
                else if (goodsBaseView is AdGoods adGoods)
                {
                    adGoods.CompletedImmediately();
                }
            }
        }
        
        /// <summary>
        /// Works on each land of the scene that is not bought and has a transform named "Fog-" plus
        /// its area id in landTransDic; area 12 looks up "Fog-12". For each, it creates a purchase
        /// view under AirLayer at that transform's local position, and a balloon panel on the
        /// "Object" canvas at the world position of its child "Pos". Lands missing the transform or
        /// the Pos child are skipped, views are created one at a time, and an empty land list
        /// returns at once.
        /// </summary>
        protected async UniTask CreateBuyLands(int sceneId, Dictionary<string, Transform> landTransDic)
        {
            var landDatas = _landModule.GetLandListBySceneId(sceneId);
            if (landDatas.Count == 0)
            {
                return;
            }
            var balloonParent = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object");
            foreach (var land in landDatas)
            {
                if (land.IsBuy() || !landTransDic.TryGetValue($"Fog-{land.AreaId}", out var trans)) continue;
                var pos = trans.Find("Pos");
                if (pos == null) continue;
                // The land's PrefabPath is taken relative to Assets/Bundles/Scenes/.
                var prefabPath = global::Game.Utils.PathUtils.Combine("Assets/Bundles/Scenes/", land.PrefabPath);
                var buyLandView = await CreateSubView<BuyLandView>(AirLayer, prefabPath,false, land);
                var landBalloonPackage = await CreateSubView<LandBalloonPackage>(balloonParent, land);
                buyLandView.SetLocalPosition(trans.localPosition);
                BuyLandViews.Add(land.AreaId, buyLandView);
                landBalloonPackage.SetPanelPosition(pos.position,Vector2.zero);
                LandBalloons.Add(land.AreaId,landBalloonPackage);
            }
        }

        /// <summary>
        /// Recycles the non-null land views and balloons, then empties both maps.
        /// </summary>
        private void RecycleBuyLands()
        {
            foreach (var buyLandView in BuyLandViews.Values)
            {
                if (buyLandView != null)
                {
                    buyLandView.Recycle();
                }
            }

            foreach (var ball in LandBalloons.Values)
            {
                if (ball != null)
                {
                    ball.Recycle();
                }
            }
            BuyLandViews.Clear();
            LandBalloons.Clear();
        }
        
        // 回收活动小精灵
        private void RecycleAllActivityElf()
        {
            // Each inner map's elves are recycled and the map cleared before the outer map is
            // cleared; null elves are skipped.
            foreach (var elfPair in _actElfDic.Values)
            {
                foreach (var elf in elfPair.Values)
                {
                    elf?.Recycle();
                }

                elfPair.Clear();
            }

            _actElfDic.Clear();
        }

        /// <summary>
        /// Refreshes each listed goods view in turn, awaiting each Refresh, so a later view
        /// refreshes only after the earlier ones finish. Ids without a view are logged and skipped.
        /// </summary>
        [Event(EventIdDef.GoodsViewUpdate)]
        public async UniTaskVoid OnGoodsViewUpdate(IEvent e)
        {
            var context = e.GetContext() as IEnumerable<ulong>;
            foreach (var id in context)
            {
                if (!_goodsViews.TryGetValue(id, out var view))
                {
                    Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", id);
                    continue;
                }

                await view.Refresh();
            }
        }

        /// <summary>
        /// Plays the push reaction on each listed view. The context must be a List&lt;ulong&gt;,
        /// and missing views are logged and skipped.
        /// </summary>
        [Event(EventIdDef.GoodsViewBePushed)]
        public void OnGoodsViewBePushed(IEvent e)
        {
            var context = e.GetContext() as List<ulong>;
            foreach (var id in context)
            {
                if (!_goodsViews.TryGetValue(id, out var view))
                {
                    Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", id);
                    continue;
                }

                view.Push();
            }
        }

        /// <summary>
        /// Plays the remove animation toward context.TargetLocation on each listed view; missing
        /// views are logged and skipped.
        /// </summary>
        [Event(EventIdDef.GoodsViewRemove)]
        public void OnGoodsViewRemove(IEvent e)
        {
            var context = e.GetContext() as GoodsViewRemoveContext;
            var entityIds = context.EntityIds;
            for (var i = 0; i < entityIds.Count; i++)
            {
                var entityId = entityIds[i];
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    Logger.Warning(LogTagDef.View, "Try remove entity:{0}, cannot find view", entityId);
                    continue;
                }

                view.PlayRemoveAnim(context.TargetLocation);
            }
        }
        
        /// <summary>
        /// Same lookup as OnGoodsViewRemove, but plays the merge-remove animation toward the merge
        /// target.
        /// </summary>
        [Event(EventIdDef.GoodsViewMergeRemove)]
        public void OnGoodsViewMergeRemove(IEvent e)
        {
            var context = e.GetContext() as GoodsViewRemoveContext;
            var entityIds = context.EntityIds;
            for (var i = 0; i < entityIds.Count; i++)
            {
                var entityId = entityIds[i];
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    Logger.Warning(LogTagDef.View, "Try remove entity:{0}, cannot find view", entityId);
                    continue;
                }

                view.PlayMergeRemoveAnim(context.TargetLocation);
            }
        }

        /// <summary>
        /// Removes views with no animation. Interactive is switched off before Recycle, so each
        /// view is non-interactive while it is returned.
        /// </summary>
        [Event(EventIdDef.GoodsViewDirectRemove)]
        public void OnGoodsViewDirectRemove(IEvent e)
        {
            var context = e.GetContext() as GoodsViewRemoveContext;
            var entityIds = context.EntityIds;
            for (var i = 0; i < entityIds.Count; i++)
            {
                var entityId = entityIds[i];
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    Logger.Warning(LogTagDef.View, "Try remove entity:{0}, cannot find view", entityId);
                    continue;
                }

                view.Interactive = false;
                view.Recycle();
            }
        }

        /// <summary>
        /// Waits ctx.Delay first, then creates views for the listed ids one at a time. Ids that
        /// already have a view, or whose entity no longer exists, are logged and skipped. New views
        /// start in the AppearAnim state when ctx.PlayAppearAnim is set. The dropped effect starts
        /// without being awaited, but ShowInfo is awaited, so ids after ShowInfoEntityId are
        /// created only after its ShowInfo completes.
        /// </summary>
        [Event(EventIdDef.GoodsViewAdd)]
        public async UniTaskVoid OnGoodsViewAdd(IEvent e)
        {
            var ctx = e.GetContext() as GoodsViewAddContext;
            var entityIds = ctx.EntityIds;
            if (ctx.Delay > 0)
            {
                // UniTask.Delay takes milliseconds here. If the token from
                // GetDestroyCancellationToken is cancelled, it throws OperationCanceledException
                // and the remaining steps do not run.
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }

            for (var i = 0; i < entityIds.Count; i++)
            {
                var entityId = entityIds[i];
                if (_goodsViews.TryGetValue(entityId, out _))
                {
                    Logger.Warning(LogTagDef.View, "Try add entity:{0}, view already exist", entityId);
                    continue;
                }

                var mgr = HotfixApp.Instance().GetEntityManager();
                var entity = mgr.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, entityId);
                if (entity == null)
                {
                    Logger.Warning(LogTagDef.View, "OnGoodsViewAdd Try get entity:{0}, entity is not exist", entityId);
                    continue;
                }
                // CreateGoods returns null for a duplicate or a failed view type, and such
                // entities are skipped.
                var goodsView = await CreateGoods(entity, ctx.PlayAppearAnim ? GoodsViewState.AppearAnim : GoodsViewState.Noraml);
                if (goodsView == null)
                {
                    continue;
                }
                if (ctx.DroppedEffect)
                {
                    goodsView.PlayDroppedEffect().Forget();
                }
                if (entity.EntityId == ctx.ShowInfoEntityId)
                {
                    await goodsView.ShowInfo();
                }
            }
        }

        /// <summary>
        /// Starts a merge preview only when none is running. The context is stored before the first
        /// await, so a second preview event that arrives while views are still starting is
        /// rejected. An end event arriving then can also stop the views started so far. Missing
        /// views are logged and skipped.
        /// </summary>
        [Event(EventIdDef.GoodsViewMergePreview)]
        public async UniTaskVoid OnGoodsViewMergePreview(IEvent e)
        {
            if (_previewContext != null)
            {
                Logger.Debug(LogTagDef.View, "GoodsView merge preview is running");
                return;
            }
            _previewContext = e.GetContext() as GoodsViewMergePreviewContext;
            foreach (var entityId in _previewContext.EntityIds)
            {
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    Logger.Warning(LogTagDef.View, "HandleGoodsViewMergePreview entity:{0}, cannot find view",
                        entityId);
                    continue;
                }

                await view.StartMergePreview(_previewContext.TargetLocation);
            }
        }

        /// <summary>
        /// Stops the preview on the ids recorded when it started, not on ids from this event, then
        /// clears the stored context so a new preview may start. With no preview running it only
        /// logs.
        /// </summary>
        [Event(EventIdDef.GoodsViewMergePreviewEnd)]
        public void OnGoodsViewMergePreviewEnd(IEvent e)
        {
            if (_previewContext == null)
            {
                Logger.Debug(LogTagDef.View, "GoodsView merge preview is not running");
                return;
            }

            foreach (var entityId in _previewContext.EntityIds)
            {
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    Logger.Warning(LogTagDef.View, "HandleGoodsViewMergePreviewEnd entity:{0}, cannot find view",
                        entityId);
                    continue;
                }

                view.StopMergePreview();
            }

            _previewContext = null;
        }

        /// <summary>
        /// A context that is not a boxed ulong is read as id 0 and looked up like any other id. A
        /// found view is recycled with no animation.
        /// </summary>
        [Event(SysEventIdDef.OnGoodsDisappear)]
        public void OnGoodsDisappear(IEvent e)
        {
            var entityId = (ulong)((e.GetContext() is ulong) ? (ulong)e.GetContext() : 0);
            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try handle disappear entity:{0}, cannot find view", entityId);
                return;
            }

            view.Recycle();
        }

        /// <summary>
        /// Same id extraction as OnGoodsDisappear; it forwards the click to the view and awaits it.
        /// </summary>
        [Event(SysEventIdDef.OnGoodsClick)]
        public async UniTaskVoid OnGoodsClick(IEvent e)
        {
            var entityId = (ulong)((e.GetContext() is ulong) ? (ulong)e.GetContext() : 0);
            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try handle disappear entity:{0}, cannot find view", entityId);
                return;
            }

            await view.Click();
        }

        /// <summary>
        /// The context must be a boxed ulong. The direct unboxing cast throws InvalidCastException
        /// for any other type and NullReferenceException for null.
        /// </summary>
        [Event(EventIdDef.SingleGoodsViewUpdate)]
        public async UniTaskVoid OnSingleGoodsViewUpdate(IEvent e)
        {
            var entityId = (ulong)e.GetContext();
            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", entityId);
                return;
            }

            await view.Refresh();
        }

        /// <summary>
        /// Single-id form of OnGoodsViewBePushed, with the same unboxing rule as
        /// OnSingleGoodsViewUpdate.
        /// </summary>
        [Event(EventIdDef.SingleGoodsViewBePushed)]
        public void OnSingleGoodsViewBePushed(IEvent e)
        {
            var entityId = (ulong)e.GetContext();
            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", entityId);
                return;
            }

            view.Push();
        }

        /// <summary>
        /// A goods drag arrives as begin, then repeated moving events, then end and complete. Begin
        /// and moving carry a GoodsViewMovingContext; end and complete carry a bare boxed ulong id.
        /// </summary>
        [Event(EventIdDef.GoodsViewMovingBegin)]
        public void OnGoodsViewMovingBegin(IEvent e)
        {
            var context = e.GetContext() as GoodsViewMovingContext;
            if (!_goodsViews.TryGetValue(context.EntityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", context.EntityId);
                return;
            }

            view.MovingBegin();
        }

        /// <summary>
        /// Awaits the view's Moving toward context.MovingLocation.
        /// </summary>
        [Event(EventIdDef.GoodsViewMoving)]
        public async UniTaskVoid OnGoodsViewMoving(IEvent e)
        {
            var context = e.GetContext() as GoodsViewMovingContext;
            if (!_goodsViews.TryGetValue(context.EntityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", context.EntityId);
                return;
            }

            await view.Moving(context.MovingLocation);
        }

        /// <summary>
        /// Ends the drag on the view; the id must be a boxed ulong.
        /// </summary>
        [Event(EventIdDef.GoodsViewMovingEnd)]
        public void OnGoodsViewMovingEnd(IEvent e)
        {
            var entityId = (ulong)e.GetContext();
            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", entityId);
                return;
            }

            view.MovingEnd();
        }

        /// <summary>
        /// Final step after a drag, with the same id rule as OnGoodsViewMovingEnd.
        /// </summary>
        [Event(SysEventIdDef.OnGoodsMovingComplete)]
        public void OnGoodsMovingComplete(IEvent e)
        {
            var entityId = (ulong)e.GetContext();
            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update entity:{0}, cannot find view", entityId);
                return;
            }

            view.MovingComplete();
        }

        /// <summary>
        /// First pass: for each area in state Activation that still has a fog view, the shared
        /// fog-disappear effect is moved to the fog and played. Then the fog's OnActivateArea is
        /// awaited, and the fog is recycled and dropped from FogViews. Removing entries here works
        /// because the loop walks the area list, not the dictionary. Second pass: each remaining
        /// non-null fog view is refreshed in turn.
        /// </summary>
        private async UniTask RefreshFogViews()
        {
            var areas = _areaModule.GetAreas(AreaType.All);
            foreach (var area in areas)
            {
                if (area.State != AreaState.Activation)
                {
                    continue;
                }

                if (FogViews.TryGetValue(area.Id, out var fogView))
                {
                    _fogDisappearEffect.SetLocalPosition(fogView.GetLocalPosition());
                    _fogDisappearEffect.PlayEffect();
                    await fogView.OnActivateArea();
                    fogView.Recycle();
                    FogViews.Remove(area.Id);
                }
            }

            foreach (var fogView in FogViews.Values)
            {
                if (fogView == null)
                {
                    continue;
                }

                await fogView.Refresh();
            }
        }

        /// <summary>
        /// Fog state changed; both passes of RefreshFogViews run in sequence.
        /// </summary>
        [Event(EventIdDef.FogUpdate)]
        public async UniTaskVoid OnSceneLevelChange(IEvent e)
        {
            await RefreshFogViews();
        }

        /// <summary>
        /// The context is an area id as a boxed int. A fog view takes the click first. An area with
        /// no fog but with an unbought land view opens that view instead, and an area with neither
        /// is logged.
        /// </summary>
        [Event(SysEventIdDef.OnFogClick)]
        public async UniTaskVoid OnFogClick(IEvent e)
        {
            var areaId = (int)e.GetContext();
            if (!FogViews.TryGetValue(areaId, out var view))
            {
                if (BuyLandViews.TryGetValue(areaId, out var buyView))
                {
                    buyView.OnClick();
                    return;
                }
                Logger.Warning(LogTagDef.View, "Try update area:{0}, cannot find view", areaId);
                return;
            }

            await view.OnClick();
        }

        /// <summary>
        /// Centres the camera on an area's fog. The world point under the screen centre minus the
        /// fog's world position is the distance to travel, and subtracting it from the camera
        /// position gives the end point. Example: with the centre at (5, 3) and the fog at (8, 1),
        /// the difference is (-3, 2), so a camera at (5, 3) heads to (8, 1). Only x and y change;
        /// the camera keeps its z.
        /// </summary>
        protected void MovingTowardsFog(int areaId)
        {
            Logger.Info(LogTagDef.View, "MovingTowardsFog AreaId {0}", areaId);

            if (!FogViews.TryGetValue(areaId, out var view))
            {
                Logger.Warning(LogTagDef.View, "Try update area:{0}, cannot find view", areaId);
                return;
            }

            var mousePoint = App.Instance().SceneCamera.ScreenToWorldPoint(
                new Vector3(Screen.width / 2f, Screen.height / 2f)) - view.GetWorldPosition();
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(mousePoint.x, mousePoint.y), 3);
        }

        /// <summary>
        /// Event entry for MovingTowardsFog; the context is an area id as a boxed int.
        /// </summary>
        [Event(EventIdDef.SceneMovingTowardsFog)]
        public void OnSceneMovingTowardsFog(IEvent e)
        {
            var areaId = (int)e.GetContext();
            Logger.Info(LogTagDef.View, "OnSceneMovingTowardsFog AreaId {0}", areaId);
            MovingTowardsFog(areaId);
        }

        /// <summary>
        /// Waits ctx.Delay, then replays the single appear effect at ctx.Position; the next event
        /// moves the same view.
        /// </summary>
        [Event(EventIdDef.MergeAppearEffect)]
        public async UniTaskVoid OnMergeAppearEffect(IEvent e)
        {
            var ctx = e.GetContext() as EffectViewEventContext;
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }
            _goodsAppearEffect.SetLocalPosition(ctx.Position);
            _goodsAppearEffect.PlayEffect();
        }

        /// <summary>
        /// Same as OnMergeAppearEffect, for the disappear effect.
        /// </summary>
        [Event(EventIdDef.MergeDisappearEffect)]
        public async UniTaskVoid OnMergeDisappearEffect(IEvent e)
        {
            var ctx = e.GetContext() as EffectViewEventContext;
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }
            _goodsDisappearEffect.SetLocalPosition(ctx.Position);
            _goodsDisappearEffect.PlayEffect();
        }
        
        /// <summary>
        /// Same pattern for the fog effect; RefreshFogViews also moves and replays this view.
        /// </summary>
        [Event(EventIdDef.FogDisappearEffect)]
        public async UniTaskVoid OnFogDisappearEffect(IEvent e)
        {
            var ctx = e.GetContext() as EffectViewEventContext;
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }
            _fogDisappearEffect.SetLocalPosition(ctx.Position);
            _fogDisappearEffect.PlayEffect();
        }

        /// <summary>
        /// Shows one resource popup. After the optional delay it takes a hidden popup from the
        /// queue, or creates one when the queue is empty, and sets the count, the resource type and
        /// the panel position from wp and offset. It then waits one clip length, hides the popup
        /// and queues it for reuse.
        /// </summary>
        private async UniTask PlayResourceAddEffect(int delay, Vector3 wp, Vector3 offset, ResourceType resourceType, int addCount)
        {
            if (delay > 0)
            {
                await UniTask.Delay(delay, cancellationToken: GetDestroyCancellationToken());
            }
            ResourceAddPopup popup;
            if (_resourceAddPopups.Count > 0)
            {
                popup = _resourceAddPopups.Dequeue();
                popup.SetVisible(true);
            }
            else
            {
                popup = await CreateSubView<ResourceAddPopup>(UIObject);
            }
            popup.SetAddCount(addCount);
            popup.SetResourceType(resourceType);
            popup.SetPanelPosition(wp,offset);
            // GetClipLength is read as seconds and converted with TimeSpan.FromSeconds.
            await UniTask.Delay(TimeSpan.FromSeconds(popup.GetClipLength()), cancellationToken: GetDestroyCancellationToken());
            popup.SetVisible(false);
            _resourceAddPopups.Enqueue(popup);
        }

        /// <summary>
        /// Plays the popups for one entity one after another. The delay grows by 100 ms per
        /// resource, and each call waits out its popup's whole clip. With three resources, the
        /// second starts 100 ms after the first clip ends and the third 200 ms after the second
        /// ends.
        /// </summary>
        private async UniTaskVoid PlayResourceAddEffect(Vector3 wp, ResourceAddContext resourceAddContext)
        {
            var delay = 0;
            foreach (var resourceContext in resourceAddContext.ResourcesContexts)
            {
                await PlayResourceAddEffect(delay, wp, GoodsDef.PopupOffset, resourceContext.ResourceType, resourceContext.ResourcesCount);
                delay += 100;
            }
        }

        /// <summary>
        /// Works out every popup position before any delay. Each entity's TileOrigin in GoodsLayer
        /// becomes a world point, shifted by (+1.3, +1) when the id is nonzero and the entity's int
        /// property 210 equals 2. A single missing entity logs and ends the whole handler, so no
        /// popups play for that batch. After ctx.Delay, each entity's popups start without being
        /// awaited, so different entities play at the same time.
        /// </summary>
        [Event(EventIdDef.ResourceAddEffect)]
        public async UniTaskVoid OnResourceAddEffect(IEvent e)
        {
            var ctx = e.GetContext() as ResourceAddEventContext;
            var positionDic = new Dictionary<ulong, Vector3>();
            var entityManager = HotfixApp.Instance().GetEntityManager();
            foreach (var resourceAddContext in ctx.ResourceAddContexts)
            {
                var entity = entityManager.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, resourceAddContext.EntityId);
                if (entity == null)
                {
                    Logger.Warning(LogTagDef.View,
                        "PlayResourceAddEffect Try get entity:{0}, entity is not exist",
                        resourceAddContext.EntityId);
                    return;
                }
                var popUpPos = GoodsLayer.TransformPoint(entity.TileOrigin);
                if (resourceAddContext.EntityId > 0 && entity.GetIntProperty(210) == 2)
                {
                    popUpPos = new Vector3(popUpPos.x+1.3f,popUpPos.y+1f,popUpPos.z);
                }
                // Add throws if two contexts in the batch share an entity id.
                positionDic.Add(resourceAddContext.EntityId,popUpPos);
            }

            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }

            foreach (var resourceAdd in ctx.ResourceAddContexts)
            {
                if (positionDic.TryGetValue(resourceAdd.EntityId, out var wp))
                {
                    PlayResourceAddEffect(wp, resourceAdd).Forget();
                }
            }
        }

        /// <summary>
        /// Only ExhibitionGoods views react. The camera is centred on the view, and after 1500 ms
        /// the upgrade effect plays. A new LevelUpPopup, made for this event and not pooled, then
        /// shows above the goods for one clip length and is recycled.
        /// </summary>
        [Event(EventIdDef.LevelUpEffect)]
        public async UniTaskVoid OnLevelUpEffect(IEvent e)
        {

            var ctx = e.GetContext() as LevelUpContext;
            if (!_goodsViews.TryGetValue(ctx.EntityId, out var view))
            {
                return;
            }

            if (view is not ExhibitionGoods goodsView)
            {
                return;
            }

            var mousePoint = App.Instance().SceneCamera.ScreenToWorldPoint(
                new Vector3(Screen.width / 2f, Screen.height / 2f)) - view.GetTransformPosition();
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(mousePoint.x, mousePoint.y), 3);
            await UniTask.Delay(1500, cancellationToken: GetDestroyCancellationToken());
            goodsView.PlayUpgradeEffect();
            var popup = await CreateSubView<LevelUpPopup>(UIObject, ctx);
            popup.SetPanelPosition(view.GetTransformPosition(), GoodsDef.PopupOffsetHigh);
            await UniTask.Delay(TimeSpan.FromSeconds(popup.GetClipLength()), cancellationToken: GetDestroyCancellationToken());
            popup.Recycle();
        }
        
        /// <summary>
        /// Like the popup part of OnResourceAddEffect, but ctx.Pos is used as given, and the popups
        /// play one after another with 0, 100 and 200 ms of extra delay, as in the per-entity
        /// overload.
        /// </summary>
        [Event(EventIdDef.UIResourceAddEffect)]
        public async UniTaskVoid OnUIResourceAddEffect(IEvent e)
        {
            var ctx = e.GetContext() as UIResourceAddContext;
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }
            var pos = ctx.Pos;
            var delay = 0;
            foreach (var resourceAdd in ctx.ResourcesContexts)
            {
                await PlayResourceAddEffect(delay, pos, GoodsDef.PopupOffset, resourceAdd.ResourceType, resourceAdd.ResourcesCount);
                delay += 100;
            }
        }
        
        /// <summary>
        /// Unknown types are ignored. After the delay, the single SuperMergePopup is placed at the
        /// tile origin of ctx.Location converted to a world point and given the merge type. It is
        /// shown for one clip length, then hidden and kept for the next event.
        /// </summary>
        [Event(EventIdDef.SuperMergeEffect)]
        public async UniTaskVoid OnSuperMergeEffect(IEvent e)
        {
            var ctx = e.GetContext() as SuperMergeContext;
            if (ctx.SuperMergeType == SuperMergeType.Unknown)
            {
                return;
            }
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }
            var original = TilesUtils.GetTileOrigin(ctx.Location);
            var wp = GoodsLayer.TransformPoint(original);
            _superMergePopup.SetPanelPosition(wp,GoodsDef.PopupOffset);
            _superMergePopup.SetSuperMergeType(ctx.SuperMergeType);
            _superMergePopup.SetVisible(true);
            await UniTask.Delay(TimeSpan.FromSeconds(_superMergePopup.GetClipLength()), cancellationToken: GetDestroyCancellationToken());
            _superMergePopup.SetVisible(false);
        }

        /// <summary>
        /// Same pool pattern as PlayResourceAddEffect, for flying goods. The effect starts at the
        /// tile origin of start, local to GoodsLayer, and is given the goods id. Once Play toward
        /// target completes, it is hidden and queued again.
        /// </summary>
        private async UniTaskVoid PlayDropGoodsEffect(int goodsId, Vector2Int start, Vector2Int target)
        {
            FlyGoodsEffect popup;
            if (_flyGoodsEffects.Count > 0)
            {
                popup = _flyGoodsEffects.Dequeue();
                popup.SetVisible(true);
            }
            else
            {
                popup = await CreateSubView<FlyGoodsEffect>(GoodsLayer);
            }
            popup.SetLocalPosition(TilesUtils.GetTileOrigin(start));
            popup.SetGoodsId(goodsId);
            await popup.Play(target);
            popup.SetVisible(false);
            _flyGoodsEffects.Enqueue(popup);
        }

        /// <summary>
        /// GoodsIds and Targets are paired by index, so Targets needs at least as many items as
        /// GoodsIds or the indexing throws. After the one shared delay, all flights start together
        /// from StartLocation.
        /// </summary>
        [Event(EventIdDef.DropGoodsEffect)]
        public async UniTaskVoid OnDropGoodsEffect(IEvent e)
        {
            var ctx = e.GetContext() as DropGoodsContext;
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }

            for (var i = 0; i < ctx.GoodsIds.Count; i++)
            {
                var id = ctx.GoodsIds[i];
                var target = ctx.Targets[i];
                PlayDropGoodsEffect(id, ctx.StartLocation, target).Forget();
            }
        }

        /// <summary>
        /// Id 0 is ignored; for a ulong, &lt;= 0 matches only 0. The candidates are all other goods
        /// whose int property 208 equals 5, gathered first. Each is then re-read and re-checked,
        /// and collected with CollectClick(false, false) 50 ms after the previous collect finished.
        /// Candidates without a CollectionAbleGoods view, or already collected, are skipped. Three
        /// candidates take at least 150 ms plus their collect times.
        /// </summary>
        [Event(EventIdDef.MaterialCollect)]
        public async UniTaskVoid OnMaterialCollect(IEvent e)
        {
            var entityId = (ulong)e.GetContext();
            if (entityId <= 0)
            {
                return;
            }

            var goodsEntityMgr = HotfixApp.Instance().GetEntityManager();
            var allgoods = _goodsModule.GetAllGoods();
            var collectionAbleIds = new List<ulong>();
            
            foreach (var tmpEntityId in allgoods)
            {
                if (entityId == tmpEntityId)
                {
                    continue;
                }
                var goodsEntity = goodsEntityMgr.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, tmpEntityId);
                if (goodsEntity != null && goodsEntity.GetIntProperty(208) == 5)
                {
                    collectionAbleIds.Add(tmpEntityId);
                }
            }

            foreach (var collectionAbleId in collectionAbleIds)
            {
                // 刷新避免消失自动回收影响到正在播的动效
                var goodsEntity = goodsEntityMgr.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, collectionAbleId);
                if (goodsEntity == null || (goodsEntity.GetIntProperty(208) != 5))
                {
                    continue;
                }
                
                // 判断是否正在收集
                if (!_goodsViews.TryGetValue(collectionAbleId, out var goodsView))
                {
                    continue;
                }

                var newCollectionGoodsViews = goodsView as CollectionAbleGoods;
                if (null == newCollectionGoodsViews)
                {
                    continue;
                }
                
                if (newCollectionGoodsViews.IsCollected())
                {
                    continue;
                }

                await UniTask.Delay(50, cancellationToken: GetDestroyCancellationToken());
                await newCollectionGoodsViews.CollectClick(false, false);
            }
        }

        /// <summary>
        /// Needs views for both the craftsman and the target, and the craftsman view must be
        /// CraftsmenGoods. A BuildableGoods, MineralResourcesBuildableGoods or CastleBuildingGoods
        /// target is told to start work with ctx.ReduceTimes; with any other target only the
        /// craftsman animates. After the pause, the goods module settles the work and each started
        /// target completes. The craftsman completes its own animation only when the module
        /// returned false.
        /// </summary>
        [Event(EventIdDef.CraftsWorkingStart)]
        public async UniTaskVoid OnCraftsmenWorkingStart(IEvent e)
        {
            var ctx = e.GetContext() as CraftsmenWorkingContext;
            if (!_goodsViews.TryGetValue(ctx.EntityId, out var goodsView))
            {
                return;
            }

            if (!_goodsViews.TryGetValue(ctx.TargetEntityId, out var tGoodsView))
            {
                return;
            }
            
            if (goodsView is not CraftsmenGoods craftsmenGoodsView)
            {
                return;
            }

            BuildableGoods buildGoodsView = null;
            if (tGoodsView is BuildableGoods tGoodsView1)
            {
                buildGoodsView = tGoodsView1;
                await buildGoodsView.CraftsmenWorkingStart(ctx.ReduceTimes);
            }

            MineralResourcesBuildableGoods mineralGoodsView = null;
            if (tGoodsView is MineralResourcesBuildableGoods goodsView1)
            {
                mineralGoodsView = goodsView1;
                await mineralGoodsView.CraftsmenWorkingStart(ctx.ReduceTimes);
            }

            CastleBuildingGoods castleBuildingGoods = null;
            if (tGoodsView is CastleBuildingGoods castleBuilding)
            {
                castleBuildingGoods = castleBuilding;
                await castleBuilding.CraftsmenWorkingStart(ctx.ReduceTimes);
            }
            
            craftsmenGoodsView.CraftsmenWorkingStart();

            // 建筑时间过短无法表现工匠、建筑剩余时间显示效果
            await UniTask.Delay(1000, cancellationToken: GetDestroyCancellationToken());
            
            var workComplete = _goodsModule.CraftsmenWorkingComplete(ctx);

            buildGoodsView?.CraftsmenWorkingComplete();
            mineralGoodsView?.CraftsmenWorkingComplete();
            castleBuildingGoods?.CraftsmenWorkingComplete();
            
            if (!workComplete)
            {
                await craftsmenGoodsView.CraftsmenWorkingComplete();
            }
        }

        /// <summary>
        /// 收到生成精灵的消息
        /// </summary>
        [Event(EventIdDef.AppearSpirit)]
        public async UniTaskVoid OnSpiritAppear(IEvent e)
        {
            // Spirits for other scenes are skipped and the rest are created one at a time. A
            // context that is not a List<SpiritContext> ends the handler.
            var context = e.GetContext() as List<SpiritContext>;
            if (context == null)
            {
                return;
            }
            foreach (var spiritData in context)
            {
                if (spiritData.SceneId != _sceneModule.CurrentSceneId)
                {
                    continue;
                }
                
                await CreateSpiritViews(spiritData);
            }
        }
        
        // 添加气泡剪头
        [Event(EventIdDef.AddBalloonPackage)]
        public async UniTaskVoid OnAddBalloonPackage(IEvent e)
        {
            // The context is a balloon id as a boxed int. The view is created and registered
            // first. If the balloon module has no data for it, the view keeps the position it was
            // created with and is not refreshed. Otherwise the tile centre of its location is
            // taken through world and screen space into UIObject local space, and the view is
            // placed 350 units above that point.
            var context = e.GetContext();
            if (context == null)
            {
                return;
            }
            var balloonId = (int)context;
            var view = await CreateSubView<BalloonPackage>(FloatUIObject, balloonId);
            if (view == null)
            {
                return;
            }
            // Add throws when the same balloon id is added twice without a remove in between.
            _balloonPackages.Add(balloonId,view);
            //根据位置调整气泡在屏幕位置
            var balloonMessage = View.GetModule<BalloonPackageModule>().GetBallPackage(balloonId);
            if (balloonMessage == null)
            {
                return;
            }
            var goodsLocalPosition = TilesUtils.GetTileCenter(balloonMessage.Location);
            var goodsPosition = GoodsLayer.transform.TransformPoint(goodsLocalPosition);
            //世界坐标转屏幕坐标
            var goodsScreenPosition = App.Instance().SceneCamera.WorldToScreenPoint(goodsPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UIObject, goodsScreenPosition,
                App.Instance().SceneCamera, out var goodsLocalPoint);
            view.SetLocalPosition(new Vector2(goodsLocalPoint.x, goodsLocalPoint.y + 350));
            await view.Refresh();
        }
        
        // 删除气泡剪头
        [Event(EventIdDef.RemoveBalloonPackage)]
        public void OnRemoveBallPackage(IEvent e)
        {
            // A null context is ignored; otherwise the context must be a boxed int.
            var context = e.GetContext();
            if (context == null)
            {
                return;
            }
            var balloonId = (int)context;
            _balloonPackages.Remove(balloonId);
        }
        
        // 检查动画是否在界面范围内
        [Event(EventIdDef.CheckUIInScreen)]
        public void OnCheckUIInScreen(IEvent e)
        {
            // When the UI element at ctx.ScreenPoint, of size ctx.SizeDelta, would cross the
            // padded screen edges, the camera moves by the world offset that brings it back
            // inside. SetEndCameraPoint gets 8 as its second argument here, not the 3 used when
            // centring.
            var ctx = e.GetContext() as UIInScreenContext;
            if (IsUIInScreen(ctx.ScreenPoint,ctx.SizeDelta, out var offset))
            {
                return;
            }
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(offset.x, offset.y), 8);
        }

        //屏幕左边距
        private static readonly float PaddingX = Screen.width * 0.083f * (Screen.width / 1334f);
        //屏幕上边距
        private static readonly float PaddingY = Screen.height * 0.125f * (Screen.height / 750f);
        
        // 检查RectTransform是否在屏幕范围
        private bool IsUIInScreen(Vector3 screenPoint,Vector2 sizeDelta,out Vector3 offset)
        {
            // Clamps screenPoint into the allowed area and reports whether clamping was needed.
            // Horizontally, the point must stay at least half the scaled width plus PaddingX from
            // each side. Vertically, it must stay at least PaddingY above the bottom and leave
            // room for the scaled height plus PaddingY below the top.
            var isInScreen = true;
            var scale = BoardMovement.GetScale();
            
            var main = App.Instance().SceneCamera;
            var goal = screenPoint;
            // Example: on a 1334 px wide screen, PaddingX is 1334 × 0.083 × 1 ≈ 110.7. A 200 px
            // wide element at scale 1 gives leftOffset 210.7 and maxRight 1123.3, so x = 1200 is
            // clamped to 1123.3 and the method returns false.
            var leftOffset = sizeDelta.x * scale * 0.5f + PaddingX;
            var maxRight = Screen.width - leftOffset;
            // Example: a 750 px tall screen gives PaddingY = 750 × 0.125 × 1 = 93.75, and a 100 px
            // tall element at scale 1 gives maxUp = 750 - 100 - 93.75 = 556.25.
            var maxUp = Screen.height - sizeDelta.y * scale-PaddingY;
            
            if (screenPoint.x > maxRight)
            {
                goal.x = maxRight;
                isInScreen = false;
            }
            else if (screenPoint.x < leftOffset)
            {
                goal.x = leftOffset;
                isInScreen = false;
            }

            if (screenPoint.y > maxUp)
            {
                goal.y = maxUp;
                isInScreen = false;
            }
            else if (screenPoint.y < PaddingY)
            {
                goal.y = PaddingY;
                isInScreen = false;
            }
            //需要移动的距离
            offset = main.ScreenToWorldPoint(goal) - main.ScreenToWorldPoint(screenPoint);
            return isInScreen;
        }
        
        /// <summary>
        /// Centres the camera on an entity's goods view using the same screen-centre difference as
        /// MovingTowardsFog. It does nothing when the entity has no view.
        /// </summary>
        private void MoveSceneToLookGoods(GoodsEntity goodsEntity)
        {
            if (!_goodsViews.TryGetValue(goodsEntity.EntityId, out var view))
            {
                return;
            }
            var mousePoint = App.Instance().SceneCamera.ScreenToWorldPoint(
                new Vector3(Screen.width / 2f, Screen.height / 2f)) - view.GetTransformPosition();
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(mousePoint.x, mousePoint.y), 3);
        }

        private void MoveSceneToLookGoodsV2(GoodsEntity goodsEntity)
        {
            if (!_goodsViews.TryGetValue(goodsEntity.EntityId, out var view))
            {
                return;
            }
            var mousePoint = App.Instance().SceneCamera.ScreenToWorldPoint(
                new Vector3(Screen.width / 2f, Screen.height / 2f)) - view.GetTransformPosition();
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(mousePoint.x - 1.5f, mousePoint.y - 2), 3);
        }
        
        /// <summary>
        /// Same centring rule, aimed at a UI object's world position; no view lookup is needed.
        /// </summary>
        protected void MoveSceneToLookUIObject(UIObject uiObject)
        {
            var mousePoint = App.Instance().SceneCamera.ScreenToWorldPoint(
                new Vector3(Screen.width / 2f, Screen.height / 2f)) - uiObject.GetWorldPosition();
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(mousePoint.x, mousePoint.y), 3);
        }
        
        /// <summary>
        /// A context that is not a GoodsEntity is ignored.
        /// </summary>
        [Event(EventIdDef.SceneMoveToEntity)]
        public void OnMoveSceneToLookGoods(IEvent e)
        {
            var goodsEntity = e.GetContext() as GoodsEntity;
            if (goodsEntity == null)
            {
                return;
            }
            MoveSceneToLookGoods(goodsEntity);
        }

        /// <summary>
        /// A context that is not a UIObject is ignored.
        /// </summary>
        [Event(EventIdDef.SceneMoveToUIObject)]
        public void OnMoveSceneToLookUIObject(IEvent e)
        {
            var uiObject = e.GetContext() as UIObject;
            if (uiObject == null)
            {
                return;
            }
            MoveSceneToLookUIObject(uiObject);
        }
        
        //添加场景导航箭头
        [Event(EventIdDef.AddSceneEntityArrow)]
        public async UniTaskVoid OnAddSceneEntityArrow(IEvent e)
        {
            // Does nothing while a guide runs. Otherwise it recycles the previous arrow and tries
            // the find keys in order. Keys below 100 search by goods type, with a FindOther
            // fallback through CheckAndGetOreGoodsEntity when the type search finds nothing; keys
            // of 100 or more search by goods id. A later key that matches replaces an earlier
            // match. A lone FindShop key, or no match at all, is forwarded as
            // EventIdDef.AddUIArrow.
            if (View.GetModule<GuideModule>().IsGuiding())
            {
                return;
            }

            if (_arrowItem)
            {
                _arrowItem.Recycle();
            }

            // The context must be a DailyTaskFindType; the direct cast throws InvalidCastException
            // for any other type.
            var findType = (DailyTaskFindType)e.GetContext();
            var module = View.GetModule<GoodsModule>();
            GoodsEntity goodsEntity = null;
            int finalKeyType = 0;

            // FindType[0] is read here, so the list must hold at least one key.
            if (findType.FindType.Count <= 1 &&
                findType.FindType[0] == (int)DailyTaskFindType.FindTypeEnum.FindShop)
            {
                App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AddUIArrow, findType);
                return;
            }

            foreach (var keyType in findType.FindType)
            {
                if (keyType < 100)
                {
                    if (module.FilterGoodsEntityByGoodsType(keyType) is GoodsEntity targetGoodsEntity)
                    {
                        goodsEntity = targetGoodsEntity;
                        finalKeyType = keyType;
                    }
                    else if (keyType == (int)DailyTaskFindType.FindTypeEnum.FindOther)
                    {
                        goodsEntity = CheckAndGetOreGoodsEntity(7);
                        if (goodsEntity != null)
                        {
                            finalKeyType = keyType;
                        }
                    }
                }
                else
                {
                    if (module.FilterGoodsEntityByGoodsId(keyType) is GoodsEntity targetGoodsEntity)
                    {
                        goodsEntity = targetGoodsEntity;
                        finalKeyType = keyType;
                    }
                }
            }

            // The arrow goes above the goods. The tile centre is taken through world and screen
            // space into UIObject local space. For FindHero it is then lifted by PopupOffset.y
            // plus 100. When int property 210 exceeds 1, it is shifted by PopupOffset.x and lifted
            // by PopupOffset.y plus 30; otherwise it is lifted by PopupOffset.y minus 20. The
            // arrow is turned 180 degrees before it is placed.
            if (goodsEntity != null)
            {
                MoveSceneToLookGoods(goodsEntity);
                var app = App.Instance();
                var originPos = goodsEntity.TileCenter;
                var worldPos = GoodsLayer.TransformPoint(originPos);
                var screenPos = app.SceneCamera.WorldToScreenPoint(worldPos);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(UIObject, screenPos,
                    app.SceneCamera, out var pos);
                if (finalKeyType == (int)DailyTaskFindType.FindTypeEnum.FindHero)
                {
                    pos = new Vector3(pos.x, GoodsDef.PopupOffset.y + 100 + pos.y, 0);
                }
                else if (goodsEntity.GetIntProperty(210) > 1)
                {
                    pos = new Vector3(pos.x + GoodsDef.PopupOffset.x, GoodsDef.PopupOffset.y + 30 + pos.y, 0);
                }
                else
                {
                    pos = new Vector3(pos.x, GoodsDef.PopupOffset.y - 20 + pos.y, 0);
                }

                var newArrow = await CreateSubView<ArrowItem>(UIObject);
                _arrowItem = newArrow;
                _arrowItem.Rotate(180);
                _arrowItem.SetLocalPosition(pos);
            }
            else
            {
                App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AddUIArrow, findType);
            }
        }

        /// <summary>
        /// Looks up the goods id the module reports for goodsType and returns the board entity with
        /// that id. When the reported id is 0 or less, it falls back to whatever
        /// FilterGoodsEntityByGoodsType(14) returns as a GoodsEntity, or null.
        /// </summary>
        private GoodsEntity CheckAndGetOreGoodsEntity(int goodsType)
        {
            var goodsModule = View.GetModule<GoodsModule>();
            var consOreGoodsId = goodsModule.CheckAndGetGoodsIdByType(goodsType);
            if (consOreGoodsId <= 0)
            {
                if (goodsModule.FilterGoodsEntityByGoodsType(14) is GoodsEntity goodsEntity)
                {
                    return goodsEntity;
                }

                return null;
            }

            return goodsModule.FilterGoodsEntityByGoodsId(consOreGoodsId) as GoodsEntity;
        }

        [Event(SysEventIdDef.ClosePhotoGoodsInfoDialog)]
        public void OnClosePhotoGoodsInfoDialog(IEvent e)
        {
            // Closing the photo goods info dialog recycles the navigation arrow when one exists.
            if (_arrowItem)
            {
                _arrowItem.Recycle();
            }
        }
        
        //更新任何处于收钱状态的建筑, 如果没有处于收钱状态的建筑，直接退出，如果存在，依次延时位移过去
        [Event(EventIdDef.RefreshBuildingToPaymentStatus)]
        public async UniTaskVoid OnRefreshBuildingToPaymentStatus(IEvent e)
        {
            // Works on the single entity that FilterBuildingTimeLeastEntity picks; 0 means none.
            // The camera moves before the view lookup, and MoveSceneToLookGoods itself does
            // nothing when there is no view. BuildableGoods and MineralResourcesBuildableGoods
            // views refresh their payment status; other views are left unchanged.
            var entityId = _goodsModule.FilterBuildingTimeLeastEntity();
            if (entityId <= 0)
            {
                return;
            }
            if (HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, entityId) is not GoodsEntity goodsEntity)
            {
                return;
            }
            //移动场景观察
            MoveSceneToLookGoods(goodsEntity);
            if (!_goodsViews.TryGetValue(goodsEntity.EntityId, out var view))
            {
                return;
            }
            if (view is BuildableGoods buildableGoods)
            {
                await buildableGoods.RefreshPaymentStatus();
            }

            if (view is MineralResourcesBuildableGoods mineralResourcesBuildableGoods)
            {
                await mineralResourcesBuildableGoods.RefreshPaymentStatus();
            }
        }
        
        //位移到某个物件
        [Event(EventIdDef.MoveCameraToLookGoods)]
        public void OnMoveCameraToLookGoods(IEvent e)
        {
            // The context must be a boxed ulong. Id 0, or an id that is not a goods entity, is
            // ignored.
            var entityId = (ulong)e.GetContext();
            if (entityId <= 0)
            {
                return;
            }
            if (HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, entityId) is not GoodsEntity goodsEntity)
            {
                return;
            }
            //移动场景观察
            MoveSceneToLookGoods(goodsEntity);
        }

        //生成气泡
        [Event(EventIdDef.CreateBubble)]
        public async UniTaskVoid OnCreateBubble(IEvent e)
        {
            // Rejects an index that already has a view before creating anything. Room bubbles go
            // on the "Dialog" canvas and either wait for ctx.WaitRefreshEventId or, when it is -1,
            // refresh their icon at once. Other bubbles go on "Object" and start their to-scene
            // effect without awaiting it. ChangeDataLocation runs before the view is registered.
            var ctx = e.GetContext() as BubbleContext;

            if (_bubbleItem.ContainsKey(ctx.BubbleIndex))
            {
                UnityEngine.Debug.LogWarning("OnCreateBubble invalid bubble index!");
                return;
            }

            var uiManager = HotfixApp.Instance().GetUIManager();
            var view = await CreateSubView<BubbleItem>(
                uiManager.GetCanvasByViewLevel(ctx.Type == BubbleType.Room ? "Dialog" : "Object"),
                ctx.BubbleIndex);
            if (view == null)
            {
                return;
            }
            view.SetLocalPosition(ctx.LocalPosition);
            if (ctx.Type == BubbleType.Room)
            {
                if (ctx.WaitRefreshEventId != -1)
                {
                    view.SetWaitRefreshEvent(ctx.WaitRefreshEventId);
                }
                else
                {
                    view.RefreshIcon();
                }
            }
            else
            {
                view.PlayToSceneEffect().Forget();
            }

            view.ChangeDataLocation();
            _bubbleItem.Add(ctx.BubbleIndex, view);
        }
        //生成其他场景气泡
        [Event(EventIdDef.CreateOtherSceneBubble)]
        public async UniTaskVoid OnCreateOtherSceneBubble(IEvent e)
        {
            // The context is the screen position the bubbles start from, converted once to a world
            // point. Each bubble flagged as belonging to another scene has its flag cleared and
            // gets a new view on the "Object" canvas. That view is registered and then given the
            // start point, in canvas local space, through DoMoveCenter. A context that is not a
            // Vector3 logs an error.
            var context = e.GetContext();
            if (context is Vector3 mousePosition)
            {
                var bubbleDataContexts = _bubbleModule.GetAllBubbleData();
                if (bubbleDataContexts == null)
                {
                    return;
                }

                var camera = App.Instance().SceneCamera;
                var uiObject = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object");
                var startPosition = camera.ScreenToWorldPoint(mousePosition);
                foreach (var bubbleCtx in bubbleDataContexts.Where(bubbleCtx => bubbleCtx.IsOtherSceneFlag))
                {
                    bubbleCtx.SetOtherSceneFlag(false);
                    var view = await CreateSubView<BubbleItem>(uiObject, bubbleCtx.BubbleIndex);
                    _bubbleItem.Add(bubbleCtx.BubbleIndex, view);
                    view.DoMoveCenter(uiObject.InverseTransformPoint(startPosition));
                }
            }
            else
            {
                UnityEngine.Debug.LogError("OnCreateOtherSceneBubble invalid context!");
            }
        }

        //刷新气泡数据
        [Event(EventIdDef.BubbleRefreshData)]
        public void OnBubbleRefreshData(IEvent e)
        {
            // The context must be a boxed ulong bubble id; an unknown id logs a warning.
            var bubbleId = (ulong)e.GetContext();
            if (_bubbleItem.TryGetValue(bubbleId, out var view))
            {
                view.RefreshIcon();
            }
            else
            {
                UnityEngine.Debug.LogWarning("OnBubbleRefreshData cannot find bubble by id!");
            }
        }
        
        /// <summary>
        /// Event form of BubbleToScene; unlike that method, it logs a warning for a missing id.
        /// </summary>
        [Event(EventIdDef.BubbleMoveToScene)]
        public void OnBubbleToScene(IEvent e)
        {
            var bubbleId = (ulong)e.GetContext();
            if (_bubbleItem.TryGetValue(bubbleId, out var view))
            {
                view.ToScene();
            }
            else
            {
                UnityEngine.Debug.LogWarning("OnBubbleToScene cannot find bubble by id!");
            }
        }

        /// <summary>
        /// Public, non-event way to send a bubble to the scene; unknown ids and null views are
        /// ignored without a log.
        /// </summary>
        public void BubbleToScene(ulong bubbleId)
        {
            if (_bubbleItem.TryGetValue(bubbleId, out var view))
            {
                if (view != null)
                {
                    view.ToScene();
                }
            }
        }

        /// <summary>
        /// Calls DelEvent on the bubble's view; unknown ids and null views are ignored.
        /// </summary>
        [Event(EventIdDef.BubbleDelEvent)]
        public void BubbleDelEvent(IEvent e)
        {
            var bubbleId = (ulong)e.GetContext();
            if (_bubbleItem.TryGetValue(bubbleId, out var view))
            {
                if (view != null)
                {
                    view.DelEvent();
                }
            }
        }
        //气泡飞出回收
        [Event(EventIdDef.BubbleDropFinish)]
        public async UniTaskVoid OnBubbleDropFinish(IEvent e)
        {
            // Waits 500 ms before recycling the bubble's view; an unknown id logs a warning.
            var bubbleId = (ulong)e.GetContext();
            if (_bubbleItem.TryGetValue(bubbleId, out var bubble))
            {
                if (bubble != null)
                {
                    await UniTask.Delay(500, cancellationToken: GetDestroyCancellationToken());
                    bubble.Recycle();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("OnBubbleDropFinish cannot find bubble by id!");
            }
        }
        
        //基建activeId 为activeId 宫殿图纸格子，创建宫殿修建中图片
        [Event(EventIdDef.CastleFoundationBuildingPalace)]
        public async UniTaskVoid OnCastleFoundationBuildingPalace(IEvent e)
        {
            // When not null, the context must be a boxed ulong. Id 0, an id without a view, and a
            // view that is not CastleFoundationGoods are ignored; otherwise the view's
            // Refresh(true) is awaited.
            var entityId = e.GetContext();
            if (entityId == null)
            {
                return;
            }
            var castleFoundationEntityId = (ulong)entityId;
            if (castleFoundationEntityId <= 0)
            {
                return;
            }
            if (!_goodsViews.TryGetValue(castleFoundationEntityId, out var view))
            {
                return;
            }
            if (view is not CastleFoundationGoods castleFoundationGoods)
            {
                return;
            }
            await castleFoundationGoods.Refresh(true);
        }

        /// <summary>
        /// The dragged goods must have a view. When its int property 208 equals 31, every castle
        /// from the castle operation module plays its star expand animation, and processing stops
        /// at the first castle id that has no view or whose view is not CastleGoods. For any other
        /// dragged goods, only the castle the goods module picks for it plays the animation, and 0
        /// means none.
        /// </summary>
        [Event(EventIdDef.CastleCanDevourOnDragBuilding)]
        public void OnCastleCanDevourOnDragBuilding(IEvent e)
        {
            var entityId = e.GetContext();
            if (entityId == null)
            {
                return;
            }
            var fromEntityId = (ulong)entityId;
            if (fromEntityId <= 0)
            {
                return;
            }
            var fromEntity = HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, fromEntityId);
            if (!_goodsViews.TryGetValue(fromEntity.EntityId, out var fromView))
            {
                return;
            }
            if (fromEntity.GetIntProperty(208) == 31)
            {
                var castleArray = _castleOperationModule.GetAllCastle();
                foreach (var castleEntityId in castleArray)
                {
                    if (!_goodsViews.TryGetValue(castleEntityId, out var castleView))
                    {
                        return;
                    }
            
                    if (castleView is not CastleGoods castleGoods)
                    {
                        return;
                    }
            
                    castleGoods.PlayStarExpandAnimation();
                }
            }
            else
            {
                var castleEntityId = _goodsModule.FilterCastleToDevouredGoods(fromEntityId);
                if (castleEntityId <= 0)
                {
                    return;
                }
                if (!_goodsViews.TryGetValue(castleEntityId, out var castleView))
                {
                    return;
                }
            
                if (castleView is not CastleGoods castleGoods)
                {
                    return;
                }
            
                castleGoods.PlayStarExpandAnimation();
            }
        }
        
        /// <summary>
        /// Mirror of OnCastleCanDevourOnDragBuilding that resets the star expand animation on the
        /// same castles, under the same rules.
        /// </summary>
        [Event(EventIdDef.CastleCanDevourOnDragBuildingCancel)]
        public void OnCastleCanDevourOnDragBuildingCancel(IEvent e)
        {
            var entityId = e.GetContext();
            if (entityId == null)
            {
                return;
            }
            var fromEntityId = (ulong)entityId;
            if (fromEntityId <= 0)
            {
                return;
            }
            var fromEntity = HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, fromEntityId);
            if (!_goodsViews.TryGetValue(fromEntity.EntityId, out var fromView))
            {
                return;
            }
            if (fromEntity.GetIntProperty(208) == 31)
            {
                var castleArray = _castleOperationModule.GetAllCastle();
                foreach (var castleEntityId in castleArray)
                {
                    if (!_goodsViews.TryGetValue(castleEntityId, out var castleView))
                    {
                        return;
                    }
            
                    if (castleView is not CastleGoods castleGoods)
                    {
                        return;
                    }
            
                    castleGoods.ResetStarExpandAnimation();
                }
            }
            else
            {
                var castleEntityId = _goodsModule.FilterCastleToDevouredGoods(fromEntityId);
                if (castleEntityId <= 0 || !_goodsViews.TryGetValue(castleEntityId, out var castleView))
                {
                    return;
                }
                if (castleView is not CastleGoods castleGoods)
                {
                    return;
                }
                castleGoods.ResetStarExpandAnimation();
            }
        }

        /// <summary>
        /// Hides the devoured building's view. It then passes the entity, the view's current world
        /// position and the target castle id to a new PalaceMoveControl on UIObject, which runs the
        /// move animation. A context that is not a DevouredMessage is ignored.
        /// </summary>
        [Event(EventIdDef.BuildingMoveToCastleDevour)]
        public async UniTaskVoid OnBuildingMoveToCastleDevour(IEvent e)
        {
            var devouredMessage = e.GetContext() as DevouredMessage;
            if (devouredMessage == null)
            {
                return;
            }

            //处理移动动画
            var castleEntity = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, devouredMessage.DevouredEntityId);

            if (!_goodsViews.TryGetValue(castleEntity.EntityId, out var fromView))
            {
                return;
            }
            fromView.SetVisible(false);
            var castleMessage = new MoveMessage(castleEntity as GoodsEntity, fromView.GetTransformPosition(),
                devouredMessage.CastleEntityId);
            var moveControl = await CreateSubView<PalaceMoveControl>(UIObject, castleMessage);
            moveControl.ExecuteAnimation();
        }

        /// <summary>
        /// Acts only for goods whose config record, looked up by int property 201, has a Nextid of
        /// 0 or less. If the goods module links a castle foundation to the entity, that
        /// foundation's view is refreshed.
        /// </summary>
        [Event(EventIdDef.BuildingComplete)]
        public async UniTaskVoid OnBuildingComplete(IEvent e)
        {
            if (e.GetContext() is not GoodsEntity entity)
            {
                return;
            }

            if (GoodsUtils.GetGoodsConfig(entity.GetIntProperty(201)).Nextid > 0)
            {
                return;
            }
            var castleFoundationEntity = _goodsModule.FindBuildingCastleFoundation(entity);
            if (castleFoundationEntity <= 0)
            {
                return;
            }
            if (!_goodsViews.TryGetValue(castleFoundationEntity, out var castleFoundationGoodsView))
            {
                return;
            }
            await castleFoundationGoodsView.Refresh();
        }

        /// <summary>
        /// Only entities with int property 208 equal to 3 open the castle level-up tips dialog,
        /// which gets the entity as its context.
        /// </summary>
        [Event(EventIdDef.GoodsCastleLevelUpSuccess)]
        public async UniTaskVoid OnGoodsCastleLevelUpSuccess(IEvent e)
        {
            var context = e.GetContext();
            if (context is not GoodsEntity entity)
            {
                return;
            }
            if (entity.GetIntProperty(208) != 3)
            {
                return;
            }
            
            await View.CreateTopView<CastleLevelUpTipsDialog>(
                GetDestroyCancellationToken(), context);
        }

        /// <summary>
        /// Shared by the three order events below. The order's ItemIndex is used as the goods view
        /// key, and only HeroGoods views are refreshed; other contexts and views are ignored.
        /// </summary>
        private async UniTask OnDealOrderChanged(IEvent e)
        {
            if (e.GetContext() is not OrderDetails orderDetails)
            {
                return;
            }

            if (!_goodsViews.TryGetValue(orderDetails.ItemIndex, out var view))
            {
                return;
            }
            if (view is not HeroGoods heroGoods)
            {
                return;
            }
            await heroGoods.Refresh();
        }

        [Event(EventIdDef.PlaceOrderSuccess)]
        public async UniTaskVoid OnCharacterStatusChanged(IEvent e)
        {
            await OnDealOrderChanged(e);
        }
        
        [Event(EventIdDef.OrderStateChanged)]
        public async UniTaskVoid OnOrderStateChanged(IEvent e)
        {
            await OnDealOrderChanged(e);
        }
        
        [Event(EventIdDef.RecvOrder)]
        public async UniTaskVoid OnOrderRecv(IEvent e)
        {
            await OnDealOrderChanged(e);
        }

        /// <summary>
        /// Opens the recipe unlock dialog with the unlocked ids when the context is a
        /// List&lt;int&gt;; anything else is ignored.
        /// </summary>
        [Event(EventIdDef.RecipeUnLocked)]
        public async UniTaskVoid OnRecipeUnLocked(IEvent e)
        {
            var args = e.GetContext();
            if (args is null)
            {
                return;
            }

            if (args is not List<int> argsArray)
            {
                return;
            }
            
            await View.CreateTopView<RecipeUnLockDialog>(GetDestroyCancellationToken(), argsArray);
        }

        /// <summary>
        /// Acts only when the dragged goods has a view and its int property 208 equals 32. Each
        /// NPC's HeroGoods view then opens its experience slider popup, one after another.
        /// Processing stops at the first NPC id that has no view or whose view is not HeroGoods.
        /// </summary>
        [Event(EventIdDef.HeroOnDragExpGoods)]
        public async UniTaskVoid OnHeroOnDragExpGoods(IEvent e)
        {
            var entityId = e.GetContext();
            if (entityId is null)
            {
                return;
            }

            var fromEntityId = (ulong)entityId;
            if (fromEntityId <= 0)
            {
                return;
            }
            var fromEntity = HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, fromEntityId);
            if (!_goodsViews.TryGetValue(fromEntity.EntityId, out var fromView))
            {
                return;
            }
            if (fromEntity.GetIntProperty(208) != 32) 
            {
                return;
            }

            var npcEntityIds = _npcModule.GetAllNpcEntityIds();
            foreach (var npcEntityId in npcEntityIds)
            {
                if (!_goodsViews.TryGetValue(npcEntityId, out var npcView))
                {
                    return;
                }
                
                if (npcView is not HeroGoods heroGoods)
                {
                    return;
                }
                await heroGoods.OpenHeroExpSliderPopup();
            }
        }
        
        /// <summary>
        /// Same checks as OnHeroOnDragExpGoods, but closes the popups instead.
        /// </summary>
        [Event(EventIdDef.HeroOnDragExpCancel)]
        public async UniTaskVoid OnHeroOnDragExpCancel(IEvent e)
        {
            var entityId = e.GetContext();
            if (entityId is null)
            {
                return;
            }

            var fromEntityId = (ulong)entityId;
            if (fromEntityId <= 0)
            {
                return;
            }
            var fromEntity = HotfixApp.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, fromEntityId);
            if (!_goodsViews.TryGetValue(fromEntity.EntityId, out var fromView))
            {
                return;
            }
            if (fromEntity.GetIntProperty(208) != 32) 
            {
                return;
            }

            var npcEntityIds = _npcModule.GetAllNpcEntityIds();
            foreach (var npcEntityId in npcEntityIds)
            {
                if (!_goodsViews.TryGetValue(npcEntityId, out var npcView))
                {
                    return;
                }
                
                if (npcView is not HeroGoods heroGoods)
                {
                    return;
                }
                await heroGoods.CloseHeroExpSliderPopup();
            }
        }
        
        /// <summary>
        /// Closes the sliders on the NPC hero views without checking what was dragged, and stops at
        /// the first NPC id without a HeroGoods view.
        /// </summary>
        [Event(EventIdDef.HeroOnDragExpFinish)]
        public async UniTaskVoid OnHeroOnDragExpFinish(IEvent e)
        {
            var npcEntityIds = _npcModule.GetAllNpcEntityIds();
            foreach (var npcEntityId in npcEntityIds)
            {
                if (!_goodsViews.TryGetValue(npcEntityId, out var npcView))
                {
                    return;
                }
                
                if (npcView is not HeroGoods heroGoods)
                {
                    return;
                }
                await heroGoods.CloseHeroExpSliderPopup();
            }
        }
        
        /// <summary>
        /// Hides the potion's view first, then passes the devoured id and CastleEntityId to
        /// NpcDevourPotion in the goods module.
        /// </summary>
        [Event(EventIdDef.PotionMoveToHeroDevour)]
        public async UniTaskVoid OnPotionMoveToHeroDevour(IEvent e)
        {
            var devouredMessage = e.GetContext() as DevouredMessage;
            if (devouredMessage == null)
            {
                return;
            }

            var heroPotionEntity = HotfixApp.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, devouredMessage.DevouredEntityId);

            if (!_goodsViews.TryGetValue(heroPotionEntity.EntityId, out var heroPotionView))
            {
                return;
            }
            heroPotionView.SetVisible(false);
            _goodsModule.NpcDevourPotion(devouredMessage.DevouredEntityId, devouredMessage.CastleEntityId);
        }
        
        //解锁场地
        [Event(EventIdDef.BuyLand)]
        public void OnBuyLandEvent(IEvent e)
        {
            // Opens the area's blocks, activates the area's goods, then recycles and removes the
            // land view and after it the balloon. When the area has no land view, the balloon step
            // is skipped too, because the first missing lookup returns. A context that is not a
            // boxed int logs an error.
            if (e.GetContext() is int areaId)
            {
                UnlockBlock(areaId);
                _goodsModule.ActivateGoodsByArea(_areaModule.GetArea(areaId), true);
                if (!BuyLandViews.TryGetValue(areaId, out var landView)) return;
                landView.Recycle();
                BuyLandViews.Remove(areaId);
                if (!LandBalloons.TryGetValue(areaId, out var landBalloon)) return;
                landBalloon.Recycle();
                LandBalloons.Remove(areaId);
            }
            else
            {
                UnityEngine.Debug.LogError("OnBuyLandEvent invalid context!");
            }
        }
        
        /// <summary>
        /// Sets each block of the area to BlockState.Open by writing to the objects the block
        /// module returns.
        /// </summary>
        private void UnlockBlock(int areaId)
        {
            var blocks =  View.GetModule<BlockModule>().GetAreaBlocks(areaId);
            foreach (var block in blocks)
            {
                block.State = BlockState.Open;
            }
        }

        /// <summary>
        /// 变更格子状态
        /// </summary>
        [Event(EventIdDef.GuideGoodsOperate)]
        public void OnGuideGoodsOperate(IEvent e)
        {
            // Goods listed in context.Goods are interactive only when IsNormalState is set. Goods
            // in FreeMoveGoods move to the "Operation" sorting layer, and GuideSetGoodsLayer with
            // IsReset puts them back on "Goods". Ids without a view are skipped.
            if (e.GetContext() is not GuideChangedGoodsViewState context)
            {
                return;
            }
            foreach (var entityId in context.Goods)
            {
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    continue;
                }

                view.Interactive = context.IsNormalState;
            }

            foreach (var entityId in context.FreeMoveGoods)
            {
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    continue;
                }

                view.SetSortingLayerRecursive("Operation");
            }
        }

        /// <summary>
        /// Only a Vector2Int grid context is used; anything else is ignored.
        /// </summary>
        [Event(EventIdDef.MoveCameraLookTiles)]
        public void MoveCameraLookTiles(IEvent e)
        {
            var data = e.GetContext();

            Vector2Int grid;
            if (data is Vector2Int tmp)
            {
                grid = tmp;
            }
            else
            {
                return;
            }
            
            MoveSceneToLookGrid(grid);
        }

        /// <summary>
        /// IsReset picks "Goods"; otherwise the layer is "Operation". With ChangeLayerType 2, the
        /// head tip layer of CropsGoods and ArtGoods views changes too, while other types change
        /// only the goods layer.
        /// </summary>
        [Event(EventIdDef.GuideChangeGoodsLayer)]
        public void GuideSetGoodsLayer(IEvent e)
        {
            if (e.GetContext() is not GuideChangeGoodsLayerMessage messageContext)
            {
                return;
            }

            var layer = messageContext.IsReset
                ? "Goods"
                : "Operation";

            foreach (var entityId in messageContext.Eids)
            {
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    continue;
                }

                view.SetSortingLayerRecursive(layer);

                if (messageContext.ChangeLayerType != 2)
                {
                    continue;
                }
                
                if (view is CropsGoods crops)
                {
                    crops.ChangeGoodsHeadTipLayer(messageContext.IsReset);
                }
                else if (view is ArtGoods art)
                {
                    art.ChangeGoodsHeadTipLayer(messageContext.IsReset);
                }
            }
        }

        /// <summary>
        /// When not null, the context must be a boxed bool; board dragging and the board collider
        /// are switched together.
        /// </summary>
        [Event(EventIdDef.SetSceneCameraDragState)]
        public void OnSetSceneCameraDragState(IEvent e)
        {
            var isEnabled = e.GetContext();
            if (isEnabled == null)
            {
                return;
            }
            
            BoardMovement.SetEnabledBroadChanged((bool)isEnabled);
            BoardCollider2D.enabled = (bool)isEnabled;
        }

        /// <summary>
        /// Each grid is mapped to the goods on it. Movable takes IsReset directly, so a non-reset
        /// message makes those views immovable and a reset message makes them movable again.
        /// </summary>
        [Event(EventIdDef.GuideBanGoodsMove)]
        public void OnGuideBanGoodsMove(IEvent e)
        {
            if (e.GetContext() is not GuideBanGoodsMovingMessage messageContext)
            {
                return;
            }
            
            foreach (var eid in messageContext.Grids.Select(grid => _goodsModule.GetGoodsByLocation(grid)))
            {
                if (!_goodsViews.TryGetValue(eid, out var view))
                {
                    continue;
                }
                
                view.Movable = messageContext.IsReset;
            }
        }
        
        /// <summary>
        /// Centres the camera on a grid's tile centre, using the same screen-centre difference as
        /// MoveSceneToLookGoods.
        /// </summary>
        private void MoveSceneToLookGrid(Vector2Int grid)
        {
            var original = TilesUtils.GetTileCenter(grid);
            var wp = GoodsLayer.transform.TransformPoint(original);
            var offMouseScreenPos = App.Instance().SceneCamera.ScreenToWorldPoint(
                new Vector3(Screen.width / 2f, Screen.height / 2f)) - wp;
            BoardMovement.SetEndCameraPoint(BoardCamera.transform.position - new Vector3(offMouseScreenPos.x, offMouseScreenPos.y), 
                3);
        }

        /// <summary>
        /// Group ids of 0 or less are ignored. Views on the grids this guide group hid become
        /// visible, then the block module forgets those grids, so CreateGoods no longer creates
        /// goods there hidden.
        /// </summary>
        [Event(EventIdDef.CompleteGuideGroup)]
        public void OnCompleteGuideGroup(IEvent e)
        {
            var groupId = (int)e.GetContext();
            if (groupId <= 0)
            {
                return;
            }

            var grids = GuideUtils.ParseHideGoodsViewGrids(groupId);
            foreach (var grid in grids)
            {
                var entityId = _goodsModule.GetGoodsByLocation(grid);
                if (!_goodsViews.TryGetValue(entityId, out var view))
                {
                    continue;
                }

                view.SetVisible(true);
            }
            
            _blockModule.ClearHideGoodsViewGrids(grids);
        }
        
        #region 拖拽铲子删除或出售
        
        /// <summary>
        /// Starts the remove preview on every registered goods view; StopRemovePreview undoes it
        /// when the drag ends.
        /// </summary>
        private void PlayRemovePreview()
        {
            foreach (var view in _goodsViews.Values)
            {
                view.PlayRemovePreview();
            }
        }

        private void StopRemovePreview()
        {
            foreach (var view in _goodsViews.Values)
            {
                view.StopRemovePreview();
            }
        }
        
        /// <summary>
        /// Sell counterpart of PlayRemovePreview.
        /// </summary>
        private void PlaySellPreview()
        {
            foreach (var view in _goodsViews.Values)
            {
                view.PlaySellPreview();
            }
        }

        private void StopSellPreview()
        {
            foreach (var view in _goodsViews.Values)
            {
                view.StopSellPreview();
            }
        }

        /// <summary>
        /// Does nothing until the shovel exists. It glows "Glow" when RemoveCheck returns a nonzero
        /// entity id for the location and "RedGlow" otherwise.
        /// </summary>
        private async UniTask UpdateShovel(Vector2Int location)
        {
            if (_shovelView == null)
            {
                return;
            }

            var entityId = _goodsModule.RemoveCheck(location);
            var color = entityId > 0 ? "Glow" : "RedGlow";
            await _shovelView.PlayGlowAnim(color);
        }

        /// <summary>
        /// Same rule as UpdateShovel, using SellCheck.
        /// </summary>
        private async UniTask UpdateSell(Vector2Int location)
        {
            if (_sellView == null)
            {
                return;
            }

            var entityId = _goodsModule.SellCheck(location);
            var color = entityId > 0 ? "Glow" : "RedGlow";
            await _sellView.PlayGlowAnim(color);
        }
        
        /// <summary>
        /// Routes the drag to the shovel or the sell tool by DragName; other names are ignored.
        /// </summary>
        [Event(SysEventIdDef.OnDragSpawningStart)]
        public async UniTaskVoid OnDragSpawningStart(IEvent e)
        {
            Logger.Debug(LogTagDef.View, "OnDragSpawningStart");
            var ctx = e.GetContext() as DragSpawningContext;
            if (ctx.DragName == ShovelDragName)
            {
                await BeginShovel(ctx);
            }
            else if (ctx.DragName == SellDragName)
            {
                await BeginSell(ctx);
            }
        }
        
        /// <summary>
        /// Moves the dragged tool to ctx.EndPoint and updates its glow for the grid under it.
        /// </summary>
        [Event(SysEventIdDef.OnDragSpawningMoving)]
        public async UniTaskVoid OnDragSpawningMoving(IEvent e)
        {
            if (_shovelView == null)
            {
                return;
            }
            
            Logger.Debug(LogTagDef.View, "OnDragSpawningMoving");
            var ctx = e.GetContext() as DragSpawningContext;
            if (ctx.DragName == ShovelDragName)
            {
                _shovelView.SetLocalPosition(ctx.EndPoint);
                await UpdateShovel(ctx.MovingLocation);
            }
            else if (ctx.DragName == SellDragName)
            {
                _sellView.SetLocalPosition(ctx.EndPoint);
                await UpdateSell(ctx.MovingLocation);
            }
        }

        /// <summary>
        /// Announces ShovelUpdated with false and starts the idle animation. It then moves the tool
        /// from the inactive CacheLayer to GoodsLayer so it shows, places it at the drag point and
        /// sets its glow. Last, it plays the begin sound and starts the remove preview on all
        /// goods.
        /// </summary>
        private async UniTask BeginShovel(DragSpawningContext ctx)
        {
            if (_shovelView == null)
            {
                return;
            }
            App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShovelUpdated, false);
            _shovelView.PlayIdleAnim();
            _shovelView.PlaceToParent(GoodsLayer, false);
            _shovelView.SetLocalPosition(ctx.EndPoint);
            await UpdateShovel(ctx.MovingLocation);
            PlaySoundById(SoundIdDef.GoodsRemoveBegin);
            PlayRemovePreview();
        }

        /// <summary>
        /// Sell counterpart of BeginShovel: it announces SellUpdated with false and starts the sell
        /// preview.
        /// </summary>
        private async UniTask BeginSell(DragSpawningContext ctx)
        {
            if (_sellView == null)
            {
                return;
            }
            App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SellUpdated, false);
            _sellView.PlayIdleAnim();
            _sellView.PlaceToParent(GoodsLayer, false);
            _sellView.SetLocalPosition(ctx.EndPoint);
            await UpdateSell(ctx.MovingLocation);
            PlaySoundById(SoundIdDef.GoodsRemoveBegin);
            PlaySellPreview();
        }

        /// <summary>
        /// Undoes BeginShovel: it stops the animation, parks the tool under CacheLayer and
        /// announces ShovelUpdated with true.
        /// </summary>
        private void ResetShovel()
        {
            _shovelView.StopAnim();
            _shovelView.PlaceToParent(CacheLayer, false);
            App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShovelUpdated, true);
        }
        
        /// <summary>
        /// Sell counterpart of ResetShovel.
        /// </summary>
        private void ResetSell()
        {
            _sellView.StopAnim();
            _sellView.PlaceToParent(CacheLayer, false);
            App.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SellUpdated, true);
        }
        
        /// <summary>
        /// The drag handlers compare these with DragSpawningContext.DragName.
        /// </summary>
        private static readonly string ShovelDragName = "Shovel";
        private static readonly string SellDragName = "Sell";

        /// <summary>
        /// Routes the drop to EndShovel or EndSell by DragName.
        /// </summary>
        [Event(SysEventIdDef.OnDragSpawningEnd)]
        public async UniTaskVoid OnDragSpawningEnd(IEvent e)
        {
            Logger.Debug(LogTagDef.View, "OnDragSpawningEnd");
            var ctx = e.GetContext() as DragSpawningContext;
            if (ctx.DragName == ShovelDragName)
            {
                await EndShovel(ctx);
            }
            else if (ctx.DragName == SellDragName)
            {
                await EndSell(ctx);
            }
        }

        /// <summary>
        /// The previews stop first, even when no shovel exists. If RemoveCheck gives 0 for the
        /// drop, the shovel resets at once; otherwise a confirm dialog opens. The red button resets
        /// the shovel. The green button stops the glow and asks the goods module to remove the
        /// goods, leaving the shovel on GoodsLayer; here it is reset in OnShovelGoodsRemove.
        /// </summary>
        private async UniTask EndShovel(DragSpawningContext ctx)
        {
            StopRemovePreview();
            if (_shovelView == null)
            {
                return;
            }

            var entityId = _goodsModule.RemoveCheck(ctx.MovingLocation);
            if (entityId == 0)
            {
                ResetShovel();
                return;
            }

            var title = LocalizationUtils.GetLocalizedText("ID_REMOVE_TITLE");
            var message = LocalizationUtils.GetLocalizedText("ID_REMOVE_GOODS_CONFIRM");

            var ctxx = new DialogContext(title, message, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");

            var dialog = await View.CreateTopView<SimpleDialogPanel>(GetDestroyCancellationToken(), ctxx);
            dialog.SetRedButtonClickListener(() =>
            {
                ResetShovel();
                return true;
            });
            dialog.SetGreenButtonClickListener(() =>
            {
                _shovelView.StopGlowAnim();
                _goodsModule.ShovelRemoveGoods(entityId);
                return true;
            });
        }
        
        /// <summary>
        /// Same flow as EndShovel using SellCheck, except that the green button resets the tool
        /// before the goods module sells the goods.
        /// </summary>
        private async UniTask EndSell(DragSpawningContext ctx)
        {
            StopSellPreview();
            if (_sellView == null)
            {
                return;
            }
            
            var entityId = _goodsModule.SellCheck(ctx.MovingLocation);
            if (entityId == 0)
            {
                ResetSell();
                return;
            }
            
            var title = LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS");
            var message = LocalizationUtils.GetLocalizedText("ID_4000080");
            
            var ctxx = new DialogContext(title, message, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            
            var dialog = await View.CreateTopView<SimpleDialogPanel>(GetDestroyCancellationToken(), ctxx);
            dialog.SetRedButtonClickListener(() =>
            {
                ResetSell();
                return true;
            });
            dialog.SetGreenButtonClickListener(() =>
            {
                ResetSell();
                _goodsModule.SellGoods(entityId);
                return true;
            });
        }
        
        /// <summary>
        /// Id 0 is ignored, and an id without a view resets the shovel and logs. Otherwise the view
        /// stops taking input, and the shovel plays its work animation and sound. After 2000 ms the
        /// shovel is reset and the goods module removes the goods with the flag true.
        /// </summary>
        [Event(EventIdDef.ShovelGoodsRemove)]
        public async UniTaskVoid OnShovelGoodsRemove(IEvent e)
        {
            if (_shovelView == null)
            {
                return;
            }
            
            var entityId = (ulong)e.GetContext();
            if (entityId == 0)
            {
                return;
            }

            if (!_goodsViews.TryGetValue(entityId, out var view))
            {
                ResetShovel();
                Logger.Warning(LogTagDef.View, "Cannot find entity view {0}", entityId);
                return;
            }
            
            view.Interactive = false;

            _shovelView.PlayWorkAnim();
            PlaySoundById(SoundIdDef.GoodsRemoveEnd);

            await UniTask.Delay(2000, cancellationToken: GetDestroyCancellationToken());
            ResetShovel();
            _goodsModule.RemoveSingleGoods(entityId, true);
        }
        #endregion

        /// <summary>
        /// Skips while a guide runs, and recycles the previous arrow. The context is a goods id.
        /// The config record whose Nextid equals it gives the starting id; with no such record
        /// nothing happens. The loop then walks back along the Nextid links until that id is found
        /// on the board, where it centres the camera and places an arrow, or until it reaches an id
        /// no record points to. Example: with records 101 → 102 → 103 and context 103, the search
        /// starts at 102 and tries 101 if no 102 is on the board.
        /// </summary>
        [Event(EventIdDef.ThemeMoveCameraToGoods)]
        public async UniTaskVoid OnThemeMoveCameraToGoods(IEvent e)
        {
            if (View.GetModule<GuideModule>().IsGuiding())
            {
                return;
            }
            if (_arrowItem)
            {
                _arrowItem.Recycle();
            }
            
            var level = (int)e.GetContext();
            var module = View.GetModule<GoodsModule>();
            var configReader = App.Instance().GetConfigReader();

            var preId = 0;
            var curId = level;
            // The callback keeps the last record whose Nextid matches, and each step of the loop
            // below scans the records again.
            configReader.TraverseAllRecord<XlsxConvert.Auto.GoodsConf.GoodsConf_Goods_Record>(s =>
            {
                if (s.Nextid == curId)
                {
                    preId = s.Id;
                }
            });

            if (preId == 0)
            {
                return;
            }

            level = preId;
            // The loop ends only when goods are found or a start of the chain is reached, so the
            // Nextid links must not form a cycle.
            while (true)
            {
                if (module.FilterGoodsEntityByGoodsId(level) is GoodsEntity goodsEntity)
                {
                    MoveSceneToLookGoods(goodsEntity);
                    var originPos = goodsEntity.TileCenter;
                    var worldPos = GoodsLayer.TransformPoint(originPos);
                    var screenPos = App.Instance().SceneCamera.WorldToScreenPoint(worldPos);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(UIObject, screenPos,
                        App.Instance().SceneCamera, out var pos);
                    // The arrow offsets match OnAddSceneEntityArrow, except that int property 208
                    // equal to 20 takes the place of the FindHero key.
                    if (goodsEntity.GetIntProperty(208) == 20)
                    {
                        pos = new Vector3(pos.x, GoodsDef.PopupOffset.y + 100 + pos.y, 0);
                    }
                    else if (goodsEntity.GetIntProperty(210) > 1)
                    {
                        pos = new Vector3(pos.x + GoodsDef.PopupOffset.x, GoodsDef.PopupOffset.y + 30 + pos.y, 0);
                    }
                    else
                    {
                        pos = new Vector3(pos.x, GoodsDef.PopupOffset.y - 20 + pos.y, 0);
                    }

                    var newArrow = await CreateSubView<ArrowItem>(UIObject);
                    _arrowItem = newArrow;
                    _arrowItem.Rotate(180);
                    _arrowItem.SetLocalPosition(pos);
                    break;
                }
                else
                {
                    var isFind = false;
                    var loopId = level;
                    configReader.TraverseAllRecord<XlsxConvert.Auto.GoodsConf.GoodsConf_Goods_Record>(s =>
                    {
                        if (s.Nextid == loopId)
                        {
                            isFind = true;
                            preId = s.Id;
                        }
                    });

                    if (!isFind)
                    {
                        break;
                    }
                }

                level = preId;
            }
        }
        
        /// <summary>
        /// For each block of the activated area, any CastleFoundationGoods view on it shows its
        /// guide tips arrow, awaited one after another. When at least one foundation is found,
        /// every SuperlativeBuildingGoods view on the board refreshes its goods.
        /// </summary>
        [Event(EventIdDef.AreaActivated)]
        public async UniTaskVoid OnAreaActivated(IEvent e)
        {
            if (e.GetContext() is not Area areaContext)
            {
                return;
            }
            var blocks = _blockModule.GetAreaBlocks(areaContext.Id);
            if (blocks == null)
            {
                return;
            }
            
            var containerCastleFoundation = false;
            foreach (var block in blocks)
            {
                var eid = _goodsModule.GetGoodsByLocation(block.Coords);
                if (eid <= 0)
                {
                    continue;
                }
                
                if (!_goodsViews.TryGetValue(eid, out var view))
                {
                    continue;
                }

                if (view is not CastleFoundationGoods newGoodsView)
                {
                    continue;
                }
                
                containerCastleFoundation = true;
                await newGoodsView.ShowGuideTipsArrow();
            }
            if (!containerCastleFoundation)
            {
                return;
            }
            foreach (var goodsView in _goodsViews)
            {
                if (goodsView.Value is SuperlativeBuildingGoods superlativeBuildingGoods)
                {
                    await superlativeBuildingGoods.RefreshGoods();
                }
            }
        }

        /// <summary>
        /// Unlike RecycleSpiritViews, this resets a broken spirit with SetPosition and returns it
        /// to the ViewPool for CreateSpiritViews to reuse, then removes it from the map.
        /// </summary>
        [Event(EventIdDef.BreakSpirit)]
        public void OnBreakSpirit(IEvent e)
        {
            var spiritId = (int)e.GetContext();
            if (!_spirits.TryGetValue(spiritId, out var spirit))
            {
                return;
            }
            
            spirit.SetPosition();
            ViewPool<SpiritView>.Shared.Enqueue(spirit);
            _spirits.Remove(spiritId);
        }
        
        /// <summary>
        /// Ignores ids of 0 or less, ids without a GuideArrowTips config record, and records whose
        /// element the guide arrow module cannot find. TipsType 1 creates a GuideTipsArrow and any
        /// other value a GuideTipsPanel, both under that element. StayType 2 marks the arrow
        /// complete in the module as soon as it is registered, and the new view is refreshed last.
        /// </summary>
        [Event(EventIdDef.ShowGuideArrowTips)]
        public async UniTaskVoid OnShowGuideArrowTips(IEvent e)
        {
            var id = (int)e.GetContext();
            if (id <= 0)
            {
                return;
            }
            
            var module = View.GetModule<GuideTipsArrowModule>();
            if (!App.Instance().GetConfigReader().TryGetRecord<GuideConf_GuideArrowTips_Record>(nameof(GuideConf_GuideArrowTips_Record.Id), id, out var record))
            {
                return;
            }
            
            var parent = module.GetElement(record.ElementId);
            if (parent == null)
            {
                return;
            }

            GuideTipsArrow newView = record.TipsType == 1
                ? await CreateSubView<GuideTipsArrow>(parent, id)
                : await CreateSubView<GuideTipsPanel>(parent, id);
            
            if (_guideTipsArrows.TryGetValue(id, out _))
            {
                //不可能同时出现两个相同id的引导箭头
                return;
            }
            _guideTipsArrows.Add(id, newView);
            if (record.StayType == 2)
            {
                module.MarkGuideArrowComplete(id);
            }

            await newView.Refresh();
        }

        /// <summary>
        /// The entry is removed before the view is recycled; unknown ids are ignored.
        /// </summary>
        [Event(EventIdDef.RecycleGuideArrowTips)]
        public void OnRecycleGuideArrowTips(IEvent e)
        {
            var id = (int)e.GetContext();
            if (!_guideTipsArrows.TryGetValue(id, out var view))
            {
                return;
            }

            _guideTipsArrows.Remove(id);
            view.Recycle();
        }

        /// <summary>
        /// Recycles every registered guide view and empties the map; an empty map returns at once.
        /// </summary>
        public void RecycleGuideArrows()
        {
            if (_guideTipsArrows == null || _guideTipsArrows.Keys.Count <= 0)
            {
                return;
            }

            foreach (var view in _guideTipsArrows)
            {
                view.Value.Recycle();
            }

            _guideTipsArrows.Clear();
        }

        /// <summary>
        /// 通览途中打开养成弹窗的时候恢复货物显示，退出的时候消失
        /// </summary>
        [Event(EventIdDef.ViceIslandMergeHideUI)]
        public void OnViceIslandMergeHideUI(IEvent e)
        {
            // Only ArtGoods views in the list hide their maintain UI; other views and ids without
            // a view are skipped. A null or empty list is ignored.
            var entityList = e.GetContext() as IReadOnlyCollection<GoodsEntity>;
            if (entityList == null || entityList.Count <= 0)
            {
                return;
            }

            foreach (var entity in entityList)
            {
                if (!_goodsViews.TryGetValue(entity.EntityId, out var view))
                {
                    continue;
                }
                
                if (view is not ArtGoods artGoods)
                {
                    continue;
                }

                artGoods.HideMaintainUI();
            }
        }
        
        /// <summary>
        /// 创建活动小精灵
        /// </summary>
        [Event(EventIdDef.CreateAllActivityElf)]
        public void OnCreateAllActivityElf(IEvent e)
        {
            // Creates one elf per bubble of the activity, at the bubble's PosX and PosY with z 1.
            // None of the creations is awaited, so they all run at once. An activity with no
            // bubbles creates nothing.
            var context = e.GetContext() as ActivityObj;
            if (context.BubbleDic.Count <= 0)
            {
                return;
            }
            var actId = context.ActivityId;
            foreach (var bubbleData in context.BubbleDic.Values)
            {
                var elfContext = new Modules.Activity.ActivityElfContext(actId,bubbleData.Index);
                CreateActivityElf(elfContext, new Vector3(bubbleData.PosX, bubbleData.PosY, 1)).Forget();
            }
        }
        
        /// <summary>
        /// 创建活动小精灵
        /// </summary>
        [Event(EventIdDef.CreateActivityElf)]
        public async UniTaskVoid OnCreateActivityElf(IEvent e)
        {
            // The position is worked out before the delay. The entity's tile origin is taken
            // through world and screen space into UIObjectHigh local space, then shifted by
            // PopupOffset scaled by EntitySize plus a margin of 35 per size step. Example:
            // EntitySize 2 gives offsetSize 70, so x grows by 2 × PopupOffset.x + 70 and y by 2 ×
            // PopupOffset.y - 70.
            var ctx = e.GetContext() as CreateActivityElfContext;
            var wp = GoodsLayer.TransformPoint(ctx.EntityTileOrigin);
            var app = App.Instance();
            var screenPos = app.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UIObjectHigh, screenPos,
                app.SceneCamera, out var pos);
            var offsetSize = 35 * ctx.EntitySize;
            pos.x += GoodsDef.PopupOffset.x * ctx.EntitySize + offsetSize;
            pos.y += GoodsDef.PopupOffset.y * ctx.EntitySize - offsetSize;
            if (ctx.Delay > 0)
            {
                await UniTask.Delay(ctx.Delay, cancellationToken: GetDestroyCancellationToken());
            }
            CreateActivityElf(ctx.ElfContext, pos).Forget();
        }

        /// <summary>
        /// 回收活动小精灵
        /// </summary>
        [Event(EventIdDef.RecycleActivityElf)]
        public void OnRecycleActivityElf(IEvent e)
        {
            // The elf's OnRecycle runs without being awaited and the entry is removed at once. A
            // new elf for the same bubble can therefore be created while the old one is still
            // finishing.
            var ctx = e.GetContext() as ActivityElfContext;

            if (!_actElfDic.TryGetValue(ctx.ActivityId, out var elfDic))
            {
                return;
            }

            if (!elfDic.TryGetValue(ctx.BubbleId, out var elf))
            {
                return;
            }
            
            elf?.OnRecycle().Forget();
            elfDic.Remove(ctx.BubbleId);
        }
        
        /// <summary>
        /// Adds the activity's inner map the first time it is needed. A live elf already registered
        /// for the bubble stops creation with a warning, and a null entry is removed first. The map
        /// is checked again after the awaited creation, because another call for the same bubble
        /// may have registered an elf in the meantime; in that case the new elf is recycled. The
        /// elf saves its local position once it has been placed.
        /// </summary>
        private async UniTaskVoid CreateActivityElf(ActivityElfContext elfContext, Vector3 position)
        {
            if (!_actElfDic.TryGetValue(elfContext.ActivityId, out var elfDic))
            {
                elfDic = new Dictionary<ulong, ActivityElf>();
                _actElfDic.Add(elfContext.ActivityId, elfDic);
            }
            
            if (elfDic.TryGetValue(elfContext.BubbleId, out var elfOld))
            {
                if (elfOld != null)
                {
                    Logger.Warning(LogTagDef.View, "ElfDic has elfView! Elf bubble id is {0}", elfContext.BubbleId);
                    return;
                }

                elfDic.Remove(elfContext.BubbleId);
            }
            
            var elf = await CreateSubView<ActivityElf>(UIObjectHigh, elfContext);
            if (elfDic.ContainsKey(elfContext.BubbleId))
            {
                elf.Recycle();
                return;
            }
            
            elf.SetLocalPosition(position);
            elf.SaveLocalPosition();
            
            elfDic.Add(elfContext.BubbleId,elf);
        }
        
        /// <summary>
        /// 刷新活动后对于活动小精灵的操作
        /// </summary>
        [Event(EventIdDef.ActivityRefresh)]
        public void OnActivityRefresh(IEvent e)
        {
            // Acts only when the activity module knows the activity and its state is Over. The
            // activity's elves are then recycled and its inner map is dropped.
            var context = e.GetContext();
            if (context is not int)
            {
                return;
            }

            var id = (int)context;
            if (!_actModule.ActDic.TryGetValue(id, out var activityObj))
            {
                return;
            }
            
            if (activityObj.State != ActivityStateType.Over)
            {
                return;
            }
            
            if (!_actElfDic.TryGetValue(id, out var elfDic))
            {
                return;
            }
                
            if (elfDic.Count > 0)
            {
                foreach (var elf in elfDic.Values)
                {
                    elf?.Recycle();
                }
                elfDic.Clear();
            }
            
            _actElfDic.Remove(id);
        }

        /// <summary>
        /// 清理活动小精灵
        /// </summary>
        [Event(EventIdDef.ClearActivityElf)]
        public void OnClearActivityElf(IEvent e)
        {
            // Same cleanup as OnActivityRefresh, but for any activity the module knows, whatever
            // its state.
            var context = e.GetContext();
            if (context is not int)
            {
                return;
            }

            var id = (int)context;
            if (!_actModule.ActDic.TryGetValue(id, out var activityObj))
            {
                return;
            }
            
            if (!_actElfDic.TryGetValue(id, out var elfDic))
            {
                return;
            }
            
            if (elfDic.Count > 0)
            {
                foreach (var elf in elfDic.Values)
                {
                    elf?.Recycle();
                }
                elfDic.Clear();
            }
                        
            _actElfDic.Remove(id); 
        }
    }
}
