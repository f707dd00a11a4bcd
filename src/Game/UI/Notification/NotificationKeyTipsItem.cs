/*
 * Declares an empty notification context subtype and a tip item bound to its prefab; neither adds
 * behaviour to its base class.
 */
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using vFrame.UI;

namespace Hotfix.Game.UI.Notification
{
    /// <summary>
    /// Key
    /// </summary>
    public class KeyTipsContext : NotificationContext
    {
    }

    [Asset("Assets/Bundles/UI/UIView/Notification/Prefabs/NotificationKeyTipsItem.prefab")]
    public class NotificationKeyTipsItem : UIItem
    {

    }
}
