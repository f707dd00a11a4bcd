/*
 * Shows one goods icon in the order reward list. OnOpen stores the goods id passed as context, and
 * each refresh resolves that id to a resource path through GoodsUtils and loads that sprite into
 * ImageIcon.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/FoodRewardItem.prefab")]
    public class FoodRewardItem : UIItem
    {
        private int _goodsId;
        [Component("ImageIcon")] public UIImage ImageIcon;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a boxed int, because any other type makes this cast throw before
            // the base open runs.
            _goodsId = (int)context;
            return base.OnOpen(context);
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var path = GoodsUtils.GetGoodsResourcesPath(_goodsId);
            // The sprite is loaded synchronously on each refresh, so the icon always matches the
            // id stored at open.
            ImageIcon.sprite = this.LoadAsset<Sprite>(path);
        }
    }
}
