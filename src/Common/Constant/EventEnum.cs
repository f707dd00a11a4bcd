namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Event a goods view sends to show a merge preview (context: its entity); numbered apart from
    /// the other event ids.
    /// </summary>
    public enum EventEnum
    {
        ShowPreview = 3005,
    }
}
