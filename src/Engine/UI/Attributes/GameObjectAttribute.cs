using Hotfix.Common.Constant;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Engine.UI.Attributes
{
    public class GameObjectAttribute : BindingAttribute
    {
        /// <summary>
        /// Range bounds default to 0 and 0; the attribute always binds as a GameObject with no
        /// context.
        /// </summary>
        public GameObjectAttribute(string path = "/", uint rangeMin = 0, uint rangeMax = 0, bool absolute = false)
            : base(path, rangeMin, rangeMax, ViewDef.ComponentType.GameObject, absolute, null)
        {
        }

        /// <summary>
        /// A range written by its first and last index, e.g. ("Page${range}", startIndex: 1,
        /// endIndex: 3) binds Page1, Page2 and Page3.
        /// </summary>
        public GameObjectAttribute(string path, int startIndex, int endIndex)
            : this(path, (uint)startIndex, (uint)endIndex)
        {
        }
    }
}
