using Hotfix.Game.Modules.TimeLimitGift;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// A time-limit gift in use is an open one.
    /// </summary>
    public static class TimeLimitGiftState
    {
        public const GiftState Using = GiftState.Open;
    }
}
