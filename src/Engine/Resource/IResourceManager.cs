using Hotfix.Engine.Manager;

namespace Hotfix.Engine.Resource
{
    /// <summary>
    /// The client manager that owns resource loading; HotfixApp hands it out.
    /// </summary>
    public interface IResourceManager : IClientManager
    {
    }
}
