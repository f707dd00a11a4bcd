/*
 * Data for a main task refresh: task ids, two flags, and positions keyed by int id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Game.Modules.Task
{
    public struct MainTaskRefreshData
    {
        public List<int> Ids;
        public bool IsAddNewTask;
        public bool IsEnterScene;
        public Dictionary<int,Vector3> Transforms;
    }
}
