/*
 * Contract for handlers that take an event, report a priority and clone themselves.
 */
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers;

public interface IUniversalTriggerEventHandler
{
    bool HandleEvent(IEvent e);

    Hotfix.Common.Constant.TriggerPriorityDef GetPriority();

    IUniversalTriggerEventHandler Clone();
}
