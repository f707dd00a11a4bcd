/*
 * Binds view fields to subviews activated over the transforms at the attribute's path. Binding
 * rejects null arguments and then picks single or range binding: a single field gets one subview
 * of its own type, while a list or dictionary field gets one subview per matched transform.
 * Subviews are activated one at a time, and the field is set only once all of them are active.
 */
using System;
using System.Collections;
using System.Reflection;
using vFrame.Core.Loggers;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.Views.Components
{
    public class SubViewBinding : IBinding
    {
        public async UniTask<bool> Binding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            if (view == null || field == null || attribute == null)
            {
                return false;
            }

            // UsingRangeBinding picks the branch, the same test GameObjectBinding uses.
            return attribute.UsingRangeBinding()
                ? await RangeBinding(view, field, attribute)
                : await SingleBinding(view, field, attribute);
        }

        private static async UniTask<bool> SingleBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transform = BindingHelp.GetTransform(view, attribute);
            // The field's declared type is the subview type that is activated over the transform.
            var subView = await view.ActivateSubViewByTransform(field.FieldType, transform);
            field.SetValue(view, subView);

            Logger.Debug(LogTagDef.View, "SubViewBinding SingleBinding path:{0}", attribute.GetPath());
            return true;
        }

        private static async UniTask<bool> ListRangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);

            // The element type is the first generic argument, so the field must be a generic list
            // such as List<T>.
            var genericTypes = field.FieldType.GenericTypeArguments;
            var result = Activator.CreateInstance(field.FieldType) as IList;
            for (var i = 0; i < transforms.Count; i++)
            {
                // Each activation is awaited before the next, so subviews activate in transform
                // order.
                var subView = await view.ActivateSubViewByTransform(genericTypes[0], transforms[i]);
                result.Add(subView);
            }

            // Assigned only after every subview is active; if an activation throws, the field
            // keeps its previous value.
            field.SetValue(view, result);
            Logger.Debug(LogTagDef.View, "SubViewBinding ListRangeBinding path:{0}", attribute.GetPath());
            return true;
        }

        private static async UniTask<bool> DictionaryRangeBinding(IView view, FieldInfo field,
                                                                  BindingAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);

            // The value type is the second generic argument, e.g. Dictionary<string, T> activates
            // T; keys are transform names, and a duplicate name makes Add throw.
            var genericTypes = field.FieldType.GenericTypeArguments;
            var result = Activator.CreateInstance(field.FieldType) as IDictionary;
            for (var i = 0; i < transforms.Count; i++)
            {
                var subView = await view.ActivateSubViewByTransform(genericTypes[1], transforms[i]);
                result.Add(transforms[i].name, subView);
            }

            field.SetValue(view, result);

            Logger.Debug(LogTagDef.View, "SubViewBinding DictionaryRangeBinding path:{0}", attribute.GetPath());
            return true;
        }

        private static async UniTask<bool> RangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            // Same order as GameObjectBinding: list, then dictionary; any other field type is
            // logged and the binding fails.
            if (typeof(IList).IsAssignableFrom(field.FieldType))
            {
                return await ListRangeBinding(view, field, attribute);
            }
            else if (typeof(IDictionary).IsAssignableFrom(field.FieldType))
            {
                return await DictionaryRangeBinding(view, field, attribute);
            }
            else
            {
                Logger.Error(LogTagDef.View, "SubView RangeBinding field error, FieldType:{0}", field.FieldType);
                return false;
            }
        }
    }
}
