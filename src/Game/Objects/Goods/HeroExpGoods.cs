/*
 * Map object that, once activated, opens a hero experience help dialog anchored to its own
 * transform on each click.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Common;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Castle;

namespace Hotfix.Game.Objects.Goods;

public class HeroExpGoods : GoodsView
{
    private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

    public override async UniTask OnClick()
    {
        await base.OnClick();

        if (Entity.State == GoodsState.Unactivated) //未激活的物件不响应点击
            return;

        await CreateTopView<HeroExpHelpDialog>(GetDestroyCancellationToken(), Transform);
    }

    protected override int GetBindingDepth()
    {
        return 2;
    }

    public override async UniTask MovingComplete()
    {
        // Here the refresh runs before the base move handling, the opposite order to the other
        // goods views.
        await Refresh();

        await base.MovingComplete();
    }
}
