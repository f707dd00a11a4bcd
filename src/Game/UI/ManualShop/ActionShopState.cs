using Hotfix.Game.Modules.ManualShop;

namespace Hotfix.Game.UI.ManualShop
{
    /// <summary>
    /// Manual shop states under the server's names: once the novice stage is finished the shop is
    /// in its normal state.
    /// </summary>
    public static class ActionShopState
    {
        public const ManualShopStateType ActionShopStateFinish = ManualShopStateType.Normal;
    }
}
