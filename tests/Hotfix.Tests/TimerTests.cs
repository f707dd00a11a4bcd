using Hotfix.Engine.Base.Timer;
using UnityEngine;
using Xunit;
using Timer = Hotfix.Engine.Base.Timer.Timer;

namespace Hotfix.Tests
{
    /// <summary>
    /// The Timer of Hotfix.Engine.Base.Timer on the engine stand-in's loop: it completes after its
    /// duration, repeats when looped until cancelled, and stops with its owner.
    /// </summary>
    [Collection("EngineLoop")]
    public class TimerTests
    {
        [Fact]
        public void ATimerCompletesOnceAfterItsDuration()
        {
            // Resets the loop, so each test's time starts from zero.
            EngineLoop.Init();
            var completed = 0;
            var lastElapsed = -1f;
            Timer.Register(1f, () => completed++, elapsed => lastElapsed = elapsed);

            EngineLoop.RunFor(0.9f);
            Assert.Equal(0, completed);
            // The range allows for the step between frames around 0.9 s.
            Assert.InRange(lastElapsed, 0.8f, 0.95f);

            EngineLoop.RunFor(0.2f);
            Assert.Equal(1, completed);

            // A timer that is not looped never fires again.
            EngineLoop.RunFor(2f);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void ALoopedTimerRepeatsUntilCancelled()
        {
            EngineLoop.Init();
            var completed = 0;
            var timer = Timer.Register(0.5f, () => completed++, null, true);

            EngineLoop.RunFor(1.6f);
            // A 0.5 s loop fires at 0.5, 1.0 and 1.5 s, which makes 3 within 1.6 s.
            Assert.Equal(3, completed);

            Timer.Cancel(timer);
            EngineLoop.RunFor(2f);
            Assert.Equal(3, completed);
        }

        [Fact]
        public void AnAttachedTimerStopsWhenItsObjectIsDestroyed()
        {
            EngineLoop.Init();
            var owner = new GameObject("Owner");
            var completed = 0;
            owner.AttachTimer(1f, () => completed++);

            EngineLoop.RunFor(0.5f);
            // Destroyed at 0.5 s, before the 1 s duration. The 1.5 s run in total would otherwise
            // have completed it.
            Object.Destroy(owner);
            EngineLoop.RunFor(1f);
            Assert.Equal(0, completed);
        }
    }
}
