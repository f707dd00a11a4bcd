using Hotfix.Common.Constant;

namespace Hotfix.Common.Utils.Events
{
    /// <summary>
    /// Goods property keys of a build, cast to int by the buildings: the same keys as
    /// GoodsProperty's.
    /// </summary>
    public enum BuildProp
    {
        BuildDuration = GoodsProperty.BuildTime,
        StartTime = GoodsProperty.StartTimestamp,
        LastBuild = GoodsProperty.LastBuild,
    }
}
