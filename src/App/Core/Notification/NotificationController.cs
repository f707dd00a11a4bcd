using System;
using System.Collections.Generic;
using Game.Constant;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game.Core.Notification
{
    /// <summary>
    /// Keeps the scheduled notifications in a list, ordered by delivery time. This device has no
    /// notification service, so they are not shown; Dump writes them to the log.
    /// </summary>
    public class NotificationController : INotificationController
    {
        private class ScheduledNotification
        {
            public string Title;
            public string Body;
            public DateTime DeliveryTime;
            public bool Reschedule;
        }

        private readonly List<ScheduledNotification> _scheduled = new List<ScheduledNotification>();

        public void SendNotification(string title, string body, DateTime deliveryTime, bool reschedule = false)
        {
            var notification = new ScheduledNotification
            {
                Title = title, Body = body, DeliveryTime = deliveryTime, Reschedule = reschedule
            };
            // Inserted before the first notification due later, so equal times keep their sending
            // order. With times 10, 20, 20, a new 20 goes after both of the 20s.
            var index = _scheduled.FindIndex(n => n.DeliveryTime > deliveryTime);
            if (index < 0)
            {
                _scheduled.Add(notification);
            }
            else
            {
                _scheduled.Insert(index, notification);
            }
        }

        public void CancelAllNotifications()
        {
            // Nothing is scheduled outside this list, so clearing it cancels everything.
            _scheduled.Clear();
        }

        public void Dump()
        {
            Logger.Info(LogTagDef.Game, "Scheduled notifications: {0}", _scheduled.Count);
            foreach (var notification in _scheduled)
            {
                // Reschedule is stored and logged here, but nothing else in this class reads it.
                Logger.Info(LogTagDef.Game, "  {0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", notification.DeliveryTime,
                    notification.Title, notification.Body, notification.Reschedule ? " (reschedule)" : string.Empty);
            }
        }
    }
}
