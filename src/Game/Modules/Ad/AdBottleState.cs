/*
 * Ad bottle state: Disable 0 or Enable 1.
 */
namespace Hotfix.Game.Modules.Ad
{
    public enum AdBottleState
    {
        Disable = 0,
        Enable = 1
    }
}
