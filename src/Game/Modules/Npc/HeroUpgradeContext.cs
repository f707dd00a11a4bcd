/*
 * Bundles a hero's npc id, new level and a map of property changes; the map is stored by
 * reference, so later caller edits show through.
 */
using System.Collections.Generic;

namespace Hotfix.Game.Modules.Npc
{
    public class HeroUpgradeContext
    {
        public readonly int NpcId;
        public readonly int Level;
        public readonly Dictionary<int, int> PropertyChangeDic;

        public HeroUpgradeContext(int npcId, int level, Dictionary<int, int> propertyChangeDic)
        {
            NpcId = npcId;
            Level = level;
            PropertyChangeDic = propertyChangeDic;
        }
    }
}
