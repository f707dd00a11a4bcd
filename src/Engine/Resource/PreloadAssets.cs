/*
 * Loads a batch of assets as one operation and reports progress. PreloadAssetsAsync starts an
 * async load for each path and then starts the operation. Each completed load increments
 * CompleteCount and dispatches a loading event with the totals. Start, and every Update while the
 * operation is processing, check whether all loads have completed; once they have, the operation
 * finishes with an error naming any failed paths. ReleaseAllAssets releases the loaded assets and
 * forgets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Scenes.Board;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using VEngine;

namespace Hotfix.Engine.Resource
{
    public class PreloadAssets : Operation 
    {
        private readonly Dictionary<string, Asset> _preloadDict = new Dictionary<string, Asset>();

        /// <summary>
        /// Counts only paths whose load returned an asset.
        /// </summary>
        public int TotalCount => _preloadDict.Count;
        public int CompleteCount { get; private set; }

        private void Preload(string path, Type type)
        {
            // A repeated path is logged and skipped, so it is neither loaded nor counted twice.
            if (_preloadDict.ContainsKey(path))
            {
                Logger.Warning(LogTagDef.Game, "Path:{0} type:{1} already preload", path, type);
                return;
            }
            var asset = Asset.LoadAsync(path, type, (assetLoaded) =>
            {
                CompleteCount++;
                SendLoadingEvent();
            });
            if (asset != null) _preloadDict[path] = asset;
        }
        private void SendLoadingEvent()
        {
            var loadingContext = new LoadingContext(LoadingType.Prefab, TotalCount, CompleteCount);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UILoadingChange, loadingContext);
        }
        private void Preload(PreloadInfo info)
        {
            Preload(info.AssetPath, info.AssetType);
        }

        private void CheckFinish()
        {
            if (CompleteCount < TotalCount)
            {
                return; // Not all complete
            }
            var failedCount = 0;
            var failedPaths = new List<string>();
            foreach (var pair in _preloadDict.Where(kv => !string.IsNullOrEmpty(kv.Value.error)))
            {
                failedCount++;
                failedPaths.Add(pair.Value.pathOrURL);
            }
            // Finish gets null when no asset reports an error; otherwise it gets the failed paths
            // combined into one message.
            var failedError = failedCount > 0 ? $"Preload failed: {string.Concat(failedPaths)}" : null;
            Finish(failedError);
        }
        
        public override void Start()
        {
            base.Start();
            // Sends the starting progress. An empty batch finishes at once, because 0 < 0 is
            // false.
            SendLoadingEvent();
            CheckFinish();
        }

        protected override void Update()
        {
            if (status == OperationStatus.Processing)
            {
                CheckFinish();
            }
        }

        public void ReleaseAllAssets()
        {
            foreach (var value in _preloadDict.Values)
            {
                value?.Release();
            }
            // After clearing, TotalCount drops to 0.
            _preloadDict.Clear();
        }
        
        public static PreloadAssets PreloadAssetsAsync(IEnumerable<PreloadInfo> infos)
        {
            var preloadAssets = new PreloadAssets();
            foreach (var t in infos)
            {
                preloadAssets.Preload(t);
            }
            preloadAssets.Start();
            return preloadAssets;
        }
    }
}
