/*
 * Timed effect bound to its prefab; through EffectView.PlayEffect it stays visible for 5 seconds
 * and then hides.
 */
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.Objects.Effects
{
    [Asset("Assets/Bundles/Effects/Prefabs/EffFogDisappear.prefab")]
    public class FogDisappearEffect : EffectView
    {
        private const float EffectDuration = 5f;

        protected override float GetEffectDuration()
        {
            return EffectDuration;
        }
    }
}
