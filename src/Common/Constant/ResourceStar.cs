namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Stars of a resource (ore); One is the lowest, the default.
    /// </summary>
    public enum ResourceStar
    {
        One = 1,
        Two = 2,
        Three = 3,
    }
}
