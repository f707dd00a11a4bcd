/*
 * Keeps an in-memory count for each material id, filled on the first HomeIsland scene load and
 * then changed by events or direct calls. Additions are capped at MaxCount. A subtraction that
 * would go below zero is ignored, and one that reaches exactly zero removes the entry. Most
 * changes dispatch MaterialRoleListRefresh. GoodsCropChange moves counts from old ids to new ones.
 * BuyMaterial charges gold or diamonds for a list of materials and then adds them, so OnActivate
 * must have cached the player and activity modules first.
 */
using Clientproto;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using System;
using System.Collections.Generic;
using System.Linq;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using GameApp = Game.GameApp;

namespace Hotfix.Game.Modules.Material
{
    public class MaterialModule : ModuleBase
    {
        /// <summary>
        /// Upper bound for a single material's count; AddMaterial clamps to it.
        /// </summary>
        private const int MaxCount = 99999;

        /// <summary>
        /// Keyed by material id, and each key matches the Id of its stored MaterialObj.
        /// </summary>
        private readonly Dictionary<int, MaterialObj> _materials = new Dictionary<int, MaterialObj>();

        private PlayerModule _playerModule;

        private ActivityModule _activityModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            // BuyMaterial reads these cached modules, so they must be set before a purchase.
            _playerModule = HotfixApp.Instance().GetModuleManager().GetModule<PlayerModule>();
            _activityModule = GetModule<ActivityModule>();
        }

        public int GetCount()
        {
            return _materials.Count;
        }

        public void RemoveAllMaterial()
        {
            _materials.Clear();
        }

        public Dictionary<int, int> GetAllMaterials()
        {
            // A copy, so callers can change it without touching the stored counts.
            var dic = new Dictionary<int, int>();
            foreach (var item in _materials)
            {
                dic.Add(item.Value.Id, item.Value.Count);
            }

            return dic;
        }

        public Dictionary<int, int> GetAllMaterialsBySceneId(int sceneId)
        {
            // Only HomeIsland holds materials; every other scene gets an empty dictionary.
            if (sceneId == (int)SceneType.HomeIsland)
                return GetAllMaterials();
            else
                return new Dictionary<int, int>();
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            var context = e.GetContext() as LoadSceneContext;

            // AddMaterial adds onto existing counts, so loading only on the first load keeps a
            // reload from doubling them.
            if (!context.FirstLoad)
                return;

            var data = context.Data;
            if (data.SceneId != (int)SceneType.HomeIsland)
                return;

            LoadMaterial(data.Materials);
        }

        [Event(EventIdDef.GoodsCropChange)]
        public void OnCropChange(IEvent e)
        {
            var context = e.GetContext() as Dictionary<int, int>;

            if (context == null || context.Count == 0)
                return;

            // Loops over a snapshot because the loop body removes and adds entries in _materials.
            // Enumerating the dictionary directly while doing that would throw. Example: holding
            // {5:3, 7:2} with map {5:7} leaves {7:5}.
            var materials = GetAllMaterials();

            foreach (var item in materials)
            {
                var key = item.Key;

                if (context.TryGetValue(key, out var transKey))
                {
                    _materials.Remove(key);

                    if (!_materials.TryGetValue(transKey, out var v))
                    {
                        // The moved count goes in as is, with no MaxCount clamp and no refresh
                        // event.
                        _materials.Add(transKey, new MaterialObj(transKey, item.Value));
                    }
                    else
                        v.Count += item.Value;
                }
            }
        }

        private void LoadMaterial(IDictionary<int, int> data)
        {
            foreach (var item in data)
            {
                // Goes through AddMaterial, so loaded data gets the same type filter and cap.
                AddMaterial(item.Key, item.Value);
            }
        }

        [Event(EventIdDef.MaterialAdd)]
        public void AddMaterialEvent(IEvent e)
        {
            // The event carries the id and the amount to add, not a new total.
            var context = (MaterialObj)e.GetContext();
            var materialId = context.Id;
            var materialCount = context.Count;
            AddMaterial(materialId, materialCount);
        }

        public void AddMaterial(int materialId, int materialCount = 1)
        {
            // Ids that are not materials, ids at or below zero and counts at or below zero are all
            // ignored.
            if (GoodsUtils.GetGoodsType(materialId) != GoodsTypeDef.Material)
            {
                return;
            }

            if (materialId <= 0 || materialCount <= 0)
            {
                return;
            }
            
            if (!_materials.ContainsKey(materialId))
            { 
             // Creates the entry at zero first, so the cap check below always finds it.
             _materials.Add(materialId, new MaterialObj(materialId, 0));
            }

            // Example: at 99990, adding 20 would give 100010, so the count is set to 99999 and the
            // method returns without dispatching the refresh event.
            if (_materials[materialId].Count + materialCount > MaxCount)
            {
                _materials[materialId].Count = MaxCount;
                return;
            }
            _materials[materialId].Count += materialCount;
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MaterialRoleListRefresh);
        }

        [Event(EventIdDef.MaterialSub)]
        public void SubtractionMaterialEvent(IEvent e)
        {
            var context = (MaterialObj)e.GetContext();
            var materialId = context.Id;
            var materialCount = context.Count;
            SubtractionMaterial(materialId, materialCount);
        }

        public void SubtractionMaterial(int materialId, int materialCount = 1)
        {
            if (GoodsUtils.GetGoodsType(materialId) != GoodsTypeDef.Material)
            {
                return;
            }

            // A missing id or a count that would go negative is ignored entirely, with nothing
            // partly removed. Example: holding 3 and subtracting 5 changes nothing.
            if (!_materials.ContainsKey(materialId) || _materials[materialId].Count - materialCount < 0)
                return;

            // An amount that reaches exactly zero removes the entry, so GetCount and RefreshList
            // only see held materials; this path also sends the refresh event.
            if (_materials[materialId].Count - materialCount == 0)
            {
                _materials.Remove(materialId);
                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MaterialRoleListRefresh);
                return;
            }

            _materials[materialId].Count -= materialCount;

            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MaterialRoleListRefresh);
        }

        public int[] RefreshList()
        {
            var ids = _materials.Keys.ToArray();
            // Ids of held materials in ascending order.
            Array.Sort(ids);
            return ids;
        }

        public MaterialObj GetMaterialById(int id)
        {
            // Returns null for an id that is not held.
            if (_materials.TryGetValue(id, out var obj))
                return obj;
            else
                return null;
        }



        public int CalcTotalDiamond(List<OrderMaterial> materials)
        {
            // The total is the sum of GoodsNumber times this single unit price. Example: a price
            // of 2 with amounts 3 and 4 gives 14.
            var price = FunctionUtils.GetIntValue(FunctionDef.MaterialUnitPrice);

            var totalPrice = 0;

            foreach (var m in materials)
            {
                totalPrice += m.GoodsNumber * price;
            }

            return totalPrice;
        }

        public bool BuyMaterial(List<OrderMaterial> materials)
        {
            var valid = _activityModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            // While the currency-converter activity is valid, the diamond total is multiplied by
            // DiamondToCoinNum and charged in gold; otherwise it is charged in diamonds.
            var totalPrice = CalcTotalDiamond(materials) * (valid ? ActivityModule.DiamondToCoinNum : 1);

            if (valid && _playerModule.Gold < totalPrice) //货币兑换时优先扣除金币
            {
                return false;
            }

            if (!valid && _playerModule.Diamond < totalPrice)
            {
                return false;
            }

            // Charges once for the whole list, then adds each entry through AddMaterial with its
            // usual filters and cap.
            _playerModule.SubtractionPlayerResources(valid ? ResourceType.Gold : ResourceType.Diamond, totalPrice);

            foreach (var m in materials)
            {
                AddMaterial(m.GoodsId, m.GoodsNumber);
            }
            return true;
        }

        public bool AddMaterials(List<OrderMaterial> materials)
        {
            // Adds without charging anything, and returns true in every case.
            foreach (var m in materials)
            {
                AddMaterial(m.GoodsId, m.GoodsNumber);
            }
            return true;
        }
    }
}
