/*
 * Base class for wiring a view's method to events on components located through a
 * ComponentEventAttribute. It validates its inputs, resolves either one transform or a range of
 * transforms through BindingHelp, and hands them to the subclass hooks. The hook's return value
 * becomes the binding result, which is reported synchronously as a bool.
 */
using System.Collections.Generic;
using System.Reflection;
using Hotfix.Engine.Views.Attributes;
using UnityEngine.Events;

namespace Hotfix.Engine.Views.Components
{
    public abstract class EventBinding : IEventBinding
    {
        public bool Binding(IView view, MethodInfo methodInfo, ComponentEventAttribute attribute)
        {
            if (view == null || methodInfo == null || attribute == null)
            {
                return false;
            }

            // The attribute's range flag alone picks which hook runs.
            return attribute.UsingRangeBinding()
                ? RangeEventBinding(view, methodInfo, attribute)
                : SingleEventBinding(view, methodInfo, attribute);
        }

        /// <summary>
        /// Receives the transform exactly as resolved; the base passes it on without checking for
        /// null.
        /// </summary>
        protected abstract bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, UnityEngine.Transform transform);
        /// <summary>
        /// Receives the whole range at once, in index order from the attribute's minimum to its
        /// maximum.
        /// </summary>
        protected abstract bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, IList<UnityEngine.Transform> transforms);

        private bool SingleEventBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attribute)
        {
            var transform = BindingHelp.GetTransform(view, attribute);
            return OnSingleBinding(view, methodInfo, attribute, transform);
        }

        private bool RangeEventBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);
            return OnRangBinding(view, methodInfo, attribute, transforms);
        }
    }
}
