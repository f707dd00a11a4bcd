/*
 * Binding contract for one view field and its BindingAttribute, completed asynchronously with a
 * bool result.
 */
using System.Reflection;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Engine.Views.Components
{
    public interface IBinding
    {
        UniTask<bool> Binding(IView view, FieldInfo field, BindingAttribute attribute);
    }

}
