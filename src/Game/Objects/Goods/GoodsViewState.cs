/*
 * Display phases of a goods object; AppearAnim aliases Appear, so both equal 1.
 */
namespace Hotfix.Game.Objects.Goods;

public enum GoodsViewState
{
    Undefined,
    Appear,
    Noraml,
    Disappear,
    AppearAnim = Appear,
}
