/*
 * Shows one task reward as a resource icon and an amount; SetData stores the type and count and
 * redraws at once.
 */
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Task.MainTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskRewardItem.prefab")]
    public class MainTaskRewardItem : UIItem
    {
        [Component("ImageGoods")]
        public UIImage ImageGoods;
        
        [Component("TextRewardCount")]
        public UIText TextCount;

        public void SetData(ResourceType type,int count)
        {
            _type = type;
            _count = count;
            UpdateView();
        }

        private void UpdateView()
        {
            // Gold, diamond and exp each load a fixed sprite from the common textures folder; any
            // other type keeps the current sprite.
            switch (_type)
            {
                case ResourceType.Gold:
                    var goldPath = "Assets/Bundles/UI/UICommon/Textures/Coin.png";
                    var goldSprite = LoadAsset<Sprite>(goldPath);
                    ImageGoods.sprite = goldSprite;
                    break;
                case ResourceType.Diamond:
                    var diamondPath = "Assets/Bundles/UI/UICommon/Textures/Diamond.png";
                    var diamondSprite = LoadAsset<Sprite>(diamondPath);
                    ImageGoods.sprite = diamondSprite;
                    break;
                case ResourceType.Exp:
                    var expPath = "Assets/Bundles/UI/UICommon/Textures/Experience.png";
                    var expSprite = LoadAsset<Sprite>(expPath);
                    ImageGoods.sprite = expSprite;
                    break;
            }
            // The amount is printed as a bare number; for example, 100 shows as "100".
            TextCount.text = _count.ToString();
        }
        /// <summary>
        /// Set only by SetData and read only by UpdateView; both fields keep their defaults until
        /// SetData is called.
        /// </summary>
        private ResourceType _type;
        private int _count;
    }
}
