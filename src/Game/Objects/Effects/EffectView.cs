/*
 * Base for timed effects: PlayEffect shows the view and attaches a timer that hides it after the
 * duration each subclass returns.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;

namespace Hotfix.Game.Objects.Effects
{
    public abstract class EffectView :GameObjectView
    {
        public void PlayEffect()
        {
            SetActive(true);
            AttachTimer(GetEffectDuration(), delegate
            {
                SetActive(false);
            }, null, false, false);
        }

        protected abstract float GetEffectDuration();
    }
}
