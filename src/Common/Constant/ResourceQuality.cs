namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Quality of a resource (ore); One is the lowest, the default.
    /// </summary>
    public enum ResourceQuality
    {
        One = 1,
        Two = 2,
        Three = 3,
    }
}
