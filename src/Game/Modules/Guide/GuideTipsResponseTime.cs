/*
 * Guide tip response times: PhysicalNoEnough 1, WorkerNoEnough 2.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTipsResponseTime
    {
        PhysicalNoEnough = 1,
        WorkerNoEnough = 2
    }
}
