using Hotfix.Common.Constant;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Engine.UI.Attributes
{
    public class SubViewAttribute : BindingAttribute
    {
        /// <summary>
        /// Like a GameObject binding, but binds a nested view and may pass a context object on to
        /// it.
        /// </summary>
        public SubViewAttribute(string path, uint rangeMin = 0, uint rangeMax = 0, bool absolute = false, object context = null)
            : base(path, rangeMin, rangeMax, ViewDef.ComponentType.SubView, absolute, context)
        {
        }
    }
}
