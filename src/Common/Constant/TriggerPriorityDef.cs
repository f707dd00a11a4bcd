/*
 * Trigger priorities as spaced numbers, from Low 0 to ShowAreaActive 2001.
 */
namespace Hotfix.Common.Constant
{
    public enum TriggerPriorityDef
    {
        Low = 0,
        SceneCameraMove = 1,
        SceneCameraMoveHigh = 10,
        LeaveScene = 18,
        ShowChain = 19,
        ShowGift = 20,
        ShowActivity = 30,
        ShowNewOrder = 40,
        ActivityProgressPopup = 50,
        ShowLevelUpgrade = 70,
        ShowMainTask = 80,
        Guide = 90,
        EnterPlot = 100,
        /// <summary>
        /// Normal and High jump to 1000 and 2000, far above EnterPlot at 100; ShowAreaActive at
        /// 2001 is one above High.
        /// </summary>
        Normal = 1000,
        High = 2000,
        ShowAreaActive = 2001
    }
}
