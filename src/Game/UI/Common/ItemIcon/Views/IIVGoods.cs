/*
 * Shows a goods icon. The sprite comes either from a goods entity's icon path property or from a
 * config id through GoodsUtils, and the image is then placed and scaled from the goods config
 * record for that id. Entity and config contexts are the only ones handled; Simple and resource
 * contexts throw. Graying swaps the icon material for the gray one and hides the normal
 * background.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using XlsxConvert.Auto.GoodsConf;
using UGUI = UnityEngine.UI;

namespace Hotfix.Game.UI.Common.ItemIcon.Views
{
    [Asset("Assets/Bundles/UI/UICommon/ItemIcon/Prefabs/Views/GoodsIcon.prefab", true)]
    public class IIVGoods : ItemIconView
    {
        private const int GoodsConfigIdProperty = 201;
        private const int GoodsIconPathProperty = 207;

        [GameObject("ImageNormalBG")] public GameObject _imageNormalBG;
        [Component("IconMask/ImageIcon")] public vFrame.UI.UIImage _imageIcon;


        protected override UniTask<bool> OnRefresh(object context = null)
        {
            switch (ItemContext.ItemIconDataType)
            {
                case ItemIconDataType.FromEntity:
                    UpdateFromEntity(ItemContext.EntityId);
                    break;
                case ItemIconDataType.FromConfig:
                    UpdateFromConfig(ItemContext.ItemConfigId);
                    break;
                default:
                    // Reached for any data type other than FromEntity and FromConfig, such as a
                    // Simple or FromResource context.
                    throw new ArgumentOutOfRangeException("Not supported item icon data type: " + ItemContext.ItemIconDataType);
            }

            return UniTask.FromResult(true);
        }

        /// <summary>通过EntityId刷新图标外观</summary>
        private void UpdateFromEntity(ulong entityId)
        {
            var entity = Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityType.Goods, entityId);
            var iconPath = entity.GetStringProperty(GoodsIconPathProperty, "");

            // The entity's path is relative to the Objects bundle folder, while UpdateFromConfig
            // loads the path from GoodsUtils as it is.
            var path = global::Game.Utils.PathUtils.Combine("Assets/Bundles/Objects/", iconPath);
            _imageIcon.sprite = this.LoadAsset<Sprite>(path);

            // 偏移、缩放
            var goodsId = entity.GetIntProperty(GoodsConfigIdProperty, 0);
            SetOffsetAndScale(goodsId);
        }

        private void UpdateFromConfig(int itemConfigId)
        {
            // goods config id => icon path
            string iconPath = GoodsUtils.GetGoodsResourcesPath(itemConfigId);
            _imageIcon.sprite = this.LoadAsset<Sprite>(iconPath);
            
            // 偏移、缩放
            SetOffsetAndScale(itemConfigId);
        }
        
        private void SetOffsetAndScale(int goodsId)
        {
            var config = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            var record = config.GetRecord<GoodsConf_Goods_Record>("Id", goodsId);
            // Config values are in hundredths: IconX 250 and IconY -50 give an offset of (2.5,
            // -0.5).
            Vector2 offset = new Vector2(record.IconX / 100f, record.IconY / 100f);
            // 默认为1
            float scale = record.IconScale > 0 ? record.IconScale / 100f : 1f;
            Vector2 scaleVector = new Vector2(scale, scale);
                
            // The offset is added to the image's current anchored position, while the scale is set
            // outright.
            _imageIcon.rectTransform.anchoredPosition += offset;
            _imageIcon.rectTransform.localScale = scaleVector;
        }

        protected override void OnGrayStateChanged(bool state)
        {
            if (state)
            {
                SetGrayMaterial(_imageIcon);
            }
            else
            {
                ResetMaterial(_imageIcon);
            }

            // The normal background is hidden while gray and shown again when gray is cleared.
            _imageNormalBG.SetActive(!state);
        }

        protected override void OnHandleClick()
        {
            
        }
        
        public override void SetMaterial(Material material)
        {
            _imageIcon.material = material;
        }
    }
}
