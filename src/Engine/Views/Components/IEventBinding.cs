/*
 * Event binding for a view method and its ComponentEventAttribute, returning a bool synchronously.
 */
using System.Reflection;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Engine.Views.Components
{
    public interface IEventBinding
    {
        bool Binding(IView view, MethodInfo methodInfo, ComponentEventAttribute attribute);
    }
}
