/*
 * Per-row task view data: task info, row index, last-row flag and root transform.
 */
using UnityEngine;

namespace Hotfix.Game.UI.Task.DailyTask;

public struct TaskContext
{
    public Modules.Task.TaskInfo TaskInfo;

    public int Index;

    public bool IsLast;

    public Transform Root;
}
