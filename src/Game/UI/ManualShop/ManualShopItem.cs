/*
 * Shows one manual-shop entry by loading a content sub-view chosen by the entry's type. It keeps
 * one sub-view per type, so switching back to a type reuses the loaded one. On open, InitSet hides
 * the current sub-view, then shows the cached one or creates a new one. It then refreshes that
 * sub-view with the entry. On close, every cached sub-view is recycled and the cache is emptied.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Scene;

namespace Hotfix.Game.UI.ManualShop
{
    public class ManualShopItem : UIItem
    {
        private const string _contentsPath = "Assets/Bundles/UI/UIView/ManualShop/Prefabs/ManualShopContents/";
        private const string _activityContentsPath = "Assets/Bundles/UI/UIView/ManualShop/Prefabs/ActivityContents/";

        /// <summary>
        /// Gift and FreeGift share one prefab. A type missing from this table makes the lookup in
        /// InitSet throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ManualShopItemType, string> _itemPaths = new Dictionary<ManualShopItemType, string>()
        {
            { ManualShopItemType.Advertise, "AdvertiseContent.prefab"},
            { ManualShopItemType.Gift, "GiftContent.prefab"},
            { ManualShopItemType.Scratcher, "ScratcherContent.prefab"},
            { ManualShopItemType.SecondGift, "SecondGiftContent.prefab"},
            { ManualShopItemType.FreeGift, "GiftContent.prefab"},
        };
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();
        private readonly Dictionary<ManualShopItemType, UIItem> _itemsDic = new Dictionary<ManualShopItemType, UIItem>();
        
        private UIItem _item;
        protected override UniTask<bool> OnOpen(object context)
        {
            var msg = context as ManualShopItemObj;
            InitSet(msg);
            // InitSet is async void and not awaited, so OnOpen returns before the sub-view is
            // loaded and refreshed.
            return base.OnOpen(context);
        }

        private async void InitSet(ManualShopItemObj shopItemObj)
        {
            var type = shopItemObj.Type;
            _item?.SetVisible(false);
            if (_itemsDic.ContainsKey(type))
            {
                _item = _itemsDic[type];
                _item.SetVisible(true);
            }
            else
            {
                // Scene ids of 4 and above use the activity folder; for example, a Gift in scene 5
                // loads ActivityContents/GiftContent.prefab.
                var path = _sceneModule.CurrentSceneId >= 4 ? _activityContentsPath : _contentsPath;
                path = PathUtils.Combine(path, _itemPaths[type]);
                // The sub-view class comes from the module's type table, while the prefab path
                // comes from this class's table.
                var temp = await CreateSubView(_manualShopModule.ManualItemTypeDic[type], Transform, path);
                _item = temp as UIItem;
                _itemsDic.Add(type, _item);
            }

            if (_item != null)
            {
                await _item.Refresh(shopItemObj);
            }
            
        }
        
        protected override bool OnClose()
        {
            foreach (var item in _itemsDic)
            {
                item.Value.Recycle();
            }
            // After clearing, the next open creates every sub-view again.
            _itemsDic.Clear();
            return base.OnClose();
        }
    }
}
