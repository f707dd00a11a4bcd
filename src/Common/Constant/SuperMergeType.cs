namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Size of a super merge, shown by the super-merge popup: Two for 5 goods merged at once,
    /// Three for 10, Four for 15, Five for 20; Unknown (0) is no super merge.
    /// </summary>
    public enum SuperMergeType
    {
        Unknown = 0,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
    }
}
