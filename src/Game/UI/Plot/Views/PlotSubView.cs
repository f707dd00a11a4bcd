/*
 * Serves as the base for the plot's sub-views: each one holds the shared PlotContexts and
 * implements Reset and Forward. SetPlotContexts stores the contexts and then uses reflection to
 * pass the same object to every non-null public field whose type derives from PlotSubView. Setting
 * it on a parent such as PlotCharacters therefore also reaches its two character groups. Closing a
 * sub-view calls its Reset.
 */
using System;
using System.Linq;
using System.Reflection;
using Game.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using UnityEngine;
using vFrame.Core.Extensions.UnityEngine;
using vFrame.Core.Loggers;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Plot.Views;

public abstract class PlotSubView : UIItem
{
    protected PlotContexts PlotContexts;

    public abstract void Reset();

    public abstract void Forward();

    public virtual void SetPlotContexts(PlotContexts contexts)
    {
        ThrowIfNull(contexts, nameof(contexts));

        PlotContexts = contexts;
        SetPlotSubViewContexts(contexts);
    }

    private void SetPlotSubViewContexts(PlotContexts contexts)
    {
        // IsSubclassOf is strict, so a field declared exactly as PlotSubView is skipped; only
        // fields of derived types are visited.
        PlotSubView[] subViews = GetType().GetFields()
            .Where(fi => fi.FieldType.IsSubclassOf(typeof(PlotSubView)))
            .Select(fi => fi.GetValue(this) as PlotSubView)
            .Where(subView => subView != null).ToArray();

        foreach (var subView in subViews)
        {
            subView.SetPlotContexts(contexts);
        }
    }

    protected override bool OnClose()
    {
        Reset();

        return base.OnClose();
    }

    protected static void ThrowIfNull<T>(T args, string name)
        where T : class
    {
        if (args == null)
        {
            throw new ArgumentNullException(name);
        }
    }

    /// <summary>
    /// Logs a warning with the parent's hierarchy path when the child is missing and still returns
    /// the result, so callers must test it themselves.
    /// </summary>
    protected static Transform GetChild(Transform parent, string path)
    {
        var child = parent.Find(path);
        if (!child)
        {
            Logger.Warning(LogTagDef.Plot, "Child not found: {0}, parent: {1}", path, parent.GetHierarchyPath());
        }

        return child;
    }

    /// <summary>
    /// Like GetChild, this only warns on a missing component and returns it unchanged.
    /// </summary>
    protected static T GetComponent<T>(Transform parent)
        where T : MonoBehaviour
    {
        var component = parent.GetComponent<T>();
        if (!component)
        {
            Logger.Warning(LogTagDef.Plot, "Component not found: {0}, parent: {1}", typeof(T).Name,
                parent.GetHierarchyPath());
        }

        return component;
    }
}
