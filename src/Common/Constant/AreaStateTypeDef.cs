using Hotfix.Game.Modules.Scene;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Area states: an actived area is an activated one.
    /// </summary>
    public static class AreaStateTypeDef
    {
        public const AreaState Actived = AreaState.Activated;
    }
}
