/*
 * Shows queued text messages one at a time. Each message is written into the text field and the
 * show animation is played. A 1.5 second timer then moves on to the next message until the queue
 * is empty. _textShowing keeps a second chain from starting while one is running. The animation
 * component is fetched in OnOpen, so messages are expected only after the panel has opened.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Notification
{
    [Asset("Assets/Bundles/UI/UIView/Notification/Prefabs/NotificationPanel.prefab")]
    [UIView("Notification")]
    public class NotificationPanel : UIPanel
    {
        private const string TextNotificationAnimName = "ShowMessage";
        private const float TextNotificationDelay = 1.5f;

        /// <summary>
        /// Holds only pending messages; the one on screen has already been dequeued, so it can be
        /// queued again.
        /// </summary>
        private readonly Queue<string> _textNotifications = new Queue<string>();
        private bool _textShowing = false;
        private Animation _animation;

        [Component("TextMessage")]
        public UIText TextMessage;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _animation = Transform.GetComponent<Animation>();
            return true;
        }
        private void ShowTextNotification(string msg)
        {
            TextMessage.text = msg;
            _animation.Play(TextNotificationAnimName);
        }

        private void DoTextNotify()
        {
            if (_textNotifications.Count <= 0)
            {
                // Clearing the flag ends the chain, so the next AddTextNotification starts it
                // again.
                _textShowing = false;
                return;
            }

            _textShowing = true;
            var notificationMsg = _textNotifications.Dequeue();
            if (notificationMsg != null)
            {
                ShowTextNotification(notificationMsg);
            }
            // Reschedules itself; for example, three messages added together show at 0, 1.5 and 3
            // seconds, and the chain ends at 4.5 seconds.
            AttachTimer(TextNotificationDelay, DoTextNotify);
        }

        public void AddTextNotification(string msg, bool isAllowRepeat = false)
        {
            // Duplicates are checked against pending messages only, by ordinal string equality.
            if (!isAllowRepeat && _textNotifications.Any(text => string.Equals(msg, text)))
            {
                return;
            }

            _textNotifications.Enqueue(msg);
            if (_textShowing)
            {
                return;
            }

            DoTextNotify();
        }

        public void AddTextNotificationId(string localizeId)
        {
            var msg = LocalizationUtils.GetLocalizedText(localizeId);
            AddTextNotification(msg);
        }

         
        /// <summary>
        /// Neither overload passes isAllowRepeat, so a localized message already pending is
        /// dropped.
        /// </summary>
        public void AddTextNotificationId(string localizeId, params object[] args)
        {
            var msg = LocalizationUtils.GetLocalizedText(localizeId, args);
            AddTextNotification(msg);
        }
    }
}
