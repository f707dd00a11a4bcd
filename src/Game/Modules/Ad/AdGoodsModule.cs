/*
 * Tracks, per goods base table id, how many ad goods are present and when one was last taken, so
 * CheckAdGoods can decide whether another is allowed. CollectAdGoodsInfo counts qualifying
 * entities and maps each instance id to its base id. DecAdGoodsInfo lowers the count and stamps
 * the server time, and CheckAdGoods reads both. Entities are identified through their integer
 * properties 201 and 206.
 */
using System;
using System.Collections.Generic;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;

namespace Hotfix.Game.Modules.Ad
{
    public class AdGoodsInfo
    {
        public int GoodsId;
        /// <summary>
        /// Number of collected entities not yet decremented; the clamp in DecAdGoodsInfo keeps it
        /// from going below zero.
        /// </summary>
        public int Count;
        /// <summary>
        /// Server stamp of the latest DecAdGoodsInfo call for this base id; zero until then.
        /// </summary>
        public long ReceiveStamp;

        public AdGoodsInfo(int goodsId)
        {
            GoodsId = goodsId;
        }
    }

    public class AdGoodsModule : ModuleBase
    {
        private readonly Dictionary<int, int> _boxToAdGoods = new Dictionary<int, int>();
        private readonly Dictionary<int, AdGoodsInfo> _adGoodsInfos = new Dictionary<int, AdGoodsInfo>();

        public void CollectAdGoodsInfo(GoodsEntity entity)
        {
            var baseTableId = entity.GetIntProperty(201, 0);
            // Only entities whose property 208 equals 30 are counted, and nothing is counted while
            // function setting 2007 is 0.
            if (entity.GetIntProperty(208, 0) != 30) return;
            if (FunctionUtils.GetIntValue(2007) == 0) return;
            if (!_adGoodsInfos.TryGetValue(baseTableId, out var info))
            {
                info = new AdGoodsInfo(baseTableId);
            }

            // The store matters only for a new entry; for an existing one it writes back the same
            // object.
            _adGoodsInfos[baseTableId] = info;
            info.Count++;
            var insId = entity.GetIntProperty(206, 0);
            _boxToAdGoods[insId] = baseTableId;
        }

        public bool CheckAdGoods(GoodsEntity entity)
        {
            if (FunctionUtils.GetIntValue(2007) == 0) return false;
            var insId = entity.GetIntProperty(206, 0);
            // An instance that was never collected, or one whose base id has no info, is allowed.
            if (!_boxToAdGoods.TryGetValue(insId, out var baseId))
            {
                return true;
            }

            if (!_adGoodsInfos.TryGetValue(baseId, out var info))
            {
                return true;
            }

            // While any collected goods of this base id remain, no more are allowed.
            if (info.Count > 0)
            {
                return false;
            }

            var curStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // After a decrement the goods stay blocked for setting 79's amount of server time,
            // e.g. with ReceiveStamp 1000 and a value of 300 this returns false until the stamp
            // reaches 1300.
            if (info.ReceiveStamp + FunctionUtils.GetIntValue(79) > curStamp)
            {
                return false;
            }

            return true;
        }

        public void DecAdGoodsInfo(GoodsEntity entity)
        {
            var baseTableId = entity.GetIntProperty(201, 0);
            if (!_adGoodsInfos.TryGetValue(baseTableId, out var info))
            {
                return;
            }

            info.Count--;
            // The clamp stops extra decrements from pushing Count negative, so the next collect
            // still brings it back to 1.
            info.Count = Math.Max(info.Count, 0);
            info.ReceiveStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
        }
    }
}
