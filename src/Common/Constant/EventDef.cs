using Game.Constant;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Events a hero entity sends: its exp changed (no context), and its level rose (context:
    /// HeroUpgradeContext).
    /// </summary>
    public enum EventDef
    {
        HeroExpChange = EventIdDef.NpcExpChange,
        HeroLevelUp = EventIdDef.NpcUpgrade,
        // Numbered apart from the other event ids.
        HeroLevelChange = 3010,
    }
}
