/*
 * Tracks the areas of an activity scene. LoadAreas fills the base Areas dictionary, applies the
 * server's states to it, then copies every area into _areas sorted by Id; the unlock queries and
 * OnAddGoods walk that list in ascending Id order. A matching goods arrival unlocks a locked area,
 * and activation moves an area from Unactivated to Activated; both raise events. LoadAreas appends
 * to _areas without clearing it, so RemoveAllAreas empties both collections before a reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.PhotoAlbum;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Scene
{
    public class ActivitySceneAreas : SceneAreas
    {
        private readonly SceneModule _sceneModule;
        private readonly PhotoAlbumModule _photoAlbumModule;
        
        /// <summary>
        /// Holds the same Area objects as Areas.Values, kept in ascending Id order so that every
        /// scan below finds the lowest-Id match first.
        /// </summary>
        private readonly List<Area> _areas = new List<Area>();

        public ActivitySceneAreas()
        {
            var moduleManager = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager();
            _sceneModule = moduleManager.GetModule<SceneModule>();
            _photoAlbumModule = moduleManager.GetModule<PhotoAlbumModule>();
        }
        
        private static int AreaComparer(Area area1, Area area2)
        {
            return area1.Id.CompareTo(area2.Id);
        }

        public override void LoadAreas(int sceneId, IEnumerable<Clientproto.Area> data)
        {
            // The base overload fills Areas for the scene first. Server entries whose Id is not in
            // Areas are ignored, and areas the server leaves out keep whatever state the base load
            // gave them.
            LoadAreas(sceneId);
            
            foreach (var areaData in data)
            {
                if (Areas.TryGetValue(areaData.Id, out var area))
                {
                    // The server's numeric state is cast straight to AreaState, so the two must
                    // use the same values.
                    area.State = (AreaState) areaData.State;
                }
            }

            foreach (var area in Areas.Values)
            {
                _areas.Add(area);
            }
            _areas.Sort(AreaComparer);
        }

        public override void RemoveAllAreas()
        {
            Areas.Clear();
            _areas.Clear();
        }

        public override IEnumerable<Area> GetAreas(AreaType areaType)
        {
            // areaType is not used: every area of the scene is returned, in dictionary order
            // rather than by Id.
            return Areas.Values;
        }
        
        /// <summary>
        /// Returns true only when an area with this Id exists and is still Locked; any other state
        /// or an unknown Id gives false.
        /// </summary>
        public override bool IsAboutToUnlockArea(int areaId)
        {
            foreach (var area in _areas)
            {
                if (area.State != AreaState.Locked)
                {
                    continue;
                }

                if (area.Id != areaId)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the lowest-Id area that has no PayId and is not Locked, or null when none
        /// qualifies; areaType is not consulted.
        /// </summary>
        public override Area GetNextUnlockArea(AreaType areaType)
        {
            foreach (var area in _areas)
            {
                if (area.PayId > 0)
                {
                    continue;
                }

                if (area.State == AreaState.Locked)
                {
                    continue;
                }

                return area;
            }

            return null;
        }

        public override void OnSceneKeyChange()
        {
        }

        public override void OnSceneLevelChange()
        {
        }

        public override void OnNpcAdd()
        {
        }

        public override void OnNewGoods(int goodsId)
        {
        }

        public override void OnAddGoods(int goodsId)
        {
            // Only the lowest-Id area whose UnlockNpc equals goodsId is tried, and the loop stops
            // there even if that area is already unlocked.
            foreach (var area in _areas)
            {
                if (area.UnlockNpc == goodsId)
                {
                    TryUnlockedArea(area);
                    return;
                }
            }
        }

        private void TryUnlockedArea(Area area)
        {
            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // An area that is no longer Locked is left alone, so the unlock events fire at most
            // once per area.
            if (area.State != AreaState.Locked)
            {
                return;
            }

            // This runs before the dispatches, so listeners of AfterAreaUnlocked see the area
            // after the call.
            SetAreaUnactivated(area, false);
            dispatcher.DispatchEvent((int) EventIdDef.AfterAreaUnlocked, area);
            dispatcher.DispatchEvent((int) EventIdDef.RedPoint_CheckHandbook);
        }

        private bool ActiveAreaInternal(int areaId, out Area area)
        {
            // Fails with no side effects for an unknown Id or for any area that is not
            // Unactivated, so repeated calls do nothing.
            if (!Areas.TryGetValue(areaId, out area))
            {
                return false;
            }
            if (area.State != AreaState.Unactivated)
            {
                return false;
            }

            area.State = AreaState.Activated;
            GoodsModule.ActivateGoodsByArea(area, false);

            return true;
        }

        public override bool ActiveArea(int areaId)
        {
            // Events are raised only when ActiveAreaInternal changed the state; the handbook
            // red-point check goes out before AfterAreaActivate.
            if (!ActiveAreaInternal(areaId, out var area))
            {
                return false;
            }
            
            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            dispatcher.DispatchEvent((int) EventIdDef.RedPoint_CheckHandbook);
            dispatcher.DispatchEvent((int) EventIdDef.AfterAreaActivate, area);
            return true;
        }

        /// <summary>
        /// Collects locked areas that have neither a level limit nor an unlock goods id, and
        /// returns true only when there are none. Example: locked areas with (LevelLimit,
        /// UnlockNpc) of (0,0) and (3,0) give a list of one and false.
        /// </summary>
        public override bool SceneAlreadyInitialized(out List<Area> areas)
        {
            var sceneAlreadyInitialized = true;
            areas = new List<Area>();
            foreach (var area in _areas)
            {
                if (area.State != AreaState.Locked)
                {
                    continue;
                }

                if (area.LevelLimit != 0)
                {
                    continue;
                }

                if (area.UnlockNpc != 0)
                {
                    continue;
                }

                areas.Add(area);
                sceneAlreadyInitialized = false;
            }

            return sceneAlreadyInitialized;
        }

        public override void OnAfterEnterScene()
        {
        }
    }
}
