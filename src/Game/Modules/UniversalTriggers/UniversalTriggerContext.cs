/*
 * Struct that groups a trigger type definition, its argument object and a handler so they can be
 * passed together.
 */
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;

namespace Hotfix.Game.Modules.UniversalTriggers;

public struct UniversalTriggerContext
{
    public TriggerTypeDef TriggerType;

    public Args.UniversalTriggerArgs TriggerArgs;

    public UniversalTriggerHandler Handler;
}
