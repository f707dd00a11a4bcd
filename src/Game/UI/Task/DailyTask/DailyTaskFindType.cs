using System.Collections.Generic;

namespace Hotfix.Game.UI.Task.DailyTask;

/// <summary>
/// FindType is a list, so copies of this struct share it.
/// </summary>
public struct DailyTaskFindType
{
    public int TaskType;
    public List<int> FindType;
}
