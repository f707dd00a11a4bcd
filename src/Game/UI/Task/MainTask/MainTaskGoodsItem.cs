/*
 * Shows one goods entry in a main task's goods list, opened with a goods id as its context. The
 * icon is refreshed from config. An arrow is shown unless the goods comes first in its path from
 * PhotoAlbumModule. The icon is grayed when the photo album marks the goods as not owned.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Task.MainTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskGoodsItem.prefab")]
    public class MainTaskGoodsItem : UIItem
    {
        #region Fields

        private int _data;

        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;
        
        [Component("ImageGoods")]
        public UIImage ImageGoods;
        
        [GameObject("ImageArrow")]
        public GameObject ImageArrow;
     
        #endregion

        #region LifeCircle

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The refresh starts without being awaited, so the icon may fill in after Open
            // returns.
            _data = (int)context;
            UpdateView().Forget();
            return true;
        }

        private async UniTaskVoid UpdateView()
        {
            var photoAlbumModule = View.GetModule<Game.Modules.PhotoAlbum.PhotoAlbumModule>();
            var iconContext = ItemIconContext.FromConfig(ItemIconType.Goods, _data);
            await ItemIcon.Refresh(iconContext);
            var goodsIds = photoAlbumModule.FindGoodsIdList(_data);
            var index = photoAlbumModule.GetGoodsIndexInPath(_data, goodsIds);
            // For example, an index of 0 hides the arrow and any other index shows it.
            ImageArrow.SetActive(index != 0);
            var state = photoAlbumModule.TryGetState(_data);
            ItemIcon.SetGrayed(state == (int)PhotoAlbumItemState.StateNotOwned);
        }

        #endregion
    }
}
