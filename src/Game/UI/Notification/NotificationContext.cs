/*
 * Empty base type that the notification panel switches on by subtype.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Common.Constant;

namespace Hotfix.Game.UI.Notification
{
    public class NotificationContext
    {
    }
}
