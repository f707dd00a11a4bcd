/*
 * Holds one manual-shop entry: type, name key and icon path are fixed at construction, while
 * state, prices, action values, the card and the button transform can be changed later.
 */
using UnityEngine;

namespace Hotfix.Game.Modules.ManualShop
{
    public class ManualShopItemObj
    {
        public readonly ManualShopItemType Type;
        public readonly string NameLocalizeId;
        public readonly string IconPath;
        public ManualShopItemStateType StateType;
        public int Price;
        public int Action;
        public int ExAction;
        public ScratcherCard Card;
        public Transform BtnTransform;

        public int DiamondPrice;

        public ManualShopItemObj(ManualShopItemType type, string nameLocalizeId, string icon)
        {
            Type = type;
            NameLocalizeId = nameLocalizeId;
            IconPath = icon;
            // Each item gets its own empty card, so Card is never null.
            Card = new ScratcherCard();
        }
    }
}
