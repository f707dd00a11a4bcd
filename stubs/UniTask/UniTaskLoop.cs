// Replacement for UniTask: the frame driver. Pending waits are polled once a frame from
// EngineLoop.OnFrame on the main thread; a wait added during a frame's run is first polled the next frame.
// A fresh start of the loop (EngineLoop.Init resets Time.frameCount) drops the waits of the run before.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskLoop
    {
        private static readonly object Gate = new object();
        private static readonly List<Func<bool>> Added = new List<Func<bool>>();
        private static readonly List<Func<bool>> Running = new List<Func<bool>>();
        private static bool _hooked;
        private static int _lastFrame;

        /// <summary>Adds a poll that returns true once it is finished.</summary>
        public static void Add(Func<bool> poll)
        {
            lock (Gate)
            {
                DropIfRestarted();
                Added.Add(poll);
                if (!_hooked)
                {
                    _hooked = true;
                    EngineLoop.OnFrame += Run;
                }
            }
        }

        private static void Run()
        {
            lock (Gate)
            {
                DropIfRestarted();
                Running.AddRange(Added);
                Added.Clear();
            }
            var kept = 0;
            for (var i = 0; i < Running.Count; i++)
            {
                var poll = Running[i];
                bool done;
                try
                {
                    done = poll();
                }
                catch (Exception e)
                {
                    UniTaskExtensions.Report(e);
                    done = true;
                }
                if (!done)
                {
                    Running[kept++] = poll;
                }
            }
            Running.RemoveRange(kept, Running.Count - kept);
        }

        private static void DropIfRestarted()
        {
            if (Time.frameCount < _lastFrame)
            {
                Added.Clear();
                Running.Clear();
            }
            _lastFrame = Time.frameCount;
        }
    }
}
