/*
 * Serves as the base for per-scene area managers. It keeps a scene's areas keyed by id, built from
 * fog config records, and subclasses implement state loading, lookups and event reactions on top
 * of it. SetAreaUnactivated is the shared unlock step: it creates an area's goods, marks the area
 * Unactivated, and records an unlock action report holding copies of the created goods entities.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core.Configs;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Engine;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.FogConf;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 区域管理
    /// </summary>
    public abstract class SceneAreas : ISceneAreas
    {
        /// <summary>
        /// Creates goods on unlock here; subclasses use it to activate goods.
        /// </summary>
        protected readonly GoodsModule GoodsModule;
        protected readonly PlayerActionReportModule PlayerActionReportModule;

        /// <summary>
        /// Areas keyed by id, shared with subclasses and filled only by LoadAreas(sceneId).
        /// </summary>
        protected readonly Dictionary<int, Area> Areas = new Dictionary<int, Area>();
        private readonly IConfigReader _configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();

        protected SceneAreas()
        {
            var moduleManager = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager();
            GoodsModule = moduleManager.GetModule<GoodsModule>();
            PlayerActionReportModule = moduleManager.GetModule<PlayerActionReportModule>();
        }

        /// <summary>
        /// Records for other scenes are skipped. Dictionary.Add throws if an id is already present,
        /// including when loading again without clearing.
        /// </summary>
        protected void LoadAreas(int sceneId) { _configReader.TraverseAllRecord<FogConf_Fog_Record>(record =>
        {
            if (record.Scene != sceneId)
            {
                return;
            }

            var area = new Area(record);
            Areas.Add(area.Id, area);
        }); }

        /// <summary>
        /// Returns null for an id that is not loaded.
        /// </summary>
        public Area GetArea(int areaId) {
            return Areas.TryGetValue(areaId, out var area) ? area : null;

        }

        /// <summary>
        /// Builds a new list on each call, in dictionary enumeration order rather than by id.
        /// </summary>
        public List<Area> GetUnactivatedAreas()
        {
            var result = new List<Area>();
            foreach (var kvPair in Areas)
            {
                if (kvPair.Value.State != AreaState.Unactivated)
                {
                    continue;
                }
                result.Add(kvPair.Value);
            
            }
            return result;
        }

        public abstract void LoadAreas(int sceneId, IEnumerable<Clientproto.Area> data);

        public abstract void RemoveAllAreas();

        public abstract IEnumerable<Area> GetAreas(AreaType areaType);

        public abstract bool IsAboutToUnlockArea(int areaId);

        public abstract Area GetNextUnlockArea(AreaType areaType);

        public abstract void OnSceneKeyChange();

        public abstract void OnAfterEnterScene();

        public abstract void OnSceneLevelChange();

        public abstract void OnNpcAdd();

        public abstract void OnNewGoods(int goodsId);

        public abstract void OnAddGoods(int goodsId);

        public abstract bool ActiveArea(int areaId);

        public abstract bool SceneAlreadyInitialized(out List<Area> areas);

        // ReSharper disable once MemberCanBePrivate.Global
        protected void SetAreaUnactivated(Area area, bool createGoodsView = true)
        {
            // Goods are created before the state changes. The area becomes Unactivated whatever
            // the goods call returns.
            var goodsUnlockedCopies = GoodsModule.CreateGoodsByArea(area, createGoodsView);
            area.State = AreaState.Unactivated;

            // No action record is made when no goods ids come back, whether null or empty.
            if (goodsUnlockedCopies == null || goodsUnlockedCopies.Count <= 0)
            {
                return;
            }
            // 可能由于位置差异 获得实体放在这里处理  原有可能放在物品解锁中
            var data = new PARUnlockArea
            {
                AreaId = area.Id,
                GoodsUnlockedCopies = goodsUnlockedCopies.Select(id =>
                        Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity<GoodsEntity>(EntityType.Goods, id))
                    .Select(v => v.DeepCopy()).ToList()
            };
            // Each returned id is looked up as a Goods entity, and DeepCopy is taken of it for the
            // recorded action.
            PlayerActionReportModule.AddActionRecord(data);
        }
    }
}
