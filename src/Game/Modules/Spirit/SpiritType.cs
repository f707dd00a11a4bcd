/*
 * Spirit kinds numbered 1 to 4.
 */
namespace Hotfix.Game.Modules.Spirit
{
    public enum SpiritType
    {
        Normal = 1,
        Ad = 2,
        ViceNormal = 3,
        ViceNormal2 = 4,
    }
}
