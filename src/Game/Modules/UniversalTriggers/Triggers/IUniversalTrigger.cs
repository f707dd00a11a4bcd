/*
 * Contract for a disposable trigger that exposes its result and arguments, either as base types or
 * as a requested subtype.
 */
using System;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Results;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers;

public interface IUniversalTrigger : IDisposable
{
    UniversalTriggerResult GetResult();

    T GetResult<T>() where T : UniversalTriggerResult;

    UniversalTriggerArgs GetArgs();

    T GetArgs<T>() where T : UniversalTriggerArgs;
}
