/*
 * Holds one reflection flag set selecting public and non-public instance members declared on the
 * type itself, excluding inherited ones.
 */
using System;
using System.Reflection;

namespace Hotfix.Engine.Base.Extensions.UnityEngine
{
    public static class ComponentExtension
    {
        private const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public |
                                       BindingFlags.NonPublic;

    }
}
