/*
 * Two plain data carriers for spirits. SpiritGoodsContext pairs a goods id with a count, and
 * SpiritContext holds one spirit's goods list, id, scene and kind flags.
 */
using System.Collections.Generic;
using XlsxConvert.Auto;

namespace Hotfix.Game.Modules.Spirit
{
    public class SpiritGoodsContext
    {
        public int GoodsId;
        public int GoodsCount;

        public SpiritGoodsContext(int goodsId, int goodsCount)
        {
            GoodsId = goodsId;
            GoodsCount = goodsCount;
        }
    }

    public class SpiritContext
    {
        public bool IsAdvertisingSpirit; //是否是广告精灵
        public bool IsViceIslandSpirit; //是否是岛屿精灵
        public bool IsActivitySpirit; //是否是活动精灵
        public List<SpiritGoodsContext> GoodsItems;
        public int SpiritId;
        public bool IsComplete;

        public int SceneId;
        
        /// <summary>
        /// Only the ad flag is set here; IsViceIslandSpirit, IsActivitySpirit and IsComplete keep
        /// their default false, and the caller's list instance is stored as given.
        /// </summary>
        public SpiritContext(int spiritId, List<SpiritGoodsContext> goodsItems, bool isAdvertisingSpirit, int sceneId)
        {
            GoodsItems = goodsItems;
            SpiritId = spiritId;
            IsAdvertisingSpirit = isAdvertisingSpirit;
            SceneId = sceneId;
        }
    }
}
