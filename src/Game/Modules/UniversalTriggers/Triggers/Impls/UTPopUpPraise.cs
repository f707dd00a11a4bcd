/*
 * Reports each request to show the praise dialog as a match, carrying the praise id from the
 * event, with no argument filtering.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 弹出好评弹窗
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.PopUpPraise)]
    public class UTPopUpPraise : UniversalTrigger<UniversalTriggerArgs, UTRPopUpPraise>
    {
        public UTPopUpPraise(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Subscribes only to PopUpPraiseDialog.
            yield return EventIdDef.PopUpPraiseDialog;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRPopUpPraise result)
        {
            var eventContext = e.GetContext();
            // This is an unboxing cast, so the context must be a boxed int. A null context throws
            // NullReferenceException, and another type throws InvalidCastException.
            var praiseId = (int) eventContext;
            result = new UTRPopUpPraise()
            {
                PraiseId = praiseId
            };
            return true;
        }
    }
}
