/*
 * Crystal goods: clicking an activated one opens CrystalHelpDialog as a top view, passing this
 * goods' transform and tying the dialog to the view's destroy token.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Popup;

namespace Hotfix.Game.Objects.Goods
{
    public class CrystalGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();

        public override async UniTask OnClick()
        {
            await base.OnClick();
            if (Entity.State == Hotfix.Common.Constant.GoodsState.Unactivated)
            {
                return;
            }
            await View.CreateTopView<CrystalHelpDialog>(GetDestroyCancellationToken(), Transform);
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        /// <summary>
        /// Refreshes before the base move completion, which is the reverse of the order most goods
        /// here use.
        /// </summary>
        public override async UniTask MovingComplete()
        {
            await Refresh();
            await base.MovingComplete();
        }
    }
}
