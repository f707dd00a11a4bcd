using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Guide
{
    /// <summary>
    /// Function config id of the scene level from which the worker table button is unlocked.
    /// </summary>
    public static class FuncId
    {
        public const int UnlockWorkerTableButton = FunctionIdDef.WorkerUnlockLevel;
    }
}
