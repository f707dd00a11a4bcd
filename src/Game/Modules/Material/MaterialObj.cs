/*
 * Pairs a goods id with its resource path, looked up once when the object is built, and a mutable
 * count starting at startNum.
 */
using Hotfix.Common.Utils;

namespace Hotfix.Game.Modules.Material
{
    public class MaterialObj
    {
        public MaterialObj(int id, int startNum = 0)
        {
            Id = id;
            Path = GoodsUtils.GetGoodsResourcesPath(Id);
            Count = startNum;
        }

        public int Count;
        public readonly int Id;
        public readonly string Path;
    }
}
