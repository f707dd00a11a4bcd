/*
 * Guide arrow positions 1 to 8; None is 0 though it is listed last.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideArrowPosition
    {
        Top = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        LeftTop = 5,
        RightTop = 6,
        LeftBottom = 7,
        RightBottom = 8,
        // No arrow.
        None = 0,
    }
}
