/*
 * Maps order settings to function config ids, each taken from FunctionIdDef, so a lookup under
 * either name reads the same config entry.
 */
namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Function config ids of orders: the ids of FunctionIdDef.
    /// </summary>
    public static class FunctionTypeIdDef
    {
        public const int OrderMaxLimitCount = FunctionIdDef.OrderMaxNumber;
        public const int OrderCoolTime = FunctionIdDef.OrderCoolDownTime;
        /// <summary>
        /// The name here differs from FunctionIdDef's, but both give one id.
        /// </summary>
        public const int DiffTimeExchangeCompleteOrder = FunctionIdDef.DiamondExchangeTime;
        public const int OrderRecipeNormalValue = FunctionIdDef.NormalRecipeDefaultWeight;
        public const int OrderRecipeAdvanceValue = FunctionIdDef.AdvanceRecipeDefaultWeight;
    }
}
