/*
 * Holds a level together with its list of goods contexts; the list reference is stored as passed,
 * and the list itself is not copied.
 */
using System.Collections.Generic;
using Hotfix.Game.Modules.Utils;

namespace Hotfix.Game.UI.Castle
{
    public class BeastItemContext
    {
        public readonly List<CastleAddGoodsContext> CastleAddGoodsContexts;
        
        public readonly int Level;

        public BeastItemContext(List<CastleAddGoodsContext> contexts,int level)
        {
            CastleAddGoodsContexts = contexts;
            Level = level;
        }
    }
}
