/*
 * Binds a view method to the item-enabled event of the UIPoolableLayoutGroup on the target
 * transform; on each event the method is called by reflection with the item's RectTransform and
 * index.
 */
using System.Collections.Generic;
using System.Reflection;
using Game.Constant;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.UI.Layout.Poolable;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.Views.Components
{
    public class ItemEnabledBinding : EventBinding
    {
        protected override bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, Transform transform)
        {
            var methodParameters = methodInfo.GetParameters();
            var layoutGroup = transform.GetComponent<UIPoolableLayoutGroup>();
            // All listeners are removed first, so binding again replaces the handler instead of
            // adding a second; listeners added elsewhere are dropped as well.
            layoutGroup.onItemEnabled.RemoveAllListeners();
            layoutGroup.onItemEnabled.AddListener((rectTransform, index) =>
            {
                // The method must accept these two arguments in this order, or Invoke throws.
                methodInfo.Invoke(view, new object[] { rectTransform, index });
            });

            Logger.Debug(LogTagDef.UI, "ItemEnabledBinding OnSingleBinding path:{0} event type:{1}", attr.GetPath(),
                         attr.GetEventType());
            return true;
        }

        protected override bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr,
                                              IList<Transform> transforms)
        {
            throw new System.NotImplementedException();
        }
    }
}
