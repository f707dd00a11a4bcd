/*
 * Entity kinds as enum values: Player 0, Scene 1, Goods 2, Undefined 3.
 */
namespace Hotfix.Common.Constant
{
    public static partial class EntityDef
    {
    public enum EntityType
    {
        Player,
        Scene,
        Goods,

        Undefined = 3
    }
    }
}
