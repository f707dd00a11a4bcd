/*
 * Shows one time-limited gift card from a TimeLimitGiftObj. SetData stores the gift and its
 * position index, then redraws. Index 2 uses a two-image layout built from ItemIcon2 and shows no
 * reward slots. Other indices show ItemIcon1 and fill up to three reward slots; goods rewards use
 * their goods sprite and currency rewards use the shared resource icons.
 */
using System.Collections.Generic;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.TimeLimitGift;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.PayConf;
using Game.Utils;

namespace Hotfix.Game.UI.TimeLimitGift.GiftClass.GiftItem
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/Gift/GiftItemB.prefab")]
    public class SpecialGiftItem : UIItem
    {
        [Component("Image")]
        public UIImage MainImage;
        [Component("Image2")]
        public UIImage MainImage2;        
        [Component("Image3")]
        public UIImage MainImage3;
        [GameObject("Image/SpecialAward")]
        public GameObject SpecialAward;
        [Component("Image/SpecialAward/GetNum")]
        public UIText SpecialGetNum;
        [GameObject("Image/NormalAward")]
        public GameObject NormalAward;
        [Component("Image/NormalAward/GetNum")]
        public UIText NormalGetNum;
        /// <summary>
        /// The range 1 to 3 binds GetItem1 to GetItem3; the three lists share that order, so index
        /// i in each list is the same slot.
        /// </summary>
        [GameObject("Image/SpecialAward2/GetItem${range}",1,3)]
        public List<GameObject> GetItemList;
        [Component("Image/SpecialAward2/GetItem${range}/GetImage${range}",1,3)]
        public List<UIImage> GetImageList;
        [Component("Image/SpecialAward2/GetItem${range}/GetNum${range}",1,3)]
        public List<UIText> GetNumList;
        
        private TimeLimitGiftObj _data;
        private int _index;

        private const string TextureUrl = "Assets/Bundles/UI/UIView/TimeLimitGift/Textures/";
        
        public void SetData(TimeLimitGiftObj giftObj,int index)
        {
            _data = giftObj;
            _index = index;
            UpdateView();
        }

        public void UpdateView()
        {
            // Index 2 shows the second and third images; MainImage3 keeps the sprite set in the
            // prefab.
            if (_index == 2)
            {
                MainImage2.gameObject.SetActive(true);
                MainImage3.gameObject.SetActive(true);
                MainImage2.sprite = LoadAsset<Sprite>(PathUtils.Combine(TextureUrl, _data.ItemIcon2));
                MainImage.gameObject.SetActive(false);
                return;
            }
            MainImage.gameObject.SetActive(true);
            MainImage2.gameObject.SetActive(false);
            MainImage3.gameObject.SetActive(false);
            MainImage.sprite = LoadAsset<Sprite>(PathUtils.Combine(TextureUrl, _data.ItemIcon1));
            // Hide every slot first, so a gift with fewer rewards than the last one leaves no
            // stale slots visible.
            for (int i = 0; i < GetItemList.Count; i++)
            {
                GetItemList[i].SetActive(false);
            }
            // Each reward takes the slot with the same index, so RewardList may hold at most three
            // entries before the list indexing throws.
            for (int i = 0; i < _data.RewardList.Count; i++)
            {
                GetItemList[i].SetActive(true);
                var reward = _data.RewardList[i];
                var image = GetImageList[i];
                var num = GetNumList[i];
                if (reward.RewardType == RewardTypeDef.Goods)
                {
                    image.sprite = LoadAsset<Sprite>(GoodsUtils.GetGoodsResourcesPath(reward.GoodsId));
                    // Goods icons are drawn at 70% scale, and their count label is moved to y =
                    // -7.
                    image.rectTransform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    var pos = num.rectTransform.anchoredPosition;
                    pos = new Vector2(pos.x, -7f);
                    num.rectTransform.anchoredPosition = pos;
                }
                else
                {
                    // Reward types other than these four leave the slot's sprite as it was.
                    switch (reward.RewardType)
                    {
                        case RewardTypeDef.Diamond:
                            image.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                                ResourceDef.ResourceIcons[ResourceType.Diamond]));
                            break;
                        case RewardTypeDef.Gold:
                            image.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                                ResourceDef.ResourceIcons[ResourceType.Gold]));
                            break;
                        case RewardTypeDef.Power:
                            image.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                                ResourceDef.ResourceIcons[ResourceType.Power]));
                            break;
                        case RewardTypeDef.ActivityPower:
                            image.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/",
                                ResourceDef.ResourceIcons[ResourceType.ActivityPower]));
                            break;
                    }
                    // Any currency reward hides both the special and the normal award blocks.
                    SpecialAward.SetActive(false);
                    NormalAward.SetActive(false);
                }
                // A count of 5 shows as "x5".
                num.text = "x" + reward.Count.ToString();
            }
        }
        /// <summary>
        /// Reads the PayConf Types record at the given index and shows its icon from the gift
        /// texture folder as the main image.
        /// </summary>
        private void LoadSprite(int index)
        {
            string iconStr = Singleton<global::Game.GameApp>.Instance().GetConfigReader().GetRecord<PayConf_Types_Record>("Types", index)
                .Icon;
            MainImage.sprite = LoadAsset<Sprite>(PathUtils.Combine(TextureUrl, iconStr));
        }
    }
}
