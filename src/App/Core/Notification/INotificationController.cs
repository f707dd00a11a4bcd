using System;

namespace Game.Core.Notification
{
    /// <summary>
    /// Local push notifications of the device.
    /// </summary>
    public interface INotificationController
    {
        /// <summary>
        /// Schedules a notification for deliveryTime. Reschedule marks one that is to be scheduled
        /// again if it has not been shown when the game comes back to the foreground.
        /// </summary>
        void SendNotification(string title, string body, DateTime deliveryTime, bool reschedule = false);

        void CancelAllNotifications();

        /// <summary>
        /// Logs the notifications that are scheduled.
        /// </summary>
        void Dump();
    }
}
