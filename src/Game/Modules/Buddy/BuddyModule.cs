/*
 * Declares a module type that adds nothing to its ModuleBase base.
 */
using Hotfix.Engine.Module;

namespace Hotfix.Game.Modules.Buddy
{
    public class BuddyModule : ModuleBase
    {
    }
}
