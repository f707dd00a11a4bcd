namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Kinds of bubbles flying to the UI, cast to int and passed as the event a bubble waits for
    /// before it refreshes: an invite reward waits for none (-1).
    /// </summary>
    public enum BubbleFlyType
    {
        INVITE = -1,
    }
}
