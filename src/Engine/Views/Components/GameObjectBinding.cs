/*
 * Binds a view field to GameObjects found at the path of its BindingAttribute. Binding rejects
 * null arguments, then sets one GameObject or, when the attribute has a range, fills a new list or
 * name-keyed dictionary with every matched object. The work is synchronous; results are only
 * wrapped in UniTasks to fit IBinding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using vFrame.Core.Loggers;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.Views.Components
{
    public class GameObjectBinding : IBinding
    {
        public async UniTask<bool> Binding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            if (view == null || field == null || attribute == null)
            {
                return await UniTask.FromResult(false);
            }

            // UsingRangeBinding is true when rangeMax is non-zero and at least rangeMin, e.g. (1,
            // 3) selects a range and the default (0, 0) a single object.
            if (!attribute.UsingRangeBinding())
            {
                return await UniTask.FromResult(SingleBinding(view, field, attribute));
            }

            return await UniTask.FromResult(RangeBinding(view, field, attribute));
        }

        private static bool SingleBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transform = BindingHelp.GetTransform(view, attribute);
            // With Ignore set, a missing target leaves the field unset and still counts as
            // success.
            if (transform == null && attribute.Ignore)
            {
                return true;
            }

            field.SetValue(view, transform.gameObject);

            Logger.Debug(LogTagDef.View, "GameObjectBinding SingleBinding path:{0}", attribute.GetPath());
            return true;
        }

        private static bool ListRangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);
            // The field type is built by Activator, so it needs a public parameterless constructor
            // and must hold GameObject elements.
            var list = Activator.CreateInstance(field.FieldType) as IList<GameObject>;
            foreach (var t in transforms)
            {
                list.Add(t.gameObject);
            }

            field.SetValue(view, list);

            Logger.Debug(LogTagDef.View, "GameObjectBinding ListRangeBinding path:{0}", attribute.GetPath());
            return true;
        }

        private static bool DictionaryRangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);
            var dic = Activator.CreateInstance(field.FieldType) as IDictionary<string, GameObject>;
            foreach (var t in transforms)
            {
                // Keys are object names; for a Dictionary field a duplicate name makes Add throw.
                dic.Add(t.name, t.gameObject);
            }

            field.SetValue(view, dic);

            Logger.Debug(LogTagDef.View, "GameObjectBinding DictionaryRangeBinding path:{0}", attribute.GetPath());
            return true;
        }

        private static bool RangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            // Lists are checked before dictionaries; any other field type is logged and the
            // binding fails.
            if (typeof(IList).IsAssignableFrom(field.FieldType))
            {
                return ListRangeBinding(view, field, attribute);
            }
            else if (typeof(IDictionary).IsAssignableFrom(field.FieldType))
            {
                return DictionaryRangeBinding(view, field, attribute);
            }
            else
            {
                Logger.Error(LogTagDef.View, "Component RangeBinding field error, FieldType:{0}", field.FieldType);
                return false;
            }
        }
    }
}
