// Replacement for vFrame's DeepCopy extension (vFrame.Core.Extensions): copies an object graph field
// by field. Strings, types, delegates and engine objects are shared, not copied; cycles are kept.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace vFrame.Core.Extensions
{
    public static class ObjectExtensions
    {
        private static readonly MethodInfo CloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static T DeepCopy<T>(this T obj)
        {
            return (T) Copy(obj, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object Copy(object obj, Dictionary<object, object> copies)
        {
            if (obj == null)
            {
                return null;
            }

            var type = obj.GetType();
            if (IsShared(type))
            {
                return obj;
            }

            if (!type.IsValueType && copies.TryGetValue(obj, out var done))
            {
                return done;
            }

            var copy = CloneMethod.Invoke(obj, null);
            if (!type.IsValueType)
            {
                copies.Add(obj, copy);
            }

            if (type.IsArray)
            {
                if (!IsShared(type.GetElementType()))
                {
                    var array = (Array) copy;
                    var indices = new int[array.Rank];
                    for (var i = 0; i < array.Length; i++)
                    {
                        var rest = i;
                        for (var d = array.Rank - 1; d >= 0; d--)
                        {
                            var length = array.GetLength(d);
                            indices[d] = array.GetLowerBound(d) + rest % length;
                            rest /= length;
                        }

                        array.SetValue(Copy(array.GetValue(indices), copies), indices);
                    }
                }

                return copy;
            }

            for (var t = type; t != null; t = t.BaseType)
            {
                var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                         BindingFlags.DeclaredOnly);
                foreach (var field in fields)
                {
                    if (IsShared(field.FieldType))
                    {
                        continue;
                    }

                    field.SetValue(copy, Copy(field.GetValue(obj), copies));
                }
            }

            return copy;
        }

        private static bool IsShared(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof(string) ||
                   type == typeof(decimal) || typeof(Type).IsAssignableFrom(type) ||
                   typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type) ||
                   typeof(global::UnityEngine.Object).IsAssignableFrom(type) ||
                   type.IsDefined(typeof(IsByRefLikeAttribute), false);
        }
    }
}
