/*
 * Cached Type arrays for parameter lists with no argument, one int, or one IEvent.
 */
using System;
using vFrame.Core.Events;

namespace Hotfix.Common.Constant
{
    public static class ParamTypeDef
    {
        public static readonly Type[] ParamsNone = new Type[0];
        public static readonly Type[] ParamsInt = new[] {typeof(int)};
        public static readonly Type[] ParamsIEvent = new[] {typeof(IEvent)};
    }
}
