/*
 * A dialog that shows the cards of one scratcher item. InitInfo binds the layout callback, stores
 * the item, sets the item count to the card list length and rebuilds. For each index, ItemEnabled
 * passes the count stored in OpenCard, or 0 when the index has no entry. Both the close button and
 * the root click dispatch CloseSpecialPanel, and ManualShopPanel responds by hiding this window.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using vFrame.Core.Singletons;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.ManualShop;

namespace Hotfix.Game.UI.ManualShop
{
    [Asset("Assets/Bundles/UI/UIView/ManualShop/Prefabs/ScratcherWindow.prefab")]
    [UIView(WindowType.Dialog)]
    public class ScratcherWindow : UIPanel
    {
        /// <summary>
        /// Static, so the static ItemEnabled callback can read it; every instance shares this one
        /// value.
        /// </summary>
        private static ManualShopItemObj _scratcherObj;
        
        [SubView("SafeArea/ImageBG/Content/Scroll View/Viewport/ObjectGroup")]
        public UILayoutGroup<ScratcherItem> ItemLayout;
        
        [Component("/")]
        public Animation Ani;

        public void InitInfo(ManualShopItemObj info)
        {
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            _scratcherObj = info;
            // Layout indexes run from 0 to the card count minus one, and each index is used as a
            // key in OpenCard.
            ItemLayout.ItemCount = _scratcherObj.Card.CardList.Count;
            RefreshItem();
        }
        
        private static async UniTaskVoid ItemEnabled(ScratcherItem item, int index)
        {
            Tuple<int,int,ManualShopItemObj> value;
            // With OpenCard holding {2: 5}, index 2 gets (2, 5, item) and index 0 gets (0, 0,
            // item).
            if (_scratcherObj.Card.OpenCard.ContainsKey(index))
            {
                value = new Tuple<int, int, ManualShopItemObj>(index, _scratcherObj.Card.OpenCard[index], _scratcherObj);
            }
            else
            {
                value = new Tuple<int, int, ManualShopItemObj>(index, 0, _scratcherObj);
            }
            await item.Open(value);
        }

        public async UniTaskVoid HideSelf()
        {
            // The window is hidden only after the clip finishes, and the wait is cancelled if the
            // window is destroyed.
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            SetVisible(false);
        }

        public void RefreshItem()
        {
            ItemLayout.ForceRebuildItems();
        }
        
        public void RefreshItem(ManualShopItemObj info)
        {
            _scratcherObj = info;
            // ItemCount is not updated here, so the card count set by InitInfo is kept.
            ItemLayout.ForceRebuildItems();
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf();
        }

        private void CloseSelf()
        {
            // The window does not hide itself; it relies on ManualShopPanel's CloseSpecialPanel
            // handler to play the animation and call HideSelf.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CloseSpecialPanel, null);
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public void ClickOutside()
        {
            CloseSelf();
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.None)]
        public void ClickInner1()
        {
        }
    }
}
