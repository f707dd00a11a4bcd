/*
 * Shared base for plot nodes that act on the view; it adds nothing to PlotNode.
 */
namespace Hotfix.Game.UI.Plot.Nodes.Events
{
    public abstract class PlotEventNode : PlotNode
    {
        protected PlotEventNode(PlotContexts contexts, int plotId, int nodeId) : base(contexts, plotId, nodeId)
        {
        }
    }
}
