/*
 * Holds the shared state of one plot run: ids, the panel, the root node, the nodes running now,
 * the characters on stage with their positions, and the event and config services.
 */
using System.Collections.Generic;
using System.Threading;
using Hotfix.Common.Constant;
using Hotfix.Game.UI.Plot.Nodes;
using vFrame.Core.Events;
using Game.Core.Configs;

namespace Hotfix.Game.UI.Plot
{
    public sealed class PlotContexts
    {
        public int PlotId;
        public int PlotNodeId;
        public PlotPanel View;
        public PlotNode RootNode;
        public readonly CancellationToken Token;
        public readonly List<PlotNode> RunningNodes;
        public readonly List<(int, PlotCharacterPosition)> CharactersOnStage;
        public IEventDispatcher EventDispatcher;
        public IConfigReader ConfigReader;
        
        private readonly CancellationTokenSource _tokenSource;

        public PlotContexts()
        {
            _tokenSource = new CancellationTokenSource();
            // Token is captured once here, so Cancel on this instance signals every holder of it;
            // a cancelled source cannot be reset, so a rerun needs a new context.
            Token = _tokenSource.Token;
            RunningNodes = new List<PlotNode>();
            CharactersOnStage = new List<(int, PlotCharacterPosition)>();
        }

        public void Cancel()
        {
            _tokenSource.Cancel();
        }
    }
}
