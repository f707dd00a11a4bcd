/*
 * Runs every child node at once and finishes when all of them have finished.
 */
using System.Linq;
using Cysharp.Threading.Tasks;

namespace Hotfix.Game.UI.Plot.Nodes.Logical
{
    [PlotNodeType(4)]
    public class PLNParallels : PlotLogicalNode
    {
        #region PlotLogicalNode

        public PLNParallels(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
        }

        #endregion

        #region Implements of PlotNode
        protected override void OnRun()
        {
            RunParallels().Forget();
        }

        private async UniTaskVoid RunParallels()
        {
            // ToList forces each child's Run to start here, before anything is awaited.
            var tasks = Children.Select(child => child.Run()).ToList();
            RunningNodes.AddRange(Children);
            foreach (var task in tasks)
            {
                // Awaiting in list order still waits for all of them; the total wait is that of
                // the slowest child.
                await task;
            }

            RunningNodes.Clear();
            Finish();
        }

        protected override void OnFinish()
        {
        }

        protected override void OnForward()
        {
            for (var i = 0; i < RunningNodes.Count; i++)
            {
                RunningNodes[i].Forward();
            }

            // Clears Forwarding right away, so later forwards reach the still-running children
            // again.
            ForwardFinish();
        }

        protected override void OnDispose()
        {
        }
        #endregion
    }
}
