/*
 * Adds a GameObject extension that calls Timer.Register with the duration, callbacks and flags,
 * passing the GameObject as the last argument.
 */
using UnityEngine;

namespace Hotfix.Engine.Base.Timer
{
    public static class TimerExtensions
    {
        public static Timer AttachTimer(this GameObject behaviour, float duration, System.Action onComplete,
            System.Action<float> onUpdate = null, bool isLooped = false, bool useRealTime = false)
        {
            return Timer.Register(duration, onComplete, onUpdate, isLooped, useRealTime, behaviour);
        }
    }
}
