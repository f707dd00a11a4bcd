/*
 * Shows one goods entity on the board as a pooled prefab view. On open it looks up the entity by
 * id and reads its size. It adds a pooled locked or unactivated overlay and loads a content
 * sub-view whose prefab and kind come from entity properties. It then either plays an appear
 * animation and becomes ready after a timer, or becomes ready at once. Refresh re-syncs overlay,
 * content, material, drag and collider state from the entity. _viewState gates input: clicks and
 * previews need Noraml, and the remove animations switch to Disappear so later refreshes are
 * skipped.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Constant;
using Game.Core.Base.Event;
using Game.Scenes;
using Game.Scenes.Tiles;
using Game.Utils;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Objects.Effects;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Notification;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;
using GameAppSingleton = vFrame.Core.Singletons.Singleton<Game.GameApp>;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/Goods.prefab")]
    public class GoodsView : GameObjectView
    {
        // 物品出生动画时长
        private const float AppearAnimDuration = 0.7f;

        // 物品合成消失动画时长
        private const float MergeRemoveAnimDuration = 0.2f;

        // 物品模块加载状态
        private GoodsViewState _viewState = GoodsViewState.Noraml;

        /// <summary>
        /// Content offset keyed first by content type, then by goods size. CreateGoodsContent
        /// indexes it with [contentType][_size], so the size must be 1 or 2; any other key throws
        /// KeyNotFoundException. For example, a size 2 image goods sits at (2.770, 0.500), twice
        /// the size 1 x offset.
        /// </summary>
        private readonly Dictionary<GoodsContentType, Dictionary<int, Vector2>> _contentOffsets =
            new Dictionary<GoodsContentType, Dictionary<int, Vector2>>()
            {
                {
                    GoodsContentType.Image,
                    new Dictionary<int, Vector2>()
                    {
                        {
                            1, new Vector2(1.385f,0.550f)
                        },
                        {
                            2, new Vector2(2.770f,0.500f)
                        }
                    }
                },
                {
                    GoodsContentType.Spine,
                    new Dictionary<int, Vector2>()
                    {
                        {
                            1, new Vector2(1.385f,-0.1f)
                        },
                        {
                            2, new Vector2(2.770f,-0.2f)

                        }
                    }
                },
                {
                    GoodsContentType.Empty,
                    new Dictionary<int, Vector2>()
                    {
                        {
                            1, Vector2.zero
                        },
                        {
                            2, Vector2.zero
                        }
                    }
                }
            };

        /// <summary>
        /// Tint given to the content in Moving when the cells under the dragged goods fail the
        /// placeable check.
        /// </summary>
        private readonly Color _colorRed = new Color(0.973f,0.612f,0.600f,1.0f);
        #region 字段

        /// <summary>
        /// 入场位置UI
        /// </summary>
        protected readonly RectTransform UIObject =
            Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("Object");

        /// <summary>
        /// 出场位置UI
        /// </summary>
        protected readonly RectTransform UIObjectHigh =
            Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("ObjectHigh");

        // 大小
        private int _size = 1;

        // 实体ID
        protected ulong EntityId;

        // 实体
        protected GoodsEntity Entity;

        /// <summary>
        /// Pooled view that draws the glow during a drag or merge preview. PlayGlowAnim takes it
        /// from the pool and StopGlowAnim returns it and clears this field.
        /// </summary>
        private GoodsBaseView _baseView;

        // 物品锁定特效
        private GoodsLockedEffect _goodsLockedEffect;

        // 物品未激活特效
        private GoodsUnactivatedEffect _goodsUnactivatedEffect;

        // 物品显示
        protected GoodsContent GoodsContent;

        /// <summary>
        /// Gets the entity id in InitializeData. Its movable flag is written through the Movable
        /// property.
        /// </summary>
        [Component]
        public GoodsMovement Movement;

        [Component]
        public PolygonCollider2D Collider;

        [Component]
        public LongPress LongPress;

        /// <summary>
        /// Enabled exactly when the goods is not movable, as set by the Movable setter.
        /// </summary>
        [Component]
        public EventPassOn EventPassOn;

        /// <summary>
        /// Used by Moving to check whether the goods fits at the hovered location.
        /// </summary>
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();

        #endregion

        /// <summary>
        /// Caches the id, the entity and its size. This must run before UpdateEffect and
        /// CreateGoodsContent, since both read Entity and _size.
        /// </summary>
        private void InitializeData(ulong eId)
        {
            EntityId = eId;
            var entityManager = Singleton<HotfixApp>.Instance().GetEntityManager();
            Entity = entityManager.GetEntity<GoodsEntity>(EntityType.Goods, eId);
            Movement.EntityId = eId;
            _size = Entity.GetIntProperty(PropertyDef.Size);
        }

        /// <summary>
        /// Drives the collider. A missing collider reads as false, and writing to it is ignored.
        /// </summary>
        public bool Interactive
        {
            get => Collider != null && Collider.enabled;
            set
            {
                if (Collider == null)
                {
                    return;
                }
                Collider.enabled = value;
            }
        }

        /// <summary>
        /// Setting this also sets EventPassOn to the opposite value, so a fixed goods hands its
        /// input on instead of being dragged.
        /// </summary>
        public bool Movable
        {
            get => Movement != null && Movement.movable;
            set
            {
                if (Movement == null)
                {
                    return;
                }
                Movement.movable = value;
                EventPassOn.Enable = !value;
            }
        }

        /// <summary>
        /// Returns false without building anything when the context is not a GoodsViewContext. An
        /// initial state other than Appear or Noraml runs neither branch, so _viewState keeps that
        /// state and clicks and previews stay blocked.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            var viewContext = context as GoodsViewContext;
            if (viewContext == null)
            {
                Logger.Error(LogTagDef.View, "GoodsView context invalid");
                return false;
            }
            // Entity and size must be known before the overlay and content are built from them.
            InitializeData(viewContext.EntityId);
            await UpdateEffect();
            await CreateGoodsContent();
            // Removed again in OnClose through RemoveAllListeners.
            LongPress.onStateChanged.AddListener(OnLongPressChanged);
            _viewState = viewContext.InitState;
            if (_viewState == GoodsViewState.Appear)
            {
                PlayAnimation("Appear");
                GoodsContent.PlayCreateEffect();
                PlayOtherAppearAnimation();
                // After the 0.7 s appear animation, AfterAppear makes the view ready for clicks
                // and previews.
                AttachTimer(AppearAnimDuration, AfterAppear);
            }
            else if (_viewState == GoodsViewState.Noraml)
            {
                GoodsContent.StopCreateEffect();
                AfterAppear();
            }
            return true;
        }

        /// <summary>
        /// Only the start of a long press dispatches ShowPreview with the entity. The release is
        /// only logged.
        /// </summary>
        private void OnLongPressChanged(bool running)
        {
            Logger.Debug(LogTagDef.View, "OnLongPressChanged running:{0}", running);
            if (running)
            {
                GameAppSingleton.Instance().GetEventDispatcher()
                    .DispatchEvent((int)EventEnum.ShowPreview, Entity);
            }
        }

        /// <summary>
        /// Tears down in order: stops content animation, tweens and glow, then returns the overlays
        /// and content to their pools. Later refresh or open calls then start from empty fields.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            LongPress.RemoveAllListeners();
            GoodsContent?.StopAnimation();
            // DOKill(true) on the transform jumps any running move tween to its end before killing
            // it.
            StopMergeRemoveAnim();
            // Passing true stops the icon animation without easing back.
            StopMergePreview(true);
            RecycleEffect();
            RecycleGoodsContent();

            return true;
        }

        /// <summary>
        /// Skipped while the goods is in Disappear, so a goods being removed does not get fresh
        /// overlays or material.
        /// </summary>
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            if (_viewState == GoodsViewState.Disappear)
            {
                Logger.Info(LogTagDef.View, "Refresh goods view when goods disappear");
                return true;
            }
            await UpdateEffect();
            await GoodsContent.Refresh();
            UpdateMaterial();
            Movable = Entity.Movable();
            // Only Locked goods lose their collider. Unactivated goods can still be clicked, and
            // OnClick shows them a notification.
            Interactive = Entity.State != GoodsState.Locked;
            return true;
        }

        /// <summary>
        /// Builds the content only once per open. RecycleGoodsContent clears the field so a later
        /// open builds it again. The AssetName property is combined under Assets/Bundles/Objects/
        /// to form the prefab path. A content type missing from GoodsContentTypeMap returns early
        /// and leaves GoodsContent null.
        /// </summary>
        private async UniTask CreateGoodsContent()
        {
            if (GoodsContent != null)
            {
                return;
            }

            var contentPrefabPath = Entity.GetStringProperty(PropertyDef.AssetName);
            contentPrefabPath = global::Game.Utils.PathUtils.Combine("Assets/Bundles/Objects/", contentPrefabPath);

            var contentType = (GoodsContentType)Entity.GetIntProperty(PropertyDef.GoodsContentType);
            if (!GoodsDef.GoodsContentTypeMap.TryGetValue(contentType, out var goodsContentType)) {
                return;
            }

            var contentView = await CreateSubView(goodsContentType, Transform, contentPrefabPath, context: Entity);
            GoodsContent = contentView as GoodsContent;
            // Positions the content by type and size through the offset table, for example Spine
            // at size 1 gives (1.385, -0.1).
            GoodsContent.SetLocalPosition(_contentOffsets[contentType][_size]);
        }

        /// <summary>
        /// Clearing the reference lets CreateGoodsContent create new content on the next open.
        /// </summary>
        private void RecycleGoodsContent()
        {
            if (GoodsContent == null)
            {
                return;
            }

            GoodsContent.Recycle();
            GoodsContent = null;
        }

        /// <summary>
        /// Maps the entity state to a material: Locked and Unactivated get their own material, and
        /// every other state gets Normal.
        /// </summary>
        private GoodsMaterialType GetGoodsMaterialType()
        {
            var result = GoodsMaterialType.Normal;
            switch (Entity.State)
            {
                case GoodsState.Locked:
                    result = GoodsMaterialType.Locked;
                    break;
                case GoodsState.Unactivated:
                    result = GoodsMaterialType.Unactivated;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gives the overlay back to the shared pool and clears the field, so the next UpdateEffect
        /// dequeues a fresh one.
        /// </summary>
        private void RecycleGoodsLockedEffect()
        {
            if (_goodsLockedEffect != null)
            {
                ViewPool<GoodsLockedEffect>.Shared.Enqueue(_goodsLockedEffect);
                _goodsLockedEffect = null;
            }
        }

        private void RecycleGoodsUnactivatedEffect()
        {
            if (_goodsUnactivatedEffect != null)
            {
                ViewPool<GoodsUnactivatedEffect>.Shared.Enqueue(_goodsUnactivatedEffect);
                _goodsUnactivatedEffect = null;
            }
        }

        /// <summary>
        /// Keeps at most one overlay. Locked and Unactivated each recycle the other kind, and any
        /// other state recycles both. An overlay already held is reused rather than dequeued again.
        /// It is parented, scaled and moved by size, so a size 2 goods gets scale (2, 2, 1) and
        /// twice CenterOffsetScene.
        /// </summary>
        private async UniTask UpdateEffect()
        {
            // Read fresh from the entity here rather than from the cached _size.
            var size = Entity.GetIntProperty(PropertyDef.Size);
            switch (Entity.State)
            {
                case GoodsState.Locked:
                    // 这里确保同时只存在一个效果
                    RecycleGoodsUnactivatedEffect();
                    if (_goodsLockedEffect == null)
                    {
                        _goodsLockedEffect = await ViewPool<GoodsLockedEffect>.Shared.Dequeue();
                    }

                    _goodsLockedEffect.PlaceToParent(Transform);
                    _goodsLockedEffect.SetScale(new Vector3(size, size, 1));
                    _goodsLockedEffect.SetLocalPosition(GoodsDef.CenterOffsetScene * size);
                    break;
                case GoodsState.Unactivated:
                    RecycleGoodsLockedEffect();
                    if (_goodsUnactivatedEffect == null)
                    {
                        _goodsUnactivatedEffect = await ViewPool<GoodsUnactivatedEffect>.Shared.Dequeue();
                    }

                    _goodsUnactivatedEffect.PlaceToParent(Transform);
                    _goodsUnactivatedEffect.SetScale(new Vector3(size, size, 1));
                    _goodsUnactivatedEffect.SetLocalPosition(GoodsDef.CenterOffsetScene * size);
                    break;
                default:
                    RecycleEffect();
                    break;
            }
        }

        private void RecycleEffect()
        {
            RecycleGoodsLockedEffect();
            RecycleGoodsUnactivatedEffect();
        }

        #region 对外函数

        /// <summary>
        /// Hides any attached UI, then moves the view back to the entity's current Location.
        /// </summary>
        public void Push()
        {
            if (Movement == null)
            {
                return;
            }
            HideUI();
            Movement.Push(Entity.Location);
        }

        public void SetTilePosition(Vector2Int location)
        {
            if (Movement == null)
            {
                return;
            }
            Movement.SetTilePosition(location);
        }

        public Vector3 GetTransformPosition()
        {
            return Transform.position;
        }

        /// <summary>
        /// Waits for the glow to be set up before the icon starts animating toward the target tile.
        /// </summary>
        public async UniTask StartMergePreview(Vector2Int targetLocation)
        {
            await PlayGlowAnim("Glow");
            GoodsContent?.PlayIconAnim(targetLocation);
        }

        public void StopMergePreview(bool immediately = false)
        {
            StopGlowAnim();
            GoodsContent?.StopIconAnim(immediately);
        }
        
        
        /// <summary>
        /// Does nothing once the GameObject is gone. A glow view already held is reused, so the
        /// repeated Moving calls during a drag dequeue at most one.
        /// </summary>
        private async UniTask PlayGlowAnim(string glowName)
        {
            if (GameObject == null)
            {
                return;
            }

            if (_baseView == null)
            {
                _baseView = await ViewPool<GoodsBaseView>.Shared.Dequeue();
            }
            _baseView.SetScale(new Vector3(_size, _size));
            _baseView.PlaceToParent(Transform);
            _baseView.PlayGlowAnim(glowName);
        }

        /// <summary>
        /// Stops the glow and returns the view to the pool. It is a no-op when no glow is held, so
        /// OnClose can call it without checks.
        /// </summary>
        private void StopGlowAnim()
        {
            if (GameObject == null || _baseView == null)
            {
                return;
            }

            _baseView.StopGlowAnim();
            ViewPool<GoodsBaseView>.Shared.Enqueue(_baseView);
            _baseView = null;
        }

        /// <summary>
        /// Turns off the collider and sets Disappear first, which blocks clicks, previews and
        /// refreshes. Movement is disabled so it does not fight the tween. The view then slides to
        /// the target tile origin over 0.2 s with InQuint easing and recycles itself when the tween
        /// completes.
        /// </summary>
        public void PlayMergeRemoveAnim(Vector2Int targetLocation)
        {
            Interactive = false;
            _viewState = GoodsViewState.Disappear;
            var tileOrigin = TilesUtils.GetTileOrigin(targetLocation);
            Movement.enabled = false;
            _ = Transform.DOLocalMove(tileOrigin, MergeRemoveAnimDuration)
                .SetEase(Ease.InQuint)
                .OnComplete(Recycle);
        }

        private void StopMergeRemoveAnim()
        {
            Transform.DOKill(true);
        }
        /// <summary>
        /// Dispatches a tip event and an effect event at the entity's tile origin, then plays the
        /// content's Disappear animation.
        /// </summary>
        private void Disappear() {
            var position = Entity.TileOrigin;
            GameAppSingleton.Instance().GetEventDispatcher()
                .DispatchEvent((int)GameEvent.ShowOperationTipView, new EffectViewEventContext(0,position));
            GameAppSingleton.Instance().GetEventDispatcher()
                .DispatchEvent((int)GameEvent.ShowOperationEffectView, new EffectViewEventContext(300,position));
            GoodsContent?.PlayAnimation("Disappear");
        }

        /// <summary>
        /// Unlike the merge version, this leaves the view where it is and does not recycle it. It
        /// only blocks input and runs Disappear after the same 0.2 s delay.
        /// </summary>
        public void PlayRemoveAnim(Vector2Int targetLocation)
        {
            Interactive = false;
            _viewState = GoodsViewState.Disappear;
            AttachTimer(MergeRemoveAnimDuration, Disappear);
        }

        /// <summary>
        /// Fire-and-forget: the dropped effect is centred on the goods and returned to its pool
        /// after 3 seconds by a timer.
        /// </summary>
        public async UniTaskVoid PlayDroppedEffect()
        {
            var droppedGoodsEffect = await ViewPool<DroppedGoodsEffect>.Shared.Dequeue();
            droppedGoodsEffect.PlaceToParent(Transform);
            droppedGoodsEffect.SetLocalPosition(GoodsDef.CenterOffsetScene);
            AttachTimer(3f, () => { ViewPool<DroppedGoodsEffect>.Shared.Enqueue(droppedGoodsEffect); });
        }

        public void PlayAnimation(string animationName)
        {
            GoodsContent?.PlayAnimation(animationName);
        }

        /// <summary>
        /// Only a ready view whose entity is interactive reacts. Removable goods glow and the rest
        /// fade to alpha 0.3. StopRemovePreview undoes this by the same tests, so the entity's
        /// answers must not change in between, or the fade or glow is left in place.
        /// </summary>
        public void PlayRemovePreview()
        {
            if (_viewState != GoodsViewState.Noraml)
            {
                return;
            }

            if (!Entity.Interactive())
            {
                return;
            }

            if (Entity.Removable())
            {
                GoodsContent?.PlayAnimation("GoodGlow");
            }
            else
            {
                GoodsContent?.SetAlpha(0.3f);
            }
        }

        public void StopRemovePreview()
        {
            if (_viewState != GoodsViewState.Noraml)
            {
                return;
            }

            if (!Entity.Interactive())
            {
                return;
            }

            if (Entity.Removable())
            {
                GoodsContent?.StopAnimation();
            }
            else
            {
                GoodsContent?.SetAlpha(1.0f);
            }
        }

        /// <summary>
        /// Same pattern as the remove preview, but it tests CanSell.
        /// </summary>
        public void PlaySellPreview()
        {
            if (_viewState != GoodsViewState.Noraml)
            {
                return;
            }

            if (!Entity.Interactive())
            {
                return;
            }

            if (Entity.CanSell())
            {
                GoodsContent?.PlayAnimation("GoodGlow");
            }
            else
            {
                GoodsContent?.SetAlpha(0.3f);
            }
        }

        public void StopSellPreview()
        {
            if (_viewState != GoodsViewState.Noraml)
            {
                return;
            }

            if (!Entity.Interactive())
            {
                return;
            }

            if (Entity.CanSell())
            {
                GoodsContent?.StopAnimation();
            }
            else
            {
                GoodsContent?.SetAlpha(1.0f);
            }
        }

        /// <summary>
        /// Ignored outside Noraml, for example during the 0.7 s appear animation or after a remove
        /// animation has begun.
        /// </summary>
        public async UniTask Click()
        {
            if (_viewState != GoodsViewState.Noraml)
            {
                Logger.Info(LogTagDef.View, "Click goods view when goods not ready");
                return;
            }

            await OnClick();
        }

        /// <summary>
        /// Passing true to GetComponentsInChildren also reaches inactive children, so they keep the
        /// right layer when they are later shown.
        /// </summary>
        public void SetSortingLayerRecursive(string sortingLayerName)
        {
            var renderers = Transform.GetComponentsInChildren<Renderer>(true);
            foreach (var render in renderers)
            {
                render.sortingLayerName = sortingLayerName;
            }
        }

        #endregion

        #region 虚函数

        /// <summary>
        /// Checks in priority order. Locked or unactivated goods always get the plain click sound,
        /// even chests. Next come the diamond and gold coin chests, then the cook book, and
        /// everything else gets the plain click.
        /// </summary>
        private void PlayClickSound()
        {
            if (Entity.State == GoodsState.Unactivated ||
                Entity.State == GoodsState.Locked)
            {
                PlaySoundById(SoundIdDef.GoodsClick,false);
                return;
            }
            var goodsType = (GoodsTypeDef)Entity.GetIntProperty(PropertyDef.GoodsType);
            // 钻石金币物品
            if (goodsType == GoodsTypeDef.DiamondChest
                || goodsType == GoodsTypeDef.GoldCoinChest)
            {
                PlaySoundById(SoundIdDef.GoldOrDiamondClick,false);
                return;
            }

            if (goodsType == GoodsTypeDef.CookBook)
            {
                PlaySoundById(SoundIdDef.ClickCookBook,false);
                return;
            }

            PlaySoundById(SoundIdDef.GoodsClick,false);
        }
        
        /// <summary>
        /// Unactivated goods show a text notification by id. Other goods show the merge tip only
        /// when their ShowOrderMerge flag is set. The click sound plays in both cases.
        /// </summary>
        public virtual UniTask OnClick()
        {
            GoodsContent?.PlayAnimation("Click");
            if(Entity.State == GoodsState.Unactivated){
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_TEAT_SHADOW");
            }else{
                GoodsViewClickTips();
            }
            // 播放点击音效
            PlayClickSound();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// The drag-begin event goes to both the game dispatcher and the tutorial, keyed by entity
        /// id.
        /// </summary>
        public virtual UniTask MovingBegin()
        {
            // 将当前物体的SortingLayer设置为最上面
            SetSortingLayerRecursive("Operation");
            PlaySoundById(SoundIdDef.GoodsClick,false);
            ExecuteMovingBeginNotification();
            return UniTask.CompletedTask;
        }

        private void ExecuteMovingBeginNotification()
        {
            var eventDispatcher = GameAppSingleton.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent((int)(GameEvent.GoodsBeginDrag), EntityId);
            eventDispatcher.DispatchEvent(Tutorial.NotifyType.MergeBeginDrag, EntityId);
        }

        /// <summary>
        /// Runs on every hovered cell. Goods with an AnimationName property get no tint or glow.
        /// The others are checked against the cells for their size: a fit gives white with Glow,
        /// and a miss gives red with RedGlow. The existing glow view is reused each time. HideUI
        /// runs in either case.
        /// </summary>
        public virtual async UniTask Moving(Vector2Int location)
        {
            // 先不处理动画中的物品
            if (string.IsNullOrEmpty(Entity.GetStringProperty(PropertyDef.AnimationName)))
            {
                // 移动过程中垫一个面板做颜色反馈
                if (_goodsModule.PlaceableCheck(location, _size, EntityId))
                {
                    GoodsContent?.SetColor(Color.white);
                    await PlayGlowAnim("Glow");
                }
                else
                {
                    GoodsContent?.SetColor(_colorRed);
                    await PlayGlowAnim("RedGlow");
                }
            }

            HideUI();
        }

        /// <summary>
        /// The sorting layer is reset for every goods, but the glow and tint are cleared only under
        /// the same AnimationName test that Moving used to add them.
        /// </summary>
        public virtual UniTask MovingEnd()
        {
            // 将物体SortingLayer的层级重置为Goods层级
            SetSortingLayerRecursive(GetGoodsLayer());
            // 先不处理动画中的物品
            if (string.IsNullOrEmpty(Entity.GetStringProperty(PropertyDef.AnimationName)))
            {
                StopGlowAnim();
                GoodsContent?.SetColor(Color.white);
            }

            ExecuteMovingEndNotification();
            PlaySoundById(SoundIdDef.GoodsDrag,false);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// A goods resting on a cell the block module reports as a layer-change grid stays on the
        /// Operation layer. Otherwise it returns to Goods.
        /// </summary>
        private string GetGoodsLayer()
        {
            var blockGrid = View.GetModule<BlockModule>().IsContainerLayerChangeGrid(Entity.Location);
            return blockGrid ? "Operation" : "Goods";
        }

        private void ExecuteMovingEndNotification()
        {
            var eventDispatcher = GameAppSingleton.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent((int)(GameEvent.GoodsEndDrag), EntityId);
            eventDispatcher.DispatchEvent(Tutorial.NotifyType.MergeEndDrag, EntityId);
        }

        public virtual UniTask MovingComplete()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Called by Push and Moving and empty here. It is a hook for subclasses that show extra
        /// UI.
        /// </summary>
        protected virtual void HideUI()
        {
        }

        /// <summary>
        /// Marks the view ready. An override must still set this state, or clicks and previews stay
        /// blocked.
        /// </summary>
        protected virtual void AfterAppear()
        {
            _viewState = GoodsViewState.Noraml;
        }

        public virtual UniTask ShowInfo()
        {
            return UniTask.CompletedTask;
        }

        public virtual void PlayOtherAppearAnimation()
        {
        }

        /// <summary>
        /// Normal goods of type GrayBuilding get the Gray material. A state outside the three cases
        /// throws ArgumentOutOfRangeException, which then escapes from OnRefresh.
        /// </summary>
        private void UpdateMaterial()
        {
            switch (Entity.State)
            {
                case GoodsState.Normal:
                    var goodsType = (GoodsTypeDef)Entity.GetIntProperty(PropertyDef.GoodsType);
                    GoodsContent?.SetMaterial(goodsType == GoodsTypeDef.GrayBuilding ? GoodsMaterialType.Gray : GoodsMaterialType.Normal);
                    break;
                case GoodsState.Locked:
                    GoodsContent?.SetMaterial(GoodsMaterialType.Locked);
                    break;
                case GoodsState.Unactivated:
                    GoodsContent?.SetMaterial(GoodsMaterialType.Unactivated);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Builds the tip context from the entity and queues it as a UI notification, but only when
        /// ShowOrderMerge is true.
        /// </summary>
        private void GoodsViewClickTips()
        {
            bool isTip = Entity.GetBooleanProperty(PropertyDef.ShowOrderMerge);
            if (!isTip) return;
            GoodsMergeTipsContext tipsContext = Hotfix.Common.Utils.GoodsUtils.CreateTipContextByEntity(Entity);
            Singleton<HotfixApp>.Instance().GetUIManager().AddNotification(tipsContext);
        }

        #endregion
    }

   

    
    
    /// <summary>
    /// Sets the sprite's material by type. It loads the asset named in GoodsDef.GoodsMaterials from
    /// the Materials folder and assigns it as sharedMaterial, so the renderer uses the loaded asset
    /// directly rather than a per-instance copy.
    /// </summary>
    public class GroundView : GameObjectView
    {
        [Component]public SpriteRenderer Renderer;
        public async UniTask SetMaterial(GoodsMaterialType type)
        {
            // A type with no entry in GoodsMaterials throws KeyNotFoundException here.
            var materialName = GoodsDef.GoodsMaterials[type];
            materialName = global::Game.Utils.PathUtils.Combine("Assets/Bundles/Objects/Goods/Materials/", materialName);
            var material = await LoadAssetAsync<Material>(materialName);
            Renderer.sharedMaterial = material;
        }
    }
    
    /// <summary>
    /// Behaves exactly like GoodsView on the GoodsSizeTwo prefab, and only the binding depth
    /// returned differs.
    /// </summary>
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsSizeTwo.prefab", false)]
    public class CastleBase : GoodsView {
        protected override int GetBindingDepth() => 2;
    }
}
