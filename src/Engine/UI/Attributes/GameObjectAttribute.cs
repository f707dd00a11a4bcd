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
        public GameObjectAttribute(string path, uint rangeMin = 0, uint rangeMax = 0, bool absolute = false)
            : base(path, rangeMin, rangeMax, ViewDef.ComponentType.GameObject, absolute, null)
        {
        }
    }
}
