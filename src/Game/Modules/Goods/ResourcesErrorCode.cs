/*
 * Resource error codes: NOERROR 0, then three failure codes numbered 1 to 3.
 */
namespace Hotfix.Game.Modules.Goods
{
    public enum ResourcesErrorCode
    {
        NOERROR = 0,
        NOCONFIG,
        NOPOWER,
        NOWORKER
    }
}
