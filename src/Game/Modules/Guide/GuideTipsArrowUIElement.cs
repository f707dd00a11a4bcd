/*
 * Guide arrow target UI elements, numbered 1 to 4.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTipsArrowUIElement
    {
        MainPhysicalAdd = 1,
        BuyPhysicalFreeButton = 2,
        BuyPhysicalScratchButton = 3,
        MainWorkerAdd = 4
    }
}
