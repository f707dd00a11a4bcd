/*
 * Dialog that announces a newly unlocked goods item. The goods id passed as context drives an icon
 * with quantity 1 and the goods name. A click anywhere on the root plays the close animation and
 * recycles. The panel is tagged with the level-up sound.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.ChainUnlock
{
    [Asset("Assets/Bundles/UI/UIView/ChainUnlocked/Prefabs/ChainUnlockedDialog.prefab")]
    [UIView(ViewLayer.Dialog)]
    [Sound(SoundIdDef.LevelUp, SoundIdDef.None)]
    public class ChainUnlockDialog : UIPanel
    {
        [SubView("SafeArea/PanelBG/ItemIcon")]
        public Common.ItemIcon.ItemIcon ItemIcon;
        
        [Component("SafeArea/PanelBG/TextGoods")]
        public UIText TextGoods;

        private int _goodsId;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            _goodsId = (int) context;
            // The view is filled before the base open runs, so the icon and the name are already
            // set when the base open completes.
            await UpdateView();
            
            return await base.OnOpen(context);
        }

        private async UniTask UpdateView()
        {
            var itemIconContext = ItemIconContext.FromConfig(ItemIconType.Goods, _goodsId);
            ItemIcon.SetQuantity(1);
            await ItemIcon.Refresh(itemIconContext);

            var goodsName = GoodsUtils.GetGoodsName(_goodsId);
            TextGoods.text = goodsName;
        }
        
        #region View event
        [ComponentEvent("/")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        #endregion
    }
}
