/*
 * Finds attributes of a type or of a member and caches the answer in static dictionaries, so
 * reflection runs once per key. The key is built from the type's full name, the member's name and
 * the attribute type's simple name. The single-attribute and list forms use separate caches.
 * Misses are logged at debug level, and empty results are cached too, as an empty list or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Constant;
using vFrame.Core.Loggers;

namespace Hotfix.Engine.Base.Extensions.Attribute
{
    public static class CustomAttributeExtensions
    {
        /// <summary>
        /// Holds single-attribute results by key. A null value means no such attribute was found.
        /// </summary>
        private static readonly Dictionary<string, System.Attribute> Cache =
            new Dictionary<string, System.Attribute>();

        private static readonly Dictionary<string, object> MultCache = new Dictionary<string, object>();


        /// <summary>
        /// Stripped from every key wherever it occurs.
        /// </summary>
        private const string RemovableToken = "Hotfix.Game.";

        public static TAttribute GetCustomAttributeEx<TAttribute>(this Type sourceType, bool inherit)
            where TAttribute : System.Attribute =>
            __GetAttributeWithCache<TAttribute>(sourceType, sourceType, inherit);

        public static TAttribute GetCustomAttributeEx<TAttribute>(this Type sourceType, MemberInfo member, bool inherit)
            where TAttribute : System.Attribute =>
            __GetAttributeWithCache<TAttribute>(sourceType, member, inherit);

        /// <summary>
        /// A Type is passed as its own member, so its simple name becomes the member part of the
        /// key.
        /// </summary>
        public static IList<TAttribute> GetCustomAttributesEx<TAttribute>(this Type sourceType, bool inherit)
            where TAttribute : System.Attribute =>
            __GetAttributesWithCache<TAttribute>(sourceType, sourceType, inherit);

        public static IList<TAttribute> GetCustomAttributesEx<TAttribute>(this Type sourceType, MemberInfo member,
            bool inherit)
            where TAttribute : System.Attribute =>
            __GetAttributesWithCache<TAttribute>(sourceType, member, inherit);


        /// <summary>
        /// The inherit flag is not part of the key, so the first call for a key decides the cached
        /// result whatever later calls pass.
        /// </summary>
        private static IList<TAttribute> __GetAttributesWithCache<TAttribute>(Type sourceType, MemberInfo member,
            bool inherit)
            where TAttribute : System.Attribute
        {
            var key = __BuildKey<TAttribute>(sourceType, member.Name);
            if (MultCache.TryGetValue(key, out var value))
            {
                return value as IList<TAttribute>;
            }

            Logger.Debug(LogTagDef.Game, "__GetAttributesWithCache Cache miss {0}", key);

            var attributes = __GetAttributes<TAttribute>(member, inherit);
            MultCache[key] = attributes;
            return attributes;
        }

        private static TAttribute __GetAttributeWithCache<TAttribute>(Type sourceType, MemberInfo member, bool inherit)
            where TAttribute : System.Attribute
        {
            var key = __BuildKey<TAttribute>(sourceType, member.Name);
            if (Cache.TryGetValue(key, out var value))
            {
                return value as TAttribute;
            }

            Logger.Debug(LogTagDef.Game, "__GetAttributeWithCache Cache miss {0}", key);

            var attribute = __GetAttribute<TAttribute>(member, inherit);
            Cache[key] = attribute;
            return attribute;
        }

        private static IList<TAttribute> __GetAttributes<TAttribute>(MemberInfo member, bool inherit)
            where TAttribute : System.Attribute
        {
            // Reflection returns only attributes of TAttribute or derived from it, so the check
            // below just builds the typed list.
            var objs = member.GetCustomAttributes(typeof(TAttribute), inherit);
            var attributes = new List<TAttribute>();
            foreach (var t in objs)
            {
                if (t is TAttribute attribute)
                {
                    attributes.Add(attribute);
                }
            }

            return attributes;
        }

        /// <summary>
        /// Takes the first attribute in the order reflection returns them.
        /// </summary>
        private static TAttribute __GetAttribute<TAttribute>(MemberInfo member, bool inherit)
            where TAttribute : System.Attribute =>
            __GetAttributes<TAttribute>(member, inherit).FirstOrDefault();


        /// <summary>
        /// Example: type Hotfix.Game.Battle.Hero, member OnHit and attribute EventAttribute give
        /// "Battle.Hero.OnHit.EventAttribute". For the type-only forms on the same type the member
        /// name is "Hero", giving "Battle.Hero.Hero.EventAttribute".
        /// </summary>
        private static string __BuildKey<TAttribute>(Type type, string memberName)
            where TAttribute : System.Attribute
        {
            var attributeName = typeof(TAttribute).Name;

            var key = string.IsNullOrEmpty(memberName)
                ? $"{type.FullName}.{attributeName}"
                : $"{type.FullName}.{memberName}.{attributeName}";
            return key.Replace(RemovableToken, "");
        }
    }
}
