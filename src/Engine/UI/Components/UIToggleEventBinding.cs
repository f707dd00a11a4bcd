/*
 * Binds the value-changed event of UIToggle components, reached through the Toggle type by a cast,
 * to a view method found by reflection, either for one toggle or for a range of them.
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
    public class UIToggleEventBinding : EventBinding
    {
        protected override bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, Transform transform)
        {
            var parameters = methodInfo.GetParameters();
            var toggle = (Toggle) transform.GetComponent<UIToggle>();
            // Existing listeners are removed first so that repeated binding does not stack
            // handlers, which also drops any other onValueChanged listener on the toggle. The
            // transform must carry a UIToggle, or this call fails on a null component.
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener(isOn =>
            {
                methodInfo.Invoke(view, new object[] {isOn});
            });

            Logger.Debug(LogTagDef.UI, "UIToggleEventBinding OnSingleBinding path:{0} event type:{1}", attr.GetPath(), attr.GetEventType());
            return true;
        }

        protected override bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, IList<Transform> transforms)
        {
            var parameters = methodInfo.GetParameters();
            for (var i = 0; i < transforms.Count; ++i)
            {
                // The copy gives each closure its own index. The method receives (index, isOn),
                // where index is the position in transforms starting at 0.
                var index = i;
                var toggle = (Toggle) transforms[i].GetComponent<UIToggle>();
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(isOn =>
                {
                    methodInfo.Invoke(view, new object[] {index, isOn});
                });

                Logger.Debug(LogTagDef.UI, "UIToggleEventBinding OnRangBinding path:{0} event type:{1} index:{2}", attr.GetPath(), attr.GetEventType(), index);
            }

            return true;
        }
    }
}
