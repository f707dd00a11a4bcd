/*
 * Praise info ids: Diamond 1, Gold 2, then Score and MakeComplaints from 10001.
 */
namespace Hotfix.Game.Modules.Praise
{
    public enum PraiseInfoDef
    {
        Diamond = 1,
        Gold = 2,
        Score = 10001,
        MakeComplaints = 10002
    }
}
