using System;

// Key names of the config records that callers pass to IConfigReader through a nested IndexDef
// (e.g. GoodsConf_Goods_Record.IndexDef.Id); each value is the name of the record field matched.
namespace XlsxConvert.Auto.GoodsConf
{
    public sealed partial class GoodsConf_Goods_Record
    {
        public static class IndexDef
        {
            public const string Id = "Id";
        }
    }
}

namespace XlsxConvert.Auto.SceneConf
{
    public sealed partial class SceneConf_Scene_Record
    {
        public static class IndexDef
        {
            public const string Scene = "Scene";
        }
    }
}
