/*
 * Tip item that shows a merge hint: two text parts, the icon of a goods and the icon of the goods
 * it merges into. ShowGoodsMergeTips stores the context and triggers a refresh. OnRefresh then
 * runs UpdateView, which fills the texts and loads both icons using the goods config.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Notification
{
    [Asset("Assets/Bundles/UI/UIView/Notification/Prefabs/NotificationGoodsTipsItem.prefab")]
    public class NotificationGoodsTipsItem : UIItem
    {
        private GoodsMergeTipsContext _msg;


        [Component("TextTips1")] public UIText TextTips1;

        [Component("ImageGoodsContent1/ImageIcon1")]
        public UIImage ImageIcon;

        [Component("TextTips2")] public UIText TextTips2;

        [Component("ImageGoodsContent2/ImageIcon2")]
        public UIImage ImageIconNext;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        public async UniTask ShowGoodsMergeTips(GoodsMergeTipsContext context)
        {
            _msg = context;

            // Passes null because UpdateView reads its data from _msg, not from the refresh
            // context.
            await Refresh(null);
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            // Before ShowGoodsMergeTips is called, refreshing shows nothing.
            if (_msg == null)
            {
                return;
            }

            TextTips1.text = _msg.FrontPartTips;

            TextTips2.text = _msg.BackPartTips;

            // The texts are set before this check, so they still update when the icons cannot be
            // resolved.
            var goodsRecord = GoodsUtils.GetGoodsConfig(_msg.MergeGoodsId);
            if (goodsRecord == null)
            {
                return;
            }

            var nextGoodsId = goodsRecord.Nextid;
            // A Nextid of zero or below stops before any sprite loads, so the icons keep whatever
            // they showed before.
            if (nextGoodsId <= 0)
            {
                return;
            }

            var spritePath = GoodsUtils.GetGoodsResourcesPath(_msg.MergeGoodsId);
            var spriteBackPath = GoodsUtils.GetGoodsResourcesPath(nextGoodsId);

            // The two sprites load one after the other, not in parallel.
            ImageIcon.sprite = await LoadAssetAsync<UnityEngine.Sprite>(spritePath);

            ImageIconNext.sprite = await LoadAssetAsync<UnityEngine.Sprite>(spriteBackPath);
        }
    }
}
