/*
 * Praise kinds: Merge 1, Build 2, UnLockArea 3.
 */
namespace Hotfix.Game.Modules.Praise
{
    public enum PraiseType
    {
        Merge = 1,
        Build = 2,
        UnLockArea = 3
    }
}
