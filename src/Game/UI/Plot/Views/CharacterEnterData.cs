/*
 * Input for showing plot characters: a list of entries, each pairing a character id with a screen
 * position and an enter style.
 */
using System.Collections.Generic;
using Hotfix.Common.Constant;

namespace Hotfix.Game.UI.Plot.Views
{
    public struct CharacterEnterData
    {
        /// <summary>
        /// 当前想要显示的小人列表数据
        /// </summary>
        public List<CharacterEnter> Characters;
    }

    public struct CharacterEnter
    {
        public int CharacterId;

        public PlotCharacterPosition Position;

        public PlotCharacterEnterStyle EnterStyle;
    }
}
