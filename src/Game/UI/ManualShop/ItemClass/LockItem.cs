/*
 * Draws a locked placeholder entry of the shop list from the prefab named in the Asset attribute.
 * Each OnRefresh stores the ManualShopItemObj passed in, sets the title from its localized name
 * and loads its icon. The icon path is the item's IconPath joined to the shop texture folder, and
 * the sprite goes to the image bound at "NormalContent/Name".
 */
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.ManualShop.ItemClass
{
    [Asset("Assets/Bundles/UI/UIView/ManualShop/Prefabs/ManualShopContents/LockContent.prefab", false)]
    public class LockItem : UIItem
    {
        private ManualShopItemObj _shopItemObj;
        
        [Component("NormalContent/Name")]
        public UIImage LockImage;
        
        [Component("Title")]
        public UIText Title;
        
        private void Reset()
        {

        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            var shopItemObj = context as ManualShopItemObj;
            
            InitSet(shopItemObj);
            
            return base.OnRefresh(context);
        }

        private void InitSet(ManualShopItemObj shopItemObj)
        {
            // The item is stored first, and SetInfo is then given the stored field.
            SaveObj(shopItemObj);
            
            SetInfo(_shopItemObj);
        }

        private void SaveObj(ManualShopItemObj shopItemObj)
        {
            _shopItemObj = shopItemObj;
        }

        private void SetInfo(ManualShopItemObj shopItemObj)
        {
            Reset();
            LevelLockedSet(shopItemObj);
        }
        
        private void LevelLockedSet(ManualShopItemObj shopItemObj)
        {
            Title.text = LocalizationUtils.GetLocalizedText(shopItemObj.NameLocalizeId);
            // The texture is loaded synchronously on every refresh.
            LockImage.sprite = LoadAsset<UnityEngine.Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/ManualShop/Textures/", shopItemObj.IconPath));
        }
        
        private void OverLockedSet(ManualShopItemObj shopItemObj)
        {
            
        }
    }
}
