/*
 * Binds UIButton clicks to view methods found by reflection. A single binding calls a
 * parameterless method after an optional click sound. A range binding calls the method with the
 * button's position in the transform list and plays no sound.
 */
using System.Collections.Generic;
using System.Reflection;
using Game.Constant;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.UI.Components
{
    public class UIButtonEventBinding : EventBinding
    {
        protected override bool OnSingleBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, Transform transform)
        {
            _ = methodInfo.GetParameters();
            // Assumes a UIButton is present on the transform; the listener calls below go through
            // it directly.
            var self = transform.GetComponent<UIButton>();
            var soundCfgId = attr.GetAudioCfgId();

            // Existing click listeners are dropped first, so binding the same button again
            // replaces the handler instead of adding a second call.
            self.onClick.RemoveAllListeners();
            self.onClick.AddListener(() =>
            {
                // A zero or negative audio config id means no sound, and the sound is also skipped
                // when the view is not a View.
                if (soundCfgId > 0)
                {
                    (view as View)?.PlaySoundById(soundCfgId);
                }

                methodInfo.Invoke(view, null);
            });
            Logger.Debug(LogTagDef.UI, "UIButtonEventBinding OnSingleBinding path:{0} event type:{1}", attr.GetPath(), attr.GetEventType());
            return true;
        }

        protected override bool OnRangBinding(IView view, MethodInfo methodInfo, ComponentEventAttribute attr, IList<Transform> transforms)
        {
            _ = methodInfo.GetParameters();
            for (var i = 0; i < transforms.Count; i++)
            {
                // A per-iteration copy is needed because the lambda would otherwise capture the
                // shared loop variable, and every button would report transforms.Count.
                var index = i;
                var self = transforms[i].GetComponent<UIButton>();
                self.onClick.RemoveAllListeners();
                self.onClick.AddListener(() =>
                {
                    methodInfo.Invoke(view, new object[]{index});
                });
                Logger.Debug(LogTagDef.UI, "UIButtonEventBinding OnRangBinding path:{0} event type:{1} index:{2}", attr.GetPath(), attr.GetEventType(), index);
            }

            return true;
        }
    }
}
