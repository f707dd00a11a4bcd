/*
 * Shows the icon of the goods an entity turns into next and, on click, replaces the entity with
 * that goods. OnOpen keeps the GoodsEntity context and loads the icon. A click first runs the
 * optional handler set through SetGoodsRewardClickHandle, then asks GoodsModule to destroy the
 * current entity and create the next one.
 */
using System;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Task;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Game.Modules.Goods;
using UnityEngine;
using Image = vFrame.UI.UIImage;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/NextGoodsShowPopup.prefab")]
    public class NextGoodsShowPopup : UIObject
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private GoodsEntity _entity;
        /// <summary>
        /// Null until SetGoodsRewardClickHandle is called; until then a click only performs the
        /// goods swap.
        /// </summary>
        private Action _actionCliamedHandle;

        [Component("PanelBG")]
        public Image PanelBg;

        [Component("PanelBG/ImageIcon")]
        public Image ImageIcon;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            await UpdateView();
            return true;
        }

        public async UniTask UpdateView()
        {
            var goodsId = _entity.GetIntProperty(GoodsProto.GOODS_NEXTID);
            // A non-positive next id returns early and leaves the prefab's icon sprite unchanged.
            if (goodsId <= 0)
            {
                return;
            }

            var path = GoodsUtils.GetGoodsResourcesPath(goodsId);
            // The sprite is loaded asynchronously, so the icon changes only after the load
            // completes.
            var sprite = await LoadAssetAsync<Sprite>(path);
            ImageIcon.sprite = sprite;
        }

        [ComponentEvent("PanelBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public void OnPanelClick()
        {
            // The handler runs before the module destroys the entity.
            _actionCliamedHandle?.Invoke();
            _goodsModule.DestroyCurrentEntityAndCreateNextGoods(_entity);
        }

        public void SetGoodsRewardClickHandle(Action handle)
        {
            _actionCliamedHandle = handle;
        }
    }
}
