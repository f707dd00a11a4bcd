/*
 * Runs child nodes one after another, starting each only when the previous one has finished, then
 * finishes itself.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Hotfix.Game.UI.Plot.Nodes.Logical
{
    [PlotNodeType(0)]
    public class PLNSequence : PlotLogicalNode
    {
        #region PlotLogicalNode

        /// <summary>
        /// Builds a sequence from ready-made nodes; no config record is read, so PlotConf stays
        /// null.
        /// </summary>
        public PLNSequence(PlotContexts contexts, List<PlotNode> children) : base(contexts, children)
        {
        }

        public PLNSequence(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
        }
        #endregion

        #region Implements of PlotNode
        protected override void OnRun()
        {
            RunSequential().Forget();
        }

        private async UniTaskVoid RunSequential()
        {
            foreach (var child in Children)
            {
                // Only the current child is in RunningNodes, so a forward reaches that child
                // alone.
                RunningNodes.Add(child);
                await child.Run();
                RunningNodes.Remove(child);
            }

            // Reached after the last child, or at once when there are no children.
            Finish();
        }

        protected override void OnFinish()
        {
        }

        protected override void OnCancel()
        {
            base.OnCancel();
        }

        protected override void OnForward()
        {
            for (var i = 0; i < RunningNodes.Count; i++)
            {
                RunningNodes[i].Forward();
            }

            ForwardFinish();
        }
        protected override void OnDispose()
        {
        }

        #endregion
    }
}
