/*
 * Binds UIButtonGroup selection changes to view methods found by reflection, removing earlier
 * listeners first so that rebinding replaces them. The single form passes the selected index, and
 * the range form also passes the group's position in the transform list.
 */
using System.Collections.Generic;
using System.Reflection;
using Game.Constant;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.UI.Components
{
    public class UIButtonGroupEventBinding : EventBinding
    {
        protected override bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, Transform transform)
        {
            _ = methodInfo.GetParameters();
            var self = transform.GetComponent<UIButtonGroup>();
            self.onSelectedChanged.RemoveAllListeners();
            self.onSelectedChanged.AddListener(selectedIndex =>
            {
                // The bound method must take exactly one argument matching the selected index,
                // since MethodInfo.Invoke throws when the argument count does not match.
                methodInfo.Invoke(view, new object[]{selectedIndex});
            });
            Logger.Debug(LogTagDef.UI, "UIButtonGroupEventBinding OnSingleBinding path:{0} event type:{1}", attr.GetPath(), attr.GetEventType());
            return true;
        }

        protected override bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, IList<Transform> transforms)
        {
            _ = methodInfo.GetParameters();
            for (var i = 0; i < transforms.Count; i++)
            {
                // Copied per iteration so each listener keeps its own group position rather than
                // the loop variable's final value.
                var index = i;
                var self = transforms[i].GetComponent<UIButtonGroup>();
                self.onSelectedChanged.RemoveAllListeners();
                self.onSelectedChanged.AddListener(selectedIndex =>
                {
                    // For example, when the third group in the list changes its selection to 1,
                    // the method is called with (2, 1).
                    methodInfo.Invoke(view, new object[]{index, selectedIndex});
                });
                Logger.Debug(LogTagDef.UI, "UIButtonGroupEventBinding OnRangBinding path:{0} event type:{1} index:{2}", attr.GetPath(), attr.GetEventType(), index);
            }

            return true;
        }
    }
}
