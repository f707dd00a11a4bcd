/*
 * Declares a context class that has no members of its own.
 */
namespace Hotfix.Engine.Entity.Entities
{
    public class PlayerEntityContext
    {
    }
}
