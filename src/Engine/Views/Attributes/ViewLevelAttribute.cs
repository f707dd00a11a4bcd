/*
 * Assigns a view class its ViewDef.ViewLevel, required by the constructor and read back through
 * GetViewLevel; AudioGroup, for one, is marked TopView.
 */
using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ViewLevelAttribute : Attribute
    {
        private readonly ViewDef.ViewLevel _viewLevel;

        public ViewLevelAttribute(ViewDef.ViewLevel viewLevel)
        {
            _viewLevel = viewLevel;
        }

        public ViewDef.ViewLevel GetViewLevel()
        {
            return _viewLevel;
        }
    }
}
