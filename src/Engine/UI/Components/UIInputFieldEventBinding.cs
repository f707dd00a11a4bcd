/*
 * Binds the end-of-edit event of UIInputField components to a view method found by reflection,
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
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.UI.Components
{
    public class UIInputFieldEventBinding : EventBinding
    {
        protected override bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, Transform transform)
        {
            var parameters = methodInfo.GetParameters();
            var inputField = transform.GetComponent<UIInputField>();
            // Existing listeners are removed first so that repeated binding does not stack
            // handlers, which also drops any other onEndEdit listener on the field. The transform
            // must carry a UIInputField, or this call fails on a null component.
            inputField.onEndEdit.RemoveAllListeners();
            inputField.onEndEdit.AddListener(content =>
            {
                methodInfo.Invoke(view, new object[] {content});
            });

            Logger.Debug(LogTagDef.UI, "UIInputFieldEventBinding OnSingleBinding path:{0} event type:{1}", attr.GetPath(), attr.GetEventType());
            return true;
        }

        protected override bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, IList<Transform> transforms)
        {
            var parameters = methodInfo.GetParameters();
            for (var i = 0; i < transforms.Count; ++i)
            {
                // The copy gives each closure its own index. The method receives (index, text),
                // where index is the position in transforms starting at 0.
                var index = i;
                var inputField = transforms[i].GetComponent<UIInputField>();
                inputField.onEndEdit.RemoveAllListeners();
                inputField.onEndEdit.AddListener(content =>
                {
                    methodInfo.Invoke(view, new object[] {index, content});
                });

                Logger.Debug(LogTagDef.UI, "UIInputFieldEventBinding OnRangBinding path:{0} event type:{1} index:{2}", attr.GetPath(), attr.GetEventType(), index);
            }

            return true;
        }
    }
}
