using System.Collections.Generic;

namespace Hotfix.Game.UI.Task.DailyTask;

/// <summary>
/// FindType is a list, so copies of this struct share it.
/// </summary>
public struct DailyTaskFindType
{
    public int TaskType;
    public List<int> FindType;

    /// <summary>
    /// Find keys that are not a goods type: FindShop opens the shop, FindOther looks for an ore,
    /// FindHero is the goods type of heroes (GoodsTypeDef.Character).
    /// </summary>
    public enum FindTypeEnum
    {
        FindShop = 0,
        FindHero = 20,
        FindOther = 98,
    }
}
