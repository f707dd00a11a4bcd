/*
 * Builds the main board scene once the base scene opens. It creates a MainFogView for each usable
 * area at its named placeholder, builds the purchasable lands, places an ad bottle when allowed,
 * reports loading finished and registers a trigger that shows an activation panel when any area
 * activates. Fog views are kept in FogViews by area id and recycled on close along with the bottle
 * and trigger. Event handlers recreate or focus the bottle and point the camera and an arrow at
 * the next area to unlock. Loading events go out in order: Fog from CreateFogViews, then Finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Scenes.Tiles;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Arrow;
using Hotfix.Game.UI.AreaActive;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using Area = Hotfix.Game.Modules.Scene.Area;

namespace Hotfix.Game.Scenes
{
    public class MainScene : BoardScene
    {
        /// <summary>
        /// Tile coordinates where the bottle may appear. Each CreateAdBottle call picks one at
        /// random and converts it through its tile origin into world space via GoodsLayer.
        /// </summary>
        private static readonly List<Vector2Int> _bottleLocation = new List<Vector2Int>
        {
            new Vector2Int(-10, -1),
            new Vector2Int(-5, 5),
            new Vector2Int(-4, 5),
            new Vector2Int(-7, 3),
            new Vector2Int(-9, 2),
            new Vector2Int(-9, -1)
        };

        private readonly AreaModule _areaModule = GetModule<AreaModule>();
        private readonly AdBottleModule _adBottleModule = GetModule<AdBottleModule>();
        private readonly UiBlockingModule _blockingModule = GetModule<UiBlockingModule>();
        private readonly UniversalTriggerModule _triggerModule = GetModule<UniversalTriggerModule>();
        /// <summary>
        /// Handle from AddTrigger in OnOpen, kept so OnClose removes exactly that trigger; it stays
        /// null if OnOpen returned before registering.
        /// </summary>
        private IUniversalTrigger _trigger;
        private readonly System.Random _random = new();
        private ArrowItem _arrowItem;

        private AdBottle _adBottle;

        /// <summary>
        /// Placeholder transforms keyed by fog name. A fog view is created only for areas whose
        /// FogName is a key here, and next-area arrows read positions from it.
        /// </summary>
        [Component("Board/AirLayer/Fog-10${range}", 2, 38)]
        public Dictionary<string, Transform> FogPlaceholds;

        [Component("Board/AirLayer/Fog-99${range}", 1, 3)]
        public Dictionary<string, Transform> BuyLands;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // Nothing below runs when the base scene fails to open, so no fogs, bottle or trigger
            // are created.
            if (!await base.OnOpen(context))
            {
                return false;
            }

            await CreateFogViews();
            // MysteryScene calls the same method with 2 and its own lands.
            await CreateBuyLands(1, BuyLands);
            await InitAdBottle();
            
            SendLoadingEvent(LoadingType.Finish);

            // OnAreaActivateTrigger runs for ActiveAnyArea triggers at ShowAreaActive priority.
            _trigger = _triggerModule.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty,
                new UTHFunctorAsync(OnAreaActivateTrigger, TriggerPriorityDef.ShowAreaActive));
            return true;
        }

        protected override bool OnClose()
        {
            // The base scene closes first, then the bottle, trigger and fog views are released.
            base.OnClose();

            RecycleAdBottle();

            if (_trigger != null)
            {
                _triggerModule.RemoveTrigger(_trigger);
            }

            RecycleFogsViews();
            return true;
        }

        private async UniTask InitAdBottle()
        {
            // Two gates apply: the AdBottle UI block must be unlocked and the configured function
            // value must be non-zero. Failing either leaves no bottle.
            if (!_blockingModule.GetLockState(UIDef.UiBlockType.AdBottle).IsUnLocked())
            {
                return;
            }

            var isUnlocked = FunctionUtils.GetIntValue(2006);
            if (isUnlocked == 0)
            {
                return;
            }

            await CreateAdBottle();
        }

        private async UniTask CreateAdBottle()
        {
            // Only the first call creates the view. Later calls, such as from AdBottleCreated,
            // reuse it and move it to a new random spot.
            if (_adBottle == null)
            {
                var bottle = await CreateSubView<AdBottle>(UIObject, null);
                _adBottle = bottle;
            }

            // Next(6) yields 0 to 5; for example, index 3 picks tile (-7, 3).
            var index = _random.Next(_bottleLocation.Count);
            var world = GoodsLayer.TransformPoint(_bottleLocation[index].GetTileOrigin());
            _adBottle.SetPanelPosition(world, GoodsDef.CenterOffset);
        }

        private void RecycleAdBottle()
        {
            _adBottle?.Recycle();
            _adBottle = null;
        }

        public AdBottle GetBottle()
        {
            return _adBottle;
        }

        [Event(EventIdDef.AdBottleReceived)]
        public void OnAdBottleReceived(IEvent e)
        {
        }

        [Event(EventIdDef.AdBottleCreated)]
        public async UniTaskVoid OnAdBottleCreated(IEvent e)
        {
            await CreateAdBottle();
        }

        [Event(EventIdDef.SceneMoveToBottle)]
        public void OnMoveToBottle(IEvent e)
        {
            if (_adBottle)
            {
                MoveSceneToLookUIObject(_adBottle);
            }
        }

        private async UniTask CreateFogViews()
        {
            var areas = _areaModule.GetAreas(AreaType.All);
            foreach (var area in areas)
            {
                // Skips areas that are disabled, have no prefab or have no matching placeholder.
                if (area.State == AreaState.Disable) continue;
                if (string.IsNullOrEmpty(area.Prefab)) continue;
                if (!FogPlaceholds.ContainsKey(area.FogName)) continue;

                const string root = "Assets/Bundles/Scenes/";
                var path = PathUtils.Combine(root, area.Prefab);
                // The path joins the bundle root with area.Prefab, and the area goes in as the
                // open context that BaseFogView reads.
                var fogView = await CreateSubView<MainFogView>(AirLayer, path, false, area);
                fogView.SetLocalPosition(FogPlaceholds[area.FogName].localPosition);
                await fogView.Refresh();
                // Indexed assignment overwrites an earlier view with the same id instead of
                // throwing.
                FogViews[area.Id] = fogView;
            }

            SendLoadingEvent(LoadingType.Fog);
        }

        private void RecycleFogsViews()
        {
            foreach (var fogView in FogViews.Values)
            {
                fogView.Recycle();
            }

            FogViews.Clear();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        [Event(EventIdDef.PointToSceneNextAreaArrow)]
        public async UniTaskVoid OnPointToNextArea(IEvent e)
        {
            // Recycles the previous arrow before looking for the next area.
            if (_arrowItem != null)
            {
                _arrowItem.Recycle();
            }

            var next = GetNextAreaTransform();
            if (next == null)
            {
                return;
            }

            MoveCameraToTransform(next);
            // The placeholder's world position is projected to screen space and then into
            // UIObject's local space with the scene camera.
            var screen = Singleton<GameApp>.Instance().SceneCamera.WorldToScreenPoint(next.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UIObject, screen,
                Singleton<GameApp>.Instance().SceneCamera, out var local);
            // Shifts y by GoodsDef.PopupOffset.y - 20. With local.y 100 and an offset y of 50, the
            // arrow sits at y 130, and z is zeroed.
            local = new Vector3(local.x, GoodsDef.PopupOffset.y - 20 + local.y, 0);
            var arrow = await CreateSubView<ArrowItem>(UIObject, null);
            _arrowItem = arrow;
            _arrowItem.Rotate(180);
            _arrowItem.SetLocalPosition(local);
        }

        private void MoveCameraToTransform(Transform transform)
        {
            var position = transform.position;
            // Keeps the placeholder's x and y and uses z -10 as the camera end point.
            var point = new Vector3(position.x, position.y, -10);
            BoardMovement.SetEndCameraPoint(point, 3);
        }

        private Transform GetNextAreaTransform()
        {
            var nextArea = GetModule<AreaModule>().GetNextUnlockArea(AreaType.All);
            if (nextArea != null)
            {
                // The next area's FogName must be a placeholder key, or the dictionary indexer
                // throws KeyNotFoundException.
                return FogPlaceholds[nextArea.FogName];
            }
            return null;
        }


        private async UniTask OnAreaActivateTrigger(IUniversalTrigger trigger, CancellationToken token)
        {
            if (trigger.GetResult() is UTRActiveAnyArea result)
            {
                var area = _areaModule.GetArea(result.AreaId);
                if (area == null) return;
                var text = area.AreaName;
                IView view;
                // Names without '|' show an AreaActivePanel with the localized name. Names
                // containing '|' show a ChapterActivePanel that receives the whole area.
                if (!text.Contains("|"))
                {
                    view = await CreateTopView<AreaActivePanel>(token, (object)LocalizationUtils.GetLocalizedText(text));
                }
                else
                {
                    view = await CreateTopView<ChapterActivePanel>(token, area);
                }
                // The handler finishes only after the panel is recycled, or when the scene's
                // destroy token cancels the wait.
                await view.WaitForRecycle(GetDestroyCancellationToken());
            }
        }
    }
}
