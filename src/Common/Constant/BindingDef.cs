/*
 * Two lookup tables pick a handler object by kind: each view component type maps to an IBinding,
 * and each view event type maps to an IEventBinding. Every handler is created once, when the class
 * is initialized, and that same instance is returned on every lookup. Any state a handler keeps is
 * therefore shared by all views that use it.
 */
using System.Collections.Generic;
using Hotfix.Engine.UI.Components;
using Hotfix.Engine.Views.Components;

namespace Hotfix.Common.Constant
{
    public static class BindingDef
    {
        /// <summary>
        /// Only SubView, GameObject and Component have handlers. A component type without an entry
        /// throws KeyNotFoundException when read through the indexer.
        /// </summary>
        public static readonly Dictionary<ViewDef.ComponentType, IBinding> ComponentBindingHandles =
            new Dictionary<ViewDef.ComponentType, IBinding>
            {
                {ViewDef.ComponentType.SubView, new SubViewBinding()},
                {ViewDef.ComponentType.GameObject, new GameObjectBinding()},
                {ViewDef.ComponentType.Component, new ComponentBinding()},
            };

        public static readonly Dictionary<ViewDef.ViewEventType, IEventBinding> EventBindingHandles =
            new Dictionary<ViewDef.ViewEventType, IEventBinding>
            {
                {ViewDef.ViewEventType.ButtonClick, new UIButtonEventBinding()},
                {ViewDef.ViewEventType.LayoutItemEnabled, new ItemEnabledBinding()},
                {ViewDef.ViewEventType.LayoutItemDisabled, new ItemDisabledBinding()},
                {ViewDef.ViewEventType.ToggleValueChange, new UIToggleEventBinding()},
                {ViewDef.ViewEventType.ScrollValueChange, new UIScrollRectEventBinging()},
                {ViewDef.ViewEventType.ButtonSelectedChange, new UIButtonGroupEventBinding()},
                { ViewDef.ViewEventType.InputFieldEndEdit, new UIInputFieldEventBinding() },
            };
    }
}
