/*
 * Guide resource kinds numbered 101 to 103.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum ResourcesTypeDef
    {
        Star = 101,
        ResourcesTree = 102,
        TreasureBox = 103
    }
}
