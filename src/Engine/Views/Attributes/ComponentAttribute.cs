using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.Views.Attributes
{
    /// <summary>
    /// Binds a field to a component found at the path, or to a range of them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ComponentAttribute : BindingAttribute
    {
        public ComponentAttribute(string path, uint rangeMin = 0, uint rangeMax = 0, bool absolute = false) : base(path,
            rangeMin, rangeMax, ViewDef.ComponentType.Component, absolute)
        {
        }
    }
}
