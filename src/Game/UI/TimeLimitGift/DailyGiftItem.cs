/*
 * Shows one reward entry, taking a Reward as its open context and drawing it at once. A goods
 * reward uses that goods item's icon as the main image and shows only the normal award block.
 * Every other reward type takes its main image from the PayConf "Types" row keyed by the reward
 * type's numeric value, adds a small currency icon, and shows only the special award block. The
 * count is written to both blocks, and the main image is then resized to its sprite.
 */
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base;
using Hotfix.Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;
using PayConf = XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.UI.TimeLimitGift
{
    public class DailyGiftItem : UIItem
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

        private Reward _item;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            // A context that is not a Reward makes this cast throw, so the item is never drawn.
            _item = (Reward)context;
            // The view is filled before the base open runs, so the item is complete by the time
            // opening finishes.
            UpdateView();
            return base.OnOpen(context);
        }

        private void UpdateView()
        {
            if (_item.RewardType == RewardTypeDef.Goods)
            {
                MainImage.sprite = LoadAsset<Sprite>(GoodsUtils.GetGoodsResourcesPath(_item.GoodsId));
                SpecialAward.SetActive(false);
                NormalAward.SetActive(true);
            }
            else
            {
                // The enum value cast to int is used as the row key of the "Types" table, so each
                // non-goods reward type needs a row under its own numeric value.
                LoadSprite((int) _item.RewardType);
                // Reward types other than these four leave GetItemImage's sprite as it was,
                // although the special block is still shown.
                switch (_item.RewardType)
                {
                    case RewardTypeDef.Diamond:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.Diamond]));
                        break;
                    case RewardTypeDef.Gold:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.Gold]));
                        break;
                    case RewardTypeDef.Power:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.Power]));
                        break;
                    case RewardTypeDef.ActivityPower:
                        GetItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                            ResourceDef.ResourceIcons[ResourceType.ActivityPower]));
                        break;
                }
                
                SpecialAward.SetActive(true);
                NormalAward.SetActive(false);
            }
            // Both texts are always set, whichever block is visible: a Count of 5 gives "x5" in
            // the normal block and "5" in the special block.
            NormalGetNum.text = "x" + _item.Count.ToString();
            SpecialGetNum.text = _item.Count.ToString();
            // This runs after either branch has set MainImage.sprite, so the image takes the pixel
            // size of the icon just chosen.
            MainImage.SetNativeSize();
        }

        private void LoadSprite(int index)
        {
            // The row's Icon field is only a file name, and the next line joins it with the
            // TimeLimitGift textures folder.
            string icon = Singleton<global::Game.GameApp>.Instance().GetConfigReader().GetRecord<PayConf.PayConf_Types_Record>("Types", index).Icon;
            MainImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/TimeLimitGift/Textures/", icon));
        }
    }
}
