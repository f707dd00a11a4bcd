/*
 * Fills one reward cell with an icon and a count label. The context passed to Open must be a
 * Reward. The icon is loaded before the base open is awaited, so the icon and count are set by the
 * time Open returns.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using PathUtils = Game.Utils.PathUtils;

namespace Hotfix.Game.UI.Task.GameTask
{
    public class GameTaskGoodsItem : UIItem
    {
        private Reward _reward;
        
        [GameObject("ImageFinish")]
        public GameObject ImageFinish;
        
        [Component("Image")]
        public UIImage ImageIcon;
        
        [Component("Count/TextCount")]
        public UIText TextCount;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            // A context that is not a Reward fails this cast, and the open does not complete.
            _reward = (Reward) context;
            await UpdateView();
            return await base.OnOpen(context);
        }
        
        protected async UniTask UpdateView()
        {
            // Goods use their own sprite, enlarged to 2.2 and moved to (2.8, 25); currency-style
            // rewards use a shared icon at 0.8 scale.
            if (_reward.RewardType == RewardTypeDef.Goods)
            {
                ImageIcon.sprite = await LoadAssetAsync<Sprite>(GoodsUtils.GetGoodsResourcesPath(_reward.GoodsId));
                var ImageIconRect = ImageIcon.rectTransform;
                ImageIconRect.localScale = new Vector3(2.2f,2.2f,0);
                ImageIconRect.anchoredPosition = new Vector2(2.8f, 25f);
            }
            else
            {
                // Reward types other than these four load nothing and keep the previous sprite,
                // but still get the 0.8 scale.
                switch (_reward.RewardType)
                {
                    case RewardTypeDef.Diamond:
                        ImageIcon.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", (ResourceDef.ResourceIcons[ResourceType.Diamond])));
                        break;
                    case RewardTypeDef.Gold:
                        ImageIcon.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[ResourceType.Gold]));
                        break;
                    case RewardTypeDef.Power:
                        ImageIcon.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[ResourceType.Power]));
                        break;
                    case RewardTypeDef.ActivityPower:
                        ImageIcon.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[ResourceType.ActivityPower]));
                        break;
                }
                ImageIcon.transform.localScale = new Vector3(0.8f,0.8f,0);
            }
            
            // For example, a Count of 5 shows as "x 5".
            var countString = $"x {_reward.Count}";
            TextCount.text = countString;
            TextCount.gameObject.SetActive(true);

        }
    }
}
