/*
 * Draws a castle foundation with four placement slots, driven by the goods entity passed as the
 * open context. Property 246, read as the level, decides how many slots are unlocked. The goods
 * module decides whether another item can be added. Each refresh re-evaluates every slot. Unlocked
 * slots show the goods sprite, the next slot is shown empty, and an add icon appears when adding
 * is allowed in Normal state.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using UnityEngine;
using UnityEngine.UI;
using GameObject = Hotfix.Engine.UI.Attributes.GameObjectAttribute;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/FoundationDecorationView.prefab")]
    public class FoundationDecorationView : GameObjectView
    {
        /// <summary>
        /// The three slot lists below are bound over the range 1 to _placeCount, and
        /// UpdateSinglePosition indexes them with index - 1.
        /// </summary>
        const int _placeCount = 4;
        private GoodsModule _goodsModule = GetModule<GoodsModule>();
        private GoodsEntity _entity;
        [GameObject("PalacePosition${range}",1,_placeCount)]
        public List<UnityEngine.GameObject> PlacePositions;
        [GameObject("PalacePosition${range}/GoodsAdd${range}",1,_placeCount)]
        public List<UnityEngine.GameObject> AddIcons;
        [Component("PalacePosition${range}/Goods${range}",1,_placeCount)]
        public List<SpriteRenderer> PalaceGoods;

        
        protected override async UniTask<bool> OnOpen(object context)
        {
             // The as cast gives null when the context is not a GoodsEntity.
             _entity = context as GoodsEntity;
            return await base.OnOpen(context);
        }

        protected override UniTask<bool> OnRefresh(object? context = null)
        {
            UpdateView();
            return base.OnRefresh(context);
        }

        private void UpdateView()
        {
            UpdateCastleFoundationView();
        }

        private void UpdateCastleFoundationView()
        {
            var level = _entity.GetIntProperty(246);
            var isCanAdd = _goodsModule.SceneContainerCastleFormula(_entity);
            // The whole foundation is hidden only when there is no level and nothing can be added.
            // For example, level 0 with isCanAdd false hides it, while level 0 with isCanAdd true
            // shows it with slot 1 open.
            var destroy = level <= 0 && !isCanAdd;
            Transform.gameObject.SetActive(!destroy);
            for (int i = 1; i <= _placeCount; i++)
            {
                UpdateSinglePosition(i, isCanAdd);
            }   
        }
        
        private void UpdateSinglePosition(int index,bool isCanAdd)
        {
            var level = _entity.GetIntProperty(246);
            var isUnlocked = index <= level;
            // With level 2, slots 1 and 2 are unlocked and show the sprite, slot 3 shows as the
            // next slot, and slot 4 is hidden.
            PlacePositions[index - 1].SetActive(isUnlocked ||(level + 1 == index));
            AddIcons[index - 1].gameObject.SetActive(!isUnlocked && isCanAdd && _entity.State == GoodsState.Normal);
            PalaceGoods[index - 1].gameObject.SetActive(isUnlocked);
            if (isUnlocked)
            {
                // Every unlocked slot gets the same sprite, loaded from the config ResourceId of
                // the entity's goods id.
                var goodsId = _entity.GetIntProperty(201);
                var goodsConfig = GoodsUtils.GetGoodsConfig(goodsId);
                var path = GoodsUtils.GetGoodsResourcesPath(goodsConfig.ResourceId);
                var sprite = LoadAsset<Sprite>(path);
                PalaceGoods[index - 1].sprite = sprite;
            }
        }
    }
}
