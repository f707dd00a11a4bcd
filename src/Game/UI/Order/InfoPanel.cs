/*
 * Shows the material icons needed for one recipe in a fixed row of image slots. SetData looks up
 * the recipe's material string and splits it on '|' into "id_count" entries. ParseStringGoods
 * turns each entry into an OrderMaterial, swapping the goods id when GoodsModule asks for it.
 * UpdateView then hides every slot and shows one slot per parsed material, in list order, with the
 * sprite loaded from that goods id's resource path. Only SetData changes what is shown; a refresh
 * leaves the images as they are.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.UI;
using XlsxConvert.Auto.OrderConf;
using UIItem = Hotfix.Engine.UI.UIItem;


namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/InfoWindow.prefab")]
    public class InfoPanel : UIItem
    {
        private int _recipeId;
        /// <summary>
        /// Rebuilt from scratch on every SetData call; the entry at index i is drawn in
        /// ImageList[i].
        /// </summary>
        readonly List<OrderMaterial> _orderMaterials = new List<OrderMaterial>();
        readonly GoodsModule _goodsModule  = GetModule<GoodsModule>();
        /// <summary>
        /// Slots are bound from the prefab by the range pattern with bounds 1 and 4, and are used
        /// by index.
        /// </summary>
        [Component("InfoContent/InfoImage${range}", 1, 4)]
        public List<UIImage> ImageList;

        private void UpdateView()
        {
            // Hiding every slot first stops slots left over from a recipe with more materials from
            // staying visible.
            CloseAllImage();
            for (var i = 0; i < _orderMaterials.Count; i++)
            {
                var goodsPath = GoodsUtils.GetGoodsResourcesPath(_orderMaterials[i].GoodsId);
                var itemSprite = LoadAsset<Sprite>(goodsPath);
                OpenAndSetImage(i, itemSprite);
            }
        }


        /// <summary>
        /// Adds nothing to the base refresh; the displayed materials change only through SetData.
        /// </summary>
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            return true;
        }

     
        void CloseAllImage()
        {
            foreach (var item in ImageList)
            {
                item.gameObject.SetActive(false);
            }
        }
        void OpenAndSetImage(int index,Sprite image)
        {
            SetImage(index,image);
            ImageList[index].gameObject.SetActive(true);
        }

        void SetImage(int  index,Sprite  image)
        {
            ImageList[index].sprite = image;
        }

        public void SetData(int recipeId)
        {
            _recipeId = recipeId;
            // Clearing comes before the lookup, but an empty or missing material string returns
            // before UpdateView, so the previous images stay on screen.
            _orderMaterials.Clear();
            var goods = OrderUtils.GetRecipeMaterials(_recipeId);
            if (string.IsNullOrEmpty(goods))
            {
                return;
            }

            var splits = goods.Split('|');
            foreach (var item in splits)
            {
                var orderMaterial = ParseStringGoods(item);
                if (orderMaterial!=null)
                {
                    _orderMaterials.Add(orderMaterial);
                }
            }
            UpdateView();
        }

        /// <summary>
        /// For example, "1001_3" gives goods 1001 with number 3, while "1001", "a_3" or "" give
        /// null and the caller drops them.
        /// </summary>
        OrderMaterial ParseStringGoods(string goodsString)
        {
            if (string.IsNullOrEmpty(goodsString))
            {
                return null;
            }

            var goods = goodsString.Split('_');
            if (goods.Length!=2)
            {
                return null;
            }
            if (!int.TryParse(goods[0], out var goodsId)|| !int.TryParse(goods[1],out var number))
            {
                return null;
            }

            // The module may replace the goods id, so the icon is drawn for the replacement id
            // rather than the configured one.
            if (_goodsModule.NeedChangeIdByCrop(goodsId, out var newGoodsId))
            {
                goodsId = newGoodsId;
            }
            return  new OrderMaterial(goodsId,number);
        }
    }

}
