/*
 * Base for game states that preload assets. Preload asks the subclass for a calculator and turns
 * its result for the given context into a PreloadAssets load. It awaits the load, then pads the
 * wait so the whole call takes at least 300 ms. A flag rejects a second Preload on the same state
 * while one is running; that call returns null instead of starting another load.
 */
using System;
using System.Diagnostics;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Resource;
using vFrame.Core.Loggers;

namespace Hotfix.Engine.GameState
{
    public abstract class GameStateBase : SimpleState
    {
        protected GameStateBase(SimpleStateMachine fsm) : base(fsm)
        {
        }

        private readonly Stopwatch _stopwatch = new Stopwatch();
        private bool _preloading;

        protected abstract IPreloadAssetCalculator GetPreloadAssetCalculator();

        protected async UniTask<PreloadAssets> Preload(object context, System.Threading.CancellationToken token)
        {
            if (_preloading)
            {
                Logger.Warning(LogTagDef.Game, "Preload is already running");
                return null;
            }

            _preloading = true;
            try
            {
                _stopwatch.Restart();
                var preloadAssetCalculator = GetPreloadAssetCalculator();
                var preloadAssets = PreloadAssets.PreloadAssetsAsync(preloadAssetCalculator.CalculatePreloadAssets(context));

                await preloadAssets;

                _stopwatch.Stop();
                // A load taking 120 ms adds a 180 ms delay, while one taking 300 ms or more adds
                // none. The token cancels only this padding delay, not the load itself.
                if (_stopwatch.ElapsedMilliseconds < 300)
                {
                    await UniTask.Delay(TimeSpan.FromMilliseconds(300 - _stopwatch.ElapsedMilliseconds),
                        false, PlayerLoopTiming.Update, token);
                }

                return preloadAssets;
            }
            finally
            {
                // Cleared on every exit, a cancelled delay or a throwing preload too.
                _preloading = false;
            }
        }
    }
}
