/*
 * Resolves the transforms a binding attribute points at by asking the view to look up the
 * attribute's path. The range form substitutes each integer from the attribute's minimum to its
 * maximum into the path's ${range} placeholder and collects one lookup per index.
 */
using System.Collections.Generic;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Engine.Views.Components
{
    public static class BindingHelp
    {
        public static Transform GetTransform(IView view, BindingAttribute attribute)
        {
            var path = attribute.GetPath();
            var absolutePath = attribute.GetIsAbsolutePath();
            return view.TransformFind(path, absolutePath);
        }
        
        public static IList<Transform> GetTransforms(IView view, BindingAttribute attribute)
        {
            var path = attribute.GetPath();
            var absolutePath = attribute.GetIsAbsolutePath();
            var rangeMin = attribute.GetRangeMin();
            var rangeMax = attribute.GetRangeMax();

            var transforms = new List<Transform>();
            // Both bounds are inclusive: min 1, max 3 and path "Item${range}" look up Item1, Item2
            // and Item3. If min is greater than max, the list comes back empty.
            for (var index = rangeMin; index <= rangeMax; index++)
            {
                var itemPath = path.Replace("${range}", index.ToString());
                // Whatever the lookup returns, null included, is added, so list positions stay
                // aligned with range indices.
                var childTransform = view.TransformFind(itemPath, absolutePath);
                transforms.Add(childTransform);
            }

            return transforms;
        }
    }
}
