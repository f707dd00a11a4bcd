/*
 * Notification kinds numbered 1 to 10, from Power to AdPowerGift.
 */
namespace Hotfix.Game.Modules.Notification
{
    public enum NotificationType
    {
        Power = 1,
        Order = 2,
        Building = 3,
        TimeLimitGift = 4,
        Scratcher = 5,
        Shop = 6,
        DailyTask = 7,
        ActivityEnd = 8,
        ActivityStart = 9,
        AdPowerGift = 10
    }
}
