/*
 * Timed effect bound to its prefab; through EffectView.PlayEffect it stays visible for 1.5 seconds
 * and then hides.
 */
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.Objects.Effects
{
    [Asset("Assets/Bundles/Effects/Prefabs/EffGoodsDisappear.prefab")]
    public class GoodsDisappearEffect : EffectView
    {
        private const float EffectDuration = 1.5f;

        protected override float GetEffectDuration()
        {
            return EffectDuration;
        }
    }
}
