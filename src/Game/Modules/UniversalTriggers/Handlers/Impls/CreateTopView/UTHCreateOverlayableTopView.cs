/*
 * Handles a trigger by creating the TView top view at once, with no check of other open UI, and
 * completing only when that view is recycled.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView
{
    public class UTHCreateOverlayableTopView<TView>
        : UTHCreateTopView<TView>
        where TView : class, IView
    {
        public UTHCreateOverlayableTopView(bool passTriggerAsViewParams = false, TriggerPriorityDef priority = TriggerPriorityDef.Normal)
            : base(passTriggerAsViewParams, priority)
        {
        }

        protected override async UniTask OnInvoke(IUniversalTrigger trigger, CancellationToken token)
        {
            // The passTriggerAsViewParams flag given to the constructor decides whether the
            // trigger is handed to the view.
            await CreateTopViewAndWait(trigger, token);
        }

        public override string ToString()
        {
            return $"[{nameof(UTHCreateOverlayableTopView<TView>)}<{typeof(TView).Name}>]";
        }
    }
}
