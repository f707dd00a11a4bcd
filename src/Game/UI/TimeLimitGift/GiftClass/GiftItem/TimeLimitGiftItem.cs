/*
 * Shows a single gift reward from an (IconType, Cnt, GoodsId) tuple passed as the open context.
 * Icon type 3 shows the goods sprite as the main image with the normal count block. Other types
 * take the main image from the PayConf Types record, set a small currency icon and use the special
 * count block. Both count texts are always set, and the main image is resized to its sprite's
 * native size.
 */
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.PayConf;
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Game.Modules.TimeLimitGift;

namespace Hotfix.Game.UI.TimeLimitGift.GiftClass.GiftItem
{
    public class TimeLimitGiftItem : UIItem
    {
        [Component("Image")]
        public UIImage MainImage;
        [Component("Image/SpecialAward/GetItem")]
        public UIImage GetItemImage;
        [GameObject("Image/SpecialAward")]
        public GameObject SpecialAward;
        [Component("Image/SpecialAward/GetNum")]
        public UIText SpecialGetNum;
        [GameObject("Image/NormalAward")]
        public GameObject NormalAward;
        [Component("Image/NormalAward/GetNum")]
        public UIText NormalGetNum;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a boxed three-int tuple in the order IconType, Cnt, GoodsId, or
            // the cast throws.
            var value = ((int, int, int))context;
            InitSet(value);
            // The view is filled before the base open runs.
            return base.OnOpen(context);
        }

        private void InitSet((int IconType,int Cnt,int GoodsId) info)
        {
            // Type 3 is a goods reward, the only case that uses GoodsId.
            if (info.IconType == 3)
            {
                MainImage.sprite = LoadAsset<Sprite>(GoodsUtils.GetGoodsResourcesPath(info.GoodsId));
                SpecialAward.SetActive(false);
                NormalAward.SetActive(true);
            }
            else
            {
                // The icon type also serves as the row index into the PayConf Types table for the
                // main image.
                LoadSprite(info.IconType);
                // Values outside these four cases leave GetItemImage's sprite unchanged.
                switch ((TimeLimitGiftRewardType)info.IconType)
                {
                    case TimeLimitGiftRewardType.Diamond:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.Diamond]));
                        break;
                    case TimeLimitGiftRewardType.Gold:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.Gold]));
                        break;
                    case TimeLimitGiftRewardType.Power:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.Power]));
                        break;
                    case TimeLimitGiftRewardType.ActivityPower:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.ActivityPower]));
                        break;
                }

                SpecialAward.SetActive(true);
                NormalAward.SetActive(false);
            }
            // For Cnt 5 the normal text reads "x5" and the special text "5"; both are set, though
            // only one block is visible.
            NormalGetNum.text = "x" + info.Cnt;
            SpecialGetNum.text = info.Cnt.ToString();
            // The main sprite differs by reward, so the image takes the sprite's own pixel size.
            MainImage.SetNativeSize();
        }

        /// <summary>
        /// Looks up the Types record at the given index and loads its icon from the gift texture
        /// folder into MainImage.
        /// </summary>
        private void LoadSprite(int index)
        {
            string iconStr = Singleton<global::Game.GameApp>.Instance().GetConfigReader().GetRecord<PayConf_Types_Record>("Types", index)
                .Icon;
            MainImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/TimeLimitGift/Textures/",
                iconStr));
        }
    }
}
