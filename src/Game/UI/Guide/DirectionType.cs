namespace Hotfix.Game.UI.Guide
{
    /// <summary>
    /// Directions of a guide tips arrow, cast to int (GuideArrowPosition numbers).
    /// </summary>
    public enum DirectionType
    {
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
    }
}
