/*
 * Base for nodes that own and schedule other plot nodes. Children are either supplied directly or
 * built at construction from the child node ids listed in CommonParams, so a whole plot tree is
 * created up front. Subclasses keep the children that are currently executing in RunningNodes.
 */
using System.Collections.Generic;

namespace Hotfix.Game.UI.Plot.Nodes.Logical
{
    public abstract class PlotLogicalNode : PlotNode
    {
        /// <summary>
        /// Owned children: cancelling this node cancels them, and this class's OnDispose disposes
        /// and clears them.
        /// </summary>
        protected readonly List<PlotNode> Children = new List<PlotNode>();
        protected readonly List<PlotNode> RunningNodes = new List<PlotNode>();

        public PlotLogicalNode(PlotContexts contexts, List<PlotNode> children) : base(contexts)
        {
            ThrowIfNull(contexts, nameof(contexts));
            ThrowIfNull(children, nameof(children));
            Children.AddRange(children);
        }

        protected PlotLogicalNode(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
            ThrowIfNull(contexts, nameof(contexts));
            CreateChildren();
        }

        public IReadOnlyCollection<PlotNode> GetRunningNodes()
        {
            // Returns the live list behind a read-only interface, so its contents change as
            // children start and finish.
            return RunningNodes;
        }

        private void CreateChildren()
        {
            var ids = ParseStringParams(PlotConf.CommonParams);
            foreach (var childId in ids)
            {
                // Ids without a config row give null and are skipped; an id with an unknown node
                // type throws from CreateNode.
                if (CreateNode(Contexts, PlotConf.PlotId, childId) is { } childNode)
                {
                    Children.Add(childNode);
                }
            }
        }

        protected override void OnDispose()
        {
            if (Children == null) return;

            foreach (var child in Children)
            {
                child.Dispose();
            }
            Children.Clear();
        }

        protected override void OnCancel()
        {
            if (Children == null) return;

            foreach (var child in Children)
            {
                child.Cancel();
            }

        }

        public override string ToString()
        {
            // PlotConf is null for nodes built from a child list, hence the "<None>" fallback.
            return $"PlotId: {PlotConf?.PlotId.ToString() ?? "<None>"}, NodeId: {PlotConf?.NodeId.ToString() ?? "<None>"}," +
                   $" Running: {Running}, Forwarding: {Forwarding}, Child Count: {Children.Count}";
        }
    }
}
