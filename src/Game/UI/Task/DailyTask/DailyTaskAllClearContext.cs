/*
 * Bundles the one-click claim button with an id list and a ulong id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Game.UI.Task.DailyTask;

public struct DailyTaskAllClearContext
{
    public List<int> Ids;

    //一键领取的按钮
    public Transform Item;

    public ulong Id;
}
