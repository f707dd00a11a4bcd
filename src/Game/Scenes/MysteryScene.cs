/*
 * Builds the mystery board scene once the base scene opens. It merges the extra outer placeholders
 * into the outer set, creates outer and center fog views from their own placeholder sets, shows
 * key items from KeyModule, enables unlocked artworks, builds purchasable lands and registers a
 * move-and-activate trigger. Keys link the parts: unlocking a rewarded outer area creates a key
 * near its fog, KeyCreated adds the key's view, and KeyUnlockArea flies it to a center fog while
 * the camera moves there. Key views are tracked by key index and fog views by area id, and both
 * are recycled on close.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Artwork;
using Hotfix.Game.Modules.Key;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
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
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Scenes
{
    public class MysteryScene : BoardScene
    {
        /// <summary>
        /// Added to the key's UI-local spawn point, so a key appears 100 units left of and 100
        /// below the fog's projected position.
        /// </summary>
        private readonly Vector2 _keyOffset = new Vector2(-100, -100);
        /// <summary>
        /// Maps key index to view. Add throws on a duplicate index, so each key may be shown only
        /// once per open.
        /// </summary>
        private readonly Dictionary<ulong, KeyItem> _keyItems = new();
        private readonly KeyModule _keyModule = GetModule<KeyModule>();
        private readonly AreaModule _areaModule = GetModule<AreaModule>();
        private readonly ArtworkModule _artworkModule = GetModule<ArtworkModule>();
        private readonly UniversalTriggerModule _triggerModule = GetModule<UniversalTriggerModule>();
        /// <summary>
        /// Handles registered by AddTriggers, so RemoveTriggers can remove them on close.
        /// </summary>
        private readonly List<IUniversalTrigger> _triggers = new();

        [Component("Board/AirLayer/Fog-20${range}", 1, 15)]
        public Dictionary<string, Transform> OuterFogPlaceholds;

        [Component("Board/AirLayer/Fog-24${range}", 16, 25)]
        public Dictionary<string, Transform> NewOuterFogPlaceholds;

        [Component("Board/AirLayer/Fog-210${range}", 2, 49)]
        public Dictionary<string, Transform> CenterFogPlaceholds;

        [SubView("Board/GoodsLayer/Artwork-${range}", 11001, 11005)]
        public Dictionary<string, ArtworkView> ArtworkViews;
        
        [Component("Board/AirLayer/Fog-88${range}", 1, 2)]
        public Dictionary<string, Transform> BuyLands;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            if (!await base.OnOpen(context))
            {
                return false;
            }
            
            // The extra placeholders join the outer set without replacing existing names. This
            // must come before CreateFogViews so outer fog creation and AreaUnlocked both see
            // them.
            foreach (var holder in NewOuterFogPlaceholds)
            {
                if (!OuterFogPlaceholds.ContainsKey(holder.Key))
                {
                    OuterFogPlaceholds.Add(holder.Key, holder.Value);
                }
            }
            await CreateFogViews();
            await CreateKeyItems();
            await UpdateArtworks();

            await CreateBuyLands(2, BuyLands);
            
            AddTriggers();

            SendLoadingEvent(LoadingType.Finish);
            return true;
        }

        protected override bool OnClose()
        {
            base.OnClose();

            RemoveTriggers();

            RecycleKeyItems();
            RecycleFogsViews();
            return true;
        }

        private async UniTask UpdateArtworks()
        {
            var ids = _artworkModule.GetUnlockedArtwork();
            foreach (var id in ids)
            {
                var name = $"Artwork-{id}";
                // Ids without a bound view are skipped; for example, id 11003 looks up
                // "Artwork-11003".
                if (ArtworkViews.TryGetValue(name, out var artwork) && artwork != null)
                {
                    await artwork.Enable();
                }
            }
        }

        private void AddTriggers()
        {
            // Starts from an empty list, so the one trigger added here is the one RemoveTriggers
            // later removes.
            _triggers.Clear();
            var trigger = _triggerModule.AddTrigger(TriggerTypeDef.MoveAndActiveArea, UniversalTriggerArgs.Empty,
                new UTHFunctorAsync(OnMoveAndActiveAreaTrigger, TriggerPriorityDef.SceneCameraMove));
            _triggers.Add(trigger);
        }

        private void RemoveTriggers()
        {
            foreach (var trigger in _triggers)
            {
                _triggerModule.RemoveTrigger(trigger);
            }

            _triggers.Clear();
        }

        private async UniTask OnMoveAndActiveAreaTrigger(IUniversalTrigger trigger, CancellationToken token)
        {
            if (trigger.GetResult() is UTRMoveAndActiveArea result)
            {
                var area = _areaModule.GetArea(result.AreaId);
                if (area == null) return;
                var areaId = area.Id;
                // Starts the camera move, then waits one second. If the token cancels, the delay
                // throws, so neither FogUpdate nor AreaActivated is sent; otherwise FogUpdate goes
                // out before AreaActivated.
                MovingTowardsFog(areaId);
                await UniTask.Delay(1000, cancellationToken: token);
                var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
                dispatcher.DispatchEvent(EventIdDef.FogUpdate);
                dispatcher.DispatchEvent(EventIdDef.AreaActivated, area);
            }
        }

        /// <summary>
        /// Shared by both fog kinds, with fogType choosing the view class. A created view that is
        /// not a BaseFogView is skipped and never recorded.
        /// </summary>
        private async UniTask CreateFogViews(IEnumerable<Area> areas, Type fogType,
            Dictionary<string, Transform> placeholds)
        {
            foreach (var area in areas)
            {
                if (area.State == AreaState.Disable) continue;
                if (string.IsNullOrEmpty(area.Prefab)) continue;
                if (!placeholds.ContainsKey(area.FogName)) continue;

                const string root = "Assets/Bundles/Scenes/";
                var path = PathUtils.Combine(root, area.Prefab);
                var view = await CreateSubView(fogType, AirLayer, path, false, area);
                if (view is not BaseFogView fogView)
                {
                    continue;
                }
                
                fogView.SetLocalPosition(placeholds[area.FogName].localPosition);
                await fogView.Refresh();
                FogViews[area.Id] = fogView;
            }
        }

        private async UniTask CreateFogViews()
        {
            var areas = _areaModule.GetAreas(AreaType.Outer);
            // Outer fogs are built before center fogs. Both write FogViews by area id, so an id
            // present in both sets ends up holding the center view.
            await CreateFogViews(areas, typeof(OuterFogView), OuterFogPlaceholds);

            areas = _areaModule.GetAreas(AreaType.Center);
            await CreateFogViews(areas, typeof(CenterFogView), CenterFogPlaceholds);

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

        private async UniTask CreateKeyItems()
        {
            var keys = _keyModule.GetAllKeys();
            foreach (var key in keys)
            {
                // Key views sit on UIObjectHigh at each key's stored local position.
                var keyItem = await CreateSubView<KeyItem>(UIObjectHigh, key);
                keyItem.SetLocalPosition(key.LocalPosition);
                _keyItems.Add(key.Index, keyItem);
            }
        }

        private void RecycleKeyItems()
        {
            foreach (var keyItem in _keyItems.Values)
            {
                keyItem?.Recycle();
            }

            _keyItems.Clear();
        }

        [Event(EventIdDef.SceneRemoveFog)]
        public async UniTaskVoid OnSceneRemoveFog(IEvent e)
        {
            // The context must be a boxed int, since unboxing any other type throws. Artworks are
            // re-evaluated on every fog removal.
            var areaId = (int)e.GetContext();
            Logger.Debug(LogTagDef.View, "OnSceneRemoveFog AreaId {0}", areaId);
            await UpdateArtworks();
        }


        [Event(EventIdDef.AreaUnlocked)]
        public void OnAreaUnlocked(IEvent e)
        {
            // A key spawns only for areas with a positive UnlockReward whose fog is an outer
            // placeholder. Its position is the fog's world point projected to screen space, mapped
            // into FloatUIObject's local space, then shifted by _keyOffset.
            var area = e.GetContext() as Area;
            if (area.UnlockReward <= 0)
            {
                return;
            }

            if (!OuterFogPlaceholds.ContainsKey(area.FogName))
            {
                return;
            }

            var app = Singleton<GameApp>.Instance();
            var screen = app.SceneCamera.WorldToScreenPoint(OuterFogPlaceholds[area.FogName].position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(FloatUIObject, screen, app.SceneCamera,
                out var local);
            _keyModule.CreateKey(local + _keyOffset);
        }

        [Event(EventIdDef.KeyCreated)]
        public async UniTaskVoid OnKeyCreated(IEvent e)
        {
            var key = e.GetContext() as Key;
            var keyItem = await CreateSubView<KeyItem>(UIObjectHigh, key);
            keyItem.SetLocalPosition(key.LocalPosition);
            _keyItems.Add(key.Index, keyItem);
        }

        [Event(EventIdDef.KeyRemoved)]
        public void OnKeyRemoved(IEvent e)
        {
            // The context must be a boxed ulong key index.
            var keyIndex = (ulong)e.GetContext();
            if (!_keyItems.TryGetValue(keyIndex, out var view))
            {
                Logger.Warning(LogTagDef.View, "OnKeyRemoved invalid key index {0}", keyIndex);
                return;
            }

            // The view is recycled before its entry is removed; a missing index only logs a
            // warning.
            view?.Recycle();
            _keyItems.Remove(keyIndex);
        }

        [Event(EventIdDef.KeyUnlockArea)]
        public void OnKeyUnlockArea(IEvent e)
        {
            // Checks run in order: key view, area, then center placeholder. Each failure logs a
            // warning and does nothing else.
            var context = e.GetContext() as KeyUnlockAreaEventContext;
            if (!_keyItems.TryGetValue(context.KeyIndex, out var view))
            {
                Logger.Warning(LogTagDef.View, "OnKeyUnlockArea invalid key index {0}", context.KeyIndex);
                return;
            }

            var area = context.Area;
            if (area == null)
            {
                Logger.Warning(LogTagDef.View, "OnKeyUnlockArea invalid area");
                return;
            }

            if (!CenterFogPlaceholds.ContainsKey(area.FogName))
            {
                Logger.Warning(LogTagDef.View, "OnKeyUnlockArea invalid fog {0}", area.FogName);
                return;
            }

            MovingTowardsFog(area.Id);
            // Only center fogs are key targets. The camera heads for the area while the key view
            // flies to the placeholder's world position.
            view.FlyTo(area.Id, CenterFogPlaceholds[area.FogName].position);
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
