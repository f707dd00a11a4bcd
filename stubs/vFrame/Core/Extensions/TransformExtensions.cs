// Replacement for vFrame's Transform extensions (vFrame.Core.Extensions.UnityEngine).
using System;
using System.Text;

namespace vFrame.Core.Extensions.UnityEngine
{
    public static class TransformExtensions
    {
        /// <summary>
        /// The names from the root down to this transform, joined with '/'.
        /// </summary>
        public static string GetHierarchyPath(this global::UnityEngine.Transform transform)
        {
            if (!transform)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(transform.name);
            for (var parent = transform.parent; parent; parent = parent.parent)
            {
                builder.Insert(0, '/').Insert(0, parent.name);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Calls the action on every T of this transform and of all its descendants, parents first.
        /// </summary>
        public static void TravelSelfAndChildren<T>(this global::UnityEngine.Transform transform, Action<T> action)
            where T : global::UnityEngine.Component
        {
            if (!transform || action == null)
            {
                return;
            }

            foreach (var component in transform.GetComponents<T>())
            {
                action(component);
            }

            for (var i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).TravelSelfAndChildren(action);
            }
        }
    }
}
