/*
 * Item drop sources numbered 0 to 9; OpenBox is another name for Box, value 1.
 */
namespace Hotfix.Common.Utils
{
    public enum DropSourceType
    {
        UnKnow = 0,
        Box = 1,
        ResourcesTree = 2,
        HeroBox = 3,
        CropsPackage = 4,
        OpenBox = Box,
        OpenChest = 5,
        Bag = 6,
        RewardBagByUsing = 7,
        Item = 8,
        SubIsland = 9,
    }
}
