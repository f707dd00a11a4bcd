namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Events an artwork goods sends (context: its entity id) when its state completes and when
    /// its parent is to refresh. Numbered apart from the other event ids (EventIdDef from 1000,
    /// CustomEventTypeDef from 2001).
    /// </summary>
    public enum EventChange
    {
        OnArtStateComplete = 3001,
        OnArtRefreshParent = 3002,
    }
}
