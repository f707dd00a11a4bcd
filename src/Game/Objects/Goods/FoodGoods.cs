/*
 * Scene view for a food item. Clicking an activated item plays a click animation and asks the
 * goods module to open cooking; a false result shows a no-space notification.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Popup;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Hotfix.Engine.Base.Singletons;

namespace Hotfix.Game.Objects.Goods
{
    public class FoodGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        public override async UniTask OnClick()
        {
            await base.OnClick();

            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            GoodsContent?.PlayAnimation("WuPinDianJi2");
            //打开厨房界面
            if (!_goodsModule.OpenCookingFood(Entity))
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
            }
            
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            // The click animation is started before the base refresh runs.
            GoodsContent?.PlayAnimation("WuPinDianJi2");
            return base.OnRefresh(context);
        }

        #region 生命周期

        public override async UniTask MovingComplete()
        {
            // The refresh runs before the base MovingComplete, the reverse of the other goods
            // views here.
            await Refresh();
            await base.MovingComplete();
        }


        protected override void AfterAppear()
        {
            base.AfterAppear();
            // The same click animation plays once the item has appeared.
            GoodsContent?.PlayAnimation("WuPinDianJi2");
        }

        #endregion
    }
}
