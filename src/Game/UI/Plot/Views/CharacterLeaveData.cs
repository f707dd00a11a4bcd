/*
 * Input for removing plot characters: a sequence of entries, each holding only the id of the
 * character to remove.
 */
using System.Collections.Generic;

namespace Hotfix.Game.UI.Plot.Views
{
    public struct CharacterLeaveData
    {
        /// <summary>
        /// 需要移除的角色列表
        /// </summary>
        public IEnumerable<CharacterLeave> Characters;
    }

    public struct CharacterLeave
    {
        /// <summary>
        /// 要移除的角色Id
        /// </summary>
        public int CharacterId;
    }
}
