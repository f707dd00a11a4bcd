/*
 * Wraps Timer.Register with integer handles kept in a static dictionary, so callers can later
 * cancel a delayed or repeating call through RemoveTimer. Handles come from an incrementing
 * counter.
 */
using System.Collections.Generic;
using Hotfix.Engine.Base.Timer;

namespace Hotfix.Common.Utils
{
    public static class TimerUtils
    {
        private static int _id = 0;
        private static readonly Dictionary<int, Timer> Timers = new Dictionary<int, Timer>();
        
        /// <summary>
        /// 延迟调用操作
        /// </summary>
        /// <param name="duration">延迟秒数</param>
        /// <param name="action">时间到达时，触发委托</param>
        public static int DelayCall(float duration, System.Action action)
        {
            var id = _id++;
            var timer = Timer.Register( duration, () =>
            {
                // A one-shot timer drops its own handle before running the action, so a later
                // RemoveTimer finds nothing to cancel.
                Timers.Remove(id);
                action?.Invoke();
            });
            Timers[id] = timer;
            return id;
        }

        /// <summary>
        /// 循环调用操作
        /// </summary>
        /// <param name="interval">时间间隔，以秒为单位</param>
        /// <param name="action">时间到达时，触发委托</param>
        /// <param name="immediately">是否立即触发执行</param>
        public static int LoopCall(float interval, System.Action action, bool immediately = false)
        {
            if (immediately && action != null)
            {
                action();
            }
            var id = _id++;
            // Repeating timers are not removed from the dictionary when they fire; their handle
            // stays until RemoveTimer.
            var timer = Timer.Register(interval, action, null, true);
            Timers[id] = timer;
            return id;
        }
        
        public static void RemoveTimer(int handle)
        {
            // An unknown or already finished handle is ignored.
            if (Timers.TryGetValue(handle, out var timer))
            {
                timer?.Cancel();
            }
            Timers.Remove(handle);
        }
    }
}
