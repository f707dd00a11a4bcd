/*
 * Resource-tree goods variant that binds to the two-tile goods prefab through the Asset attribute
 * and uses binding depth 3.
 */
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsSizeTwo.prefab")]
    public class ActivityResourceTreeGoods2 : ResourceTreeGoods
    {
        protected override int GetBindingDepth() => 3;
    }
}
