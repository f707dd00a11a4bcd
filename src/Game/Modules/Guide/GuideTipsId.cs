/*
 * Guide tip ids 1 to 7; FirstPhysicalNoEnoughAddButton is 6, apart from FirstPhysicalNoEnough at
 * 1.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTipsId
    {
        FirstPhysicalNoEnough = 1,
        FirstOpenBuyPhysicalPanel = 2,
        SecondPhysicalNoEnough = 3,
        SecondPhysicalNoEnoughAddButton = 4,
        BuyWorkerButton = 5,
        FirstPhysicalNoEnoughAddButton = 6,
        WorkerNoEnough = 7,
    }
}
