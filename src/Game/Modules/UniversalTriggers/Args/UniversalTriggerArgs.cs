/*
 * Base trigger argument with no data. Empty is one shared instance, and ToString prints {}.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args
{
    public class UniversalTriggerArgs
    {
        public static readonly UniversalTriggerArgs Empty = new UniversalTriggerArgs();

        public override string ToString() {
            return "{}";
        }
    }
}
