using Game.Constant;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Events a hero entity sends: its exp changed (no context), and its level rose (context:
    /// HeroUpgradeContext), after which the shared properties it raised are counted again.
    /// </summary>
    public enum EventDef
    {
        HeroExpChange = EventIdDef.NpcExpChange,
        HeroLevelUp = EventIdDef.NpcUpgrade,
        HeroLevelChange = EventIdDef.NpcPropertyRecal,
    }
}
