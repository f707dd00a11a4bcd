/*
 * Opens a plot playback window from a PlotPanelContext, builds the plot as one sequence node from
 * configuration records, and shares a single PlotContexts object with the dialogue and character
 * sub-views. Run resets those sub-views and then awaits the root node, while clicks on the
 * background forward it. Closing kills the background fade, cancels the contexts and disposes the
 * root node. An optional debug text lists the tree of running nodes and is refreshed on a looped
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Plot.Nodes;
using Hotfix.Game.UI.Plot.Nodes.Logical;
using Hotfix.Game.UI.Plot.Views;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.PlotConf;
using Image = UnityEngine.UI.Image;

namespace Hotfix.Game.UI.Plot;

/// <summary>
/// Playback plot, plot system.
/// </summary>
[Asset("Assets/Bundles/UI/UIView/Plot/Prefabs/PlotPanel.prefab")]
[UIView("Window")]
public class PlotPanel : UIPanel
{
    [Component("/")]
    public UIImage Background;

    [SubView("SafeArea/Dialogues")]
    public PlotDialogues Dialogues;

    [SubView("SafeArea/Characters")]
    public PlotCharacters Characters;

    [Component("SafeArea/TextDebugInfo")]
    public UIText TextDebugInfo;

    private PlotContexts _plotContexts;

    private bool _debugEnabled;

    private Timer _debugTimer;

    protected override UniTask<bool> OnOpen(object context)
    {
        // The type check throws before base.OnOpen runs, so a wrong context never reaches
        // Initialize.
        if (context is not PlotPanelContext panelContext)
        {
            throw new ArgumentException("Context must be instance of 'PlotPanelContext'");
        }

        // The base open task is started first and returned unawaited after initialization, so the
        // sub-views receive the contexts synchronously within this call.
        var task = base.OnOpen(context);

        Initialize(panelContext);

        InitializeDebug();

        return task;
    }

    protected override bool OnClose()
    {
        // Stops a running FadeOut tween so it cannot keep touching the background after the panel
        // closes, and a plot still running, whose nodes would act on the closed panel.
        Background.DOKill();
        _plotContexts?.Cancel();
        _plotContexts?.RootNode?.Dispose();

        return base.OnClose();
    }

    private void Initialize(PlotPanelContext context)
    {
        var contexts = new PlotContexts
        {
            PlotId = context.PlotId,
            PlotNodeId = context.PlotNodeId,
            View = this,
            EventDispatcher = GameApp.Instance().GetEventDispatcher(),
            ConfigReader = GameApp.Instance().GetConfigReader()
        };

        // Nodes are created after ConfigReader and the other fields are set, because node creation
        // receives this same contexts object; the root is then stored on it for Run, Forward and
        // the debug view.
        contexts.RootNode = CreatePlotRootNode(contexts, context.PlotId, context.PlotNodeId);

        Dialogues.SetPlotContexts(contexts);
        Characters.SetPlotContexts(contexts);

        _plotContexts = contexts;
    }

    /// <summary>
    /// Follows NextNodeId links from startNodeId and creates one node per record found. For
    /// example, if start 1 has a record pointing to 3 and record 3 has NextNodeId 0, the result is
    /// nodes [1, 3]. A missing record also ends the walk, so a start id with no record gives an
    /// empty sequence.
    /// </summary>
    private static PlotNode CreatePlotRootNode(PlotContexts contexts, int plotId, int startNodeId = 1)
    {
        var list = new List<PlotNode>();

        var nodeId = startNodeId;
        while (true)
        {
            var plotConf = contexts.ConfigReader.GetRecord<PlotConf_Plot_Record>(
                "PlotId", plotId, "NodeId", nodeId);
            if (plotConf == null)
            {
                break;
            }

            var node = PlotNode.CreateNode(contexts, plotConf.PlotId, plotConf.NodeId);
            list.Add(node);

            if (plotConf.NextNodeId == 0)
            {
                break;
            }

            nodeId = plotConf.NextNodeId;
        }

        return new PLNSequence(contexts, list);
    }

    private void InitializeDebug()
    {
        TextDebugInfo.text = string.Empty;
        TextDebugInfo.gameObject.SetActive(false);
    }

    public void SetDebugEnabled(bool value)
    {
        _debugEnabled = value;

        if (_debugEnabled)
        {
            EnableDebug();
        }
        else
        {
            DisableDebug();
        }
    }

    private void EnableDebug()
    {
        TextDebugInfo.gameObject.SetActive(true);

        // Refreshes the debug text every 0.1 seconds until DisableDebug cancels the timer.
        _debugTimer = AttachTimer(0.1f, () => { }, _ => { UpdateDebugInfo(); }, isLooped: true);
    }

    private void DisableDebug()
    {
        _debugTimer?.Cancel();
        _debugTimer = null;

        TextDebugInfo.gameObject.SetActive(false);
        TextDebugInfo.text = string.Empty;
    }

    private void UpdateDebugInfo()
    {
        if (_plotContexts?.RootNode == null)
        {
            TextDebugInfo.text = string.Empty;
            return;
        }

        var sb = new StringBuilder();
        sb.AppendLine("Debug Info:");
        AppendNodeInfo(_plotContexts.RootNode, 0);

        TextDebugInfo.text = sb.ToString();
        return;

        // Indents four spaces per depth and descends only into logical nodes, listing their
        // running children; a running child of the root prints as four spaces, then "- ", then the
        // node's text.
        void AppendNodeInfo(PlotNode node, int lvl)
        {
            sb.Append(new string(' ', lvl * 4));
            sb.Append("- ");
            sb.Append(node);
            sb.AppendLine();

            if (node is not PlotLogicalNode logicalNode) return;

            foreach (var childNode in logicalNode.GetRunningNodes())
            {
                AppendNodeInfo(childNode, lvl + 1);
            }
        }
    }

    public async UniTask Run()
    {
        // Clears characters and dialogue left by an earlier run before the root node starts.
        Reset();
        await RunInternal();
    }

    private async UniTask RunInternal()
    {
        if (_plotContexts?.RootNode == null) return;

        await _plotContexts.RootNode.Run();
    }

    [ComponentEvent("/")]
    public void OnBackgroundClick()
    {
        _plotContexts.RootNode.Forward();
    }

    private void Reset()
    {
        Characters.Reset();
        Dialogues.Reset();
    }

    public void FadeOut()
    {
        // Fades the background alpha to 0 over 0.2 seconds; OnClose kills this tween if it is
        // still running.
        Background.DOFade(0, 0.2f);
    }
}

public class PlotPanelContext
{
    public int PlotId;

    public int PlotNodeId;
}
