/*
 * Binds a prefab to a view type with no extra behaviour.
 */
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.Objects.Effects;

[Asset("Assets/Bundles/Effects/Prefabs/EffDroppedGoods.prefab")]
public class DroppedGoodsEffect : GameObjectView
{
}
