/*
 * Collects the fields or methods of a type and its base classes, down to a given number of class
 * levels. Each array is cached in a static dictionary keyed by type name, binding flags and depth.
 * Each level is read with DeclaredOnly added, so a member comes from the class that declares it
 * and is not repeated at lower levels. EventListener uses GetMethodsEx to find handler methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Constant;
using vFrame.Core.Loggers;


namespace Hotfix.Engine.Base.Extensions.Member
{
    public static class MemberExtension
    {
        private static readonly Dictionary<string, FieldInfo[]> FieldsCache = new Dictionary<string, FieldInfo[]>();

        private static readonly Dictionary<string, MethodInfo[]> MethodsCache = new Dictionary<string, MethodInfo[]>();


        private const string RemovableToken = "Hotfix.Game.";

        public static FieldInfo[] GetFieldsEx(this Type sourceType, BindingFlags bindingFlags, int depth)
        {
            return __GetFieldsWithCache(sourceType, bindingFlags, depth);
        }

        public static MethodInfo[] GetMethodsEx(this Type sourceType, BindingFlags bindingFlags, int depth)
        {
            return __GetMethodsWithCache(sourceType, bindingFlags, depth);
        }

        private static FieldInfo[] __GetFieldsWithCache(this Type sourceType, BindingFlags bindingFlags, int depth)
        {
            var key = __BuildKey(sourceType, null, bindingFlags, depth);
            if (FieldsCache.TryGetValue(key, out var info))
            {
                return info;
            }

            Logger.Debug(LogTagDef.Game, "__GetFieldsWithCache Cache miss {0}", key);

            var type = sourceType;

            var infos = new List<FieldInfo>();
            bindingFlags |= BindingFlags.DeclaredOnly;

            // Example: for class Hero : Unit, depth 2 gives Hero's members and then Unit's. A
            // depth of 0 or less gives an empty array, which is cached as well.
            while (depth > 0 && type != null)
            {
                var fields = type.GetFields(bindingFlags);
                infos.AddRange(fields);
                type = type.BaseType;
                depth--;
            }

            var values = infos.ToArray();
            FieldsCache[key] = values;
            // On a miss the caller gets a copy, but later hits return the stored array itself.
            return infos.ToArray();
        }

        private static MethodInfo[] __GetMethodsWithCache(Type sourceType, BindingFlags bindingFlags, int depth)
        {
            var key = __BuildKey(sourceType, null, bindingFlags, depth);
            if (MethodsCache.TryGetValue(key, out var info))
            {
                return info;
            }

            Logger.Debug(LogTagDef.Game, "__GetMethodsWithCache Cache miss {0}", key);

            var type = sourceType;

            var infos = new List<MethodInfo>();
            bindingFlags |= BindingFlags.DeclaredOnly;

            while (depth > 0 && type != null)
            {
                var methods = type.GetMethods(bindingFlags);
                infos.AddRange(methods);
                type = type.BaseType;
                depth--;
            }

            var values = infos.ToArray();
            MethodsCache[key] = values;
            // Hits and misses both return the stored array, so changing it changes what later
            // callers see.
            return values;
        }

        /// <summary>
        /// memberName is always null from the callers here. Example: Hotfix.Game.Battle.Hero with
        /// DeclaredOnly, Instance and Public (2 + 4 + 16 = 22) and depth 3 gives
        /// "Battle.Hero.22.3". The key uses the flags as passed, before DeclaredOnly is added.
        /// </summary>
        private static string __BuildKey(Type type, string memberName, BindingFlags bindingFlags, int depth)
        {
            var key = string.IsNullOrEmpty(memberName)
                ? $"{type.FullName}.{(int)bindingFlags}.{depth}"
                : $"{type.FullName}.{memberName}.{(int)bindingFlags}.{depth}";
            return key.Replace(RemovableToken, "");
        }
    }
}
