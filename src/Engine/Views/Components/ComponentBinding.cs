/*
 * Fills a view's field with components found under transforms named by a binding attribute. The
 * entry point rejects null inputs, then either binds the single component at the attribute's path
 * or, for range attributes, builds a list or dictionary from the component on each transform the
 * range yields. All work runs synchronously, and the result is wrapped in an already-completed
 * task to fit the asynchronous binding interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Views.Attributes;
using vFrame.Core.Loggers;
using UnityEngine;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.Views.Components
{
    public class ComponentBinding : IBinding
    {
        public UniTask<bool> Binding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            if (view == null || field == null || attribute == null)
            {
                return UniTask.FromResult(false);
            }

            // The range form is chosen by the attribute itself, not by the field type; the field
            // type only decides list versus dictionary afterwards.
            return attribute.UsingRangeBinding()
                ? UniTask.FromResult(RangeBinding(view, field, attribute))
                : UniTask.FromResult(SingleBinding(view, field, attribute));
        }

        private static bool SingleBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transform = BindingHelp.GetTransform(view, attribute);
            // A missing transform is accepted only when the attribute's Ignore flag is set, and
            // the field is then left with whatever value it already had.
            if (transform == null && attribute.Ignore)
            {
                return true;
            }

            // The component is fetched by the field's declared type, so the field type alone
            // decides which component is bound.
            var component = transform.GetComponent(field.FieldType);
            field.SetValue(view, component);
            Logger.Debug(LogTagDef.View, "ComponentBinding SingleComponentBinding path:{0} type:{1}", attribute.GetPath(), field.FieldType);
            return true;
        }

        private static bool ListRangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);
            var genericTypeArguments = field.FieldType.GenericTypeArguments;
            // The field's own concrete type is instantiated, which needs a public parameterless
            // constructor. The element type comes from its first generic argument, so a
            // List<Button> field collects Button components.
            var list = (IList)Activator.CreateInstance(field.FieldType);
            for (var i = 0; i < transforms.Count; i++)
            {
                // Components are added in range order, one per transform, so index 0 holds the
                // component found at the range's minimum.
                var shadowItem = transforms[i].GetComponent(genericTypeArguments[0]);
                list.Add(shadowItem);
            }

            field.SetValue(view, list);
            Logger.Debug(LogTagDef.View, "Component ListRangeBinding path:{0} type:{1}", attribute.GetPath(), field.FieldType);
            return true;
        }
        
        private static bool DictionaryRangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            var transforms = BindingHelp.GetTransforms(view, attribute);
            var genericTypeArguments = field.FieldType.GenericTypeArguments;
            // The dictionary is built from the field's concrete type. Values use the second
            // generic argument, as in Dictionary<string, Image>.
            var dict = (IDictionary)Activator.CreateInstance(field.FieldType);
            for (var i = 0; i < transforms.Count; i++)
            {
                var shadowItem = transforms[i].GetComponent(genericTypeArguments[1]);
                // Entries are keyed by each transform's GameObject name, so two transforms with
                // the same name make IDictionary.Add throw.
                dict.Add(transforms[i].name, shadowItem);
            }

            field.SetValue(view, dict);
            Logger.Debug(LogTagDef.View, "Component DictionaryRangeBinding path:{0} type:{1}", attribute.GetPath(), field.FieldType);
            return true;
        }

        private static bool RangeBinding(IView view, FieldInfo field, BindingAttribute attribute)
        {
            // The list check runs first, so a type implementing both IList and IDictionary is
            // bound as a list.
            if (typeof(IList).IsAssignableFrom(field.FieldType))
            {
                return ListRangeBinding(view, field, attribute);
            }

            if (typeof(IDictionary).IsAssignableFrom(field.FieldType))
            {
                return DictionaryRangeBinding(view, field, attribute);
            }

            // Any other field type cannot hold a range, so it is logged and reported as a failed
            // binding.
            Logger.Error(LogTagDef.View, "Component RangeBinding field error, FieldType:{0}", field.FieldType);
            return false;
        }
    }
}
