/*
 * Treasure box reward kinds: BuildingMaterial 0, Hero 1, Material 2.
 */
namespace Hotfix.Common.Constant
{
    public enum TreasureBoxRewardType
    {
        BuildingMaterial = 0,
        Hero = 1,
        Material = 2
    }
}
