/*
 * Opens an activity board scene and fills it with fog views for areas not yet unlocked. OnOpen
 * runs the base open, then CreateFogViews, then sends the Finish loading event; if the base open
 * fails, nothing else runs. CreateFogViews matches each area to a placeholder transform collected
 * from the board prefab, spawns an ActivityFogView at that spot, refreshes it and records it in
 * FogViews by area id. OnClose recycles and clears those views.
 */
namespace Hotfix.Game.Scenes
{
    using Cysharp.Threading.Tasks;
    using Hotfix.Engine.Views.Attributes;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using global::Game.Constant;
    using global::Game.Utils;
    using Hotfix.Common.Constant;
    using Hotfix.Engine.Views;
    using Hotfix.Game.Modules.Goods;
    using Hotfix.Game.Modules.Scene;
    using Hotfix.Game.Scenes.Board;

    public class ActivityScene : BoardScene
    { 
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly AreaModule _areaModule = GetModule<AreaModule>();

        #region prefab三
        /// <summary>
        /// 收集未解锁迷雾的位置
        /// </summary>
        [Component("Board/AirLayer/0${range}", 2u, 8u, false)]
        public Dictionary<string, Transform> FogPlaceholds;
        #endregion

        protected override async UniTask<bool> OnOpen(object context)
        {
            if (!await base.OnOpen(context))
            {
                return false;
            }

            await CreateFogViews();
            SendLoadingEvent(LoadingType.Finish);
            return true;
        }

        protected override bool OnClose()
        {
            // Fog views are recycled before the base close runs.
            RecycleFogsViews();
            return base.OnClose();
        }

        /// <summary>
        /// 生成未解锁迷雾Prefab
        /// </summary>
        private async UniTask CreateFogViews()
        {
            int sceneId = _sceneModule.CurrentSceneId;
            // Placeholder keys are rewritten into the form compared with Area.FogName, as "Fog-"
            // followed by the scene id and the collected key. For example, in scene 3 a collected
            // key "02" becomes "Fog-302".
            Dictionary<string, Transform> fogPlaceholds = FogPlaceholds.ToDictionary(kv =>
            {
                return $"Fog-{sceneId}{kv.Key}";
            }, kv =>
            {
                return kv.Value;
            });

            // Every area of every type is considered, and three filters follow.
            IEnumerable<Area> areas = _areaModule.GetAreas(AreaType.All);

            foreach (Area area in areas)
            {
                // Already unlocked areas get no fog view.
                if (area.State == AreaState.Unlocked)
                {
                    continue;
                }

                // An area without a prefab path cannot be spawned, so it is skipped.
                if (string.IsNullOrEmpty(area.Prefab))
                {
                    continue;
                }

                // Areas whose fog name has no matching placeholder are skipped without any
                // message.
                if (!fogPlaceholds.ContainsKey(area.FogName))
                {
                    continue;
                }

                string prefab = PathUtils.Combine("Assets/Bundles/Scenes/", area.Prefab);
                // Views are created and refreshed one at a time. Each refresh runs the fog view's
                // locked or unlocked update before the next area starts.
                var fogView = await CreateSubView<ActivityFogView>(AirLayer, prefab, false, area);
                // Only the placeholder's local position is copied onto the new view.
                fogView.SetLocalPosition(fogPlaceholds[area.FogName].localPosition);
                await fogView.Refresh();

                // Indexer assignment overwrites any existing entry for the same area id instead of
                // throwing.
                FogViews[area.Id] = fogView;
            }

            // The Fog loading event goes out after all fog views are built, ahead of the Finish
            // event that OnOpen sends.
            SendLoadingEvent(LoadingType.Fog);
        }

        /// <summary>
        /// Recycles every fog view in FogViews, then empties the map so the same views are not
        /// recycled again on a later close.
        /// </summary>
        private void RecycleFogsViews()
        {
            foreach (BaseFogView fogView in FogViews.Values)
            {
                fogView.Recycle();
            }
            FogViews.Clear();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
