namespace Hotfix.Game.Modules.Goods
{
    /// <summary>
    /// Outcome of an edit the goods module is asked for (digging an ore): it went through, or it
    /// was refused and nothing changed.
    /// </summary>
    public enum EditResult
    {
        Succeed = 0,
        Failed
    }
}
