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
        /// <summary>
        /// Without a path, [Component] binds the component on the view's own object ("/").
        /// </summary>
        public ComponentAttribute(string path = "/", uint rangeMin = 0, uint rangeMax = 0, bool absolute = false) : base(path,
            rangeMin, rangeMax, ViewDef.ComponentType.Component, absolute)
        {
        }

        /// <summary>
        /// allowNull: the target may be absent (see Ignore).
        /// </summary>
        public ComponentAttribute(string path, bool allowNull) : this(path)
        {
            Ignore = allowNull;
        }

        /// <summary>
        /// dynamicIntercepted: the target is attached at run time and may be absent when the view
        /// binds (see Ignore).
        /// </summary>
        public ComponentAttribute(string path, bool dynamicIntercepted, bool absolute = false)
            : this(path, 0, 0, absolute)
        {
            Ignore = dynamicIntercepted;
        }
    }
}
