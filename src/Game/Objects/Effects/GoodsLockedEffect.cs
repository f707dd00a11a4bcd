/*
 * Binds its prefab to a plain view; it adds no behaviour of its own.
 */
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.Objects.Effects
{
    [Asset("Assets/Bundles/Effects/Prefabs/EFF_YunWuJSuoDingBai.prefab")]
    public class GoodsLockedEffect : GameObjectView
    {
    }
}
