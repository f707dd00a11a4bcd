/*
 * Shared base for handlers that open a TView top view. Derived classes decide when to call
 * CreateTopViewAndWait, which opens the view, optionally passing the trigger as its parameter, and
 * then awaits its recycling.
 */
using System.Threading;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView
{
    public abstract class UTHCreateTopView<TView> : UTHAsynchronisation
        where TView : class, IView
    {
        /// <summary>
        /// Fixed at construction; true makes CreateTopViewAndWait pass the trigger to
        /// View.CreateTopView.
        /// </summary>
        private readonly bool _passTrigger;

        protected UTHCreateTopView(bool passTriggerAsViewParams = false,
            TriggerPriorityDef priority = TriggerPriorityDef.Normal) : base(priority)
        {
            _passTrigger = passTriggerAsViewParams;
        }

        protected async Cysharp.Threading.Tasks.UniTask CreateTopViewAndWait(IUniversalTrigger trigger,
            CancellationToken cancellationToken)
        {
            IView topView;
            if (!_passTrigger)
            {
                topView = await View.CreateTopView<TView>(cancellationToken);
            }
            else
            {
                topView = await View.CreateTopView<TView>(cancellationToken, trigger);
            }

            // A null view means none was opened, so the method returns at once instead of waiting.
            if (topView != null)
            {
                await topView.WaitForRecycle(cancellationToken);
            }
        }

        public override string ToString()
        {
            return $"[UTHCreateTopViewAndWait<{typeof(TView).Name}>]";
        }
    }
}
