/*
 * Identifies which game part a bubble comes from, numbered 0 through 5.
 */
using Hotfix.Game.UI.Common.ItemIcon;

namespace Hotfix.Game.Scenes.Board;

public enum BubbleFromPart
{
    Common,
    TimeLimitGift,
    Activity,
    ThemeIsland,
    DailyGift,
    DailyAd
}
