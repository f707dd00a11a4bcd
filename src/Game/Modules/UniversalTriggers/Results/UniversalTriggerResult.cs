/*
 * Empty base class that every result type here derives from.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results
{
    public class UniversalTriggerResult
    {
    }
}
