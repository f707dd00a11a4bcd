using Hotfix.Game.Modules.Scene;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Area names as the shop items write them.
    /// </summary>
    public static class AreaModels
    {
        /// <summary>
        /// An unlocked area (AreaState.Unlocked).
        /// </summary>
        public static class State
        {
            public const AreaState UnLocked = AreaState.Unlocked;
        }
    }
}
