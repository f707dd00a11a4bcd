/*
 * Holds one theme's configuration and its unlock flag. The constructor copies the fixed fields and
 * keeps only the positive area ids from its params list, so zero or negative slots are dropped.
 * The flag starts false and changes only through SetUnlockedState, which ThemeModule calls when it
 * evaluates or loads themes.
 */
using System.Collections.Generic;

namespace Hotfix.Game.Modules.ViceIsland
{
    public class ThemeContext
    {
        public readonly int ThemeNumber;
        public readonly string Name;
        public readonly string IconPath;
        public readonly int TaskId;
        public readonly List<int> AreaIds = new List<int>();
        private bool _isUnLocked;

        /// <summary>
        /// 是否解锁
        /// </summary>
        public bool IsUnlocked => _isUnLocked;

        public ThemeContext(int themeNumber, string name, string iconPath, int taskId, params int[] areaIds)
        {
            ThemeNumber = themeNumber;
            Name = name;
            IconPath = iconPath;
            TaskId = taskId;

            foreach (int areaId in areaIds)
            {
                if (areaId > 0)
                {
                    AreaIds.Add(areaId);
                }
            }

            _isUnLocked = false;
        }

        public void SetUnlockedState(bool isUnlocked)
        {
            _isUnLocked = isUnlocked;
        }
    }
}
