/*
 * Handles a trigger by first waiting, through UTHNonOverlayableCtrl, until no UI is in the
 * in-layer, then creating the TView top view and waiting until it is recycled, so the handler's
 * task spans both waits.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView
{
    public class UTHCreateNonOverlayableTopView<TView>
        : UTHCreateTopView<TView>
        where TView : class, IView
    {
        private UTHNonOverlayableCtrl _nonOverlayableCtrl;

        public UTHCreateNonOverlayableTopView(bool passTriggerAsViewParams = false, TriggerPriorityDef priority = TriggerPriorityDef.Normal)
            : base(passTriggerAsViewParams, priority)
        {
        }

        protected override async UniTask OnInvoke(IUniversalTrigger trigger, CancellationToken token)
        {
            _nonOverlayableCtrl = new UTHNonOverlayableCtrl(token);
            // Completes at once if the in-layer UI count is already zero; cancelling token cancels
            // this wait, and the view is then never created.
            await _nonOverlayableCtrl.WaitUntilAvailable();
            await CreateTopViewAndWait(trigger, token);
        }

        public override string ToString()
        {
            return $"[{nameof(UTHCreateNonOverlayableTopView<TView>)}<{typeof(TView).Name}>]";
        }
    }
}
