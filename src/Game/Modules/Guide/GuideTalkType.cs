/*
 * Guide talk kinds numbered 1 to 5.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTalkType
    {
        Normal = 1,
        Awake = 2,
        MergeTips = 3,
        HeroLevelUpTips = 4,
        BySelf = 5,
    }
}
