/*
 * Pagination item for one gift page; SetGroup puts its root Toggle in a given toggle group, so
 * GiftsWindow keeps one toggle per page in its shared group.
 */
using Hotfix.Engine.UI;
using UnityEngine.UI;
using vFrame.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/DailyGiftToggle.prefab", false)]
    public class GiftToggle : UIItem
    {
        [Component("/")]
        public Toggle Toggle;

        public void SetGroup(UIToggleGroup toggleGroup)
        {
            Toggle.group = toggleGroup;
        }
    }
}
