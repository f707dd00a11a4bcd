/*
 * Binds the value-changed event of UIScrollRect components to a view method found by reflection,
 * either for one component or for a range of them.
 */
using System.Collections.Generic;
using System.Reflection;
using Game.Constant;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.UI.Components
{
    public class UIScrollRectEventBinging : EventBinding
    {
        protected override bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, Transform transform)
        {
            var parameters = methodInfo.GetParameters();
            var scrollRect = transform.GetComponent<UIScrollRect>();
            // Existing listeners are removed first so that repeated binding does not stack
            // handlers, which also drops any other onValueChanged listener on the scroll rect. The
            // transform must carry a UIScrollRect, or this call fails on a null component.
            scrollRect.onValueChanged.RemoveAllListeners();
            scrollRect.onValueChanged.AddListener(value =>
            {
                methodInfo.Invoke(view, new object[] {value});
            });

            Logger.Debug(LogTagDef.UI, "UIScrollRectEventBinging OnSingleBinding path:{0} event type:{1}", attr.GetPath(), attr.GetEventType());
            return true;
        }

        protected override bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, IList<Transform> transforms)
        {
            var parameters = methodInfo.GetParameters();
            for (var i = 0; i < transforms.Count; ++i)
            {
                // The copy gives each closure its own index. The method receives (index, value),
                // where index is the position in transforms starting at 0, not the attribute's
                // range start.
                var index = i;
                var scrollRect = transforms[i].GetComponent<UIScrollRect>();
                scrollRect.onValueChanged.RemoveAllListeners();
                scrollRect.onValueChanged.AddListener(value =>
                {
                    methodInfo.Invoke(view, new object[] {index, value});
                });

                Logger.Debug(LogTagDef.UI, "UIScrollRectEventBinging OnRangBinding path:{0} event type:{1} index:{2}", attr.GetPath(), attr.GetEventType(), index);
            }

            return true;
        }
    }
}
