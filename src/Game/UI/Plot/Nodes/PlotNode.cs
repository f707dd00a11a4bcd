/*
 * Base class for every plot node, and the factory that builds nodes from config. Run starts a node
 * and returns a task that completes when the node calls Finish. Cancel stops it without completing
 * that task, and cancelling the shared context token cancels the task of every node. Forward
 * passes a forward request down, and Forwarding blocks repeats until ForwardFinish is called.
 * Concrete types declare a numeric id with PlotNodeTypeAttribute, which the static constructor
 * collects by reflection so CreateNode can instantiate the type named in each config row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Base.Extensions.Attribute;
using vFrame.Core.Loggers;
using XlsxConvert.Auto.PlotConf;

namespace Hotfix.Game.UI.Plot.Nodes
{
    public abstract class PlotNode : IDisposable
    {
        /// <summary>
        /// One completion source per node; once it is set or canceled, later Finish calls cannot
        /// change the result.
        /// </summary>
        private readonly UniTaskCompletionSource _completionSource = new UniTaskCompletionSource();
        private static readonly Dictionary<int, Type> PlotNodeTypeTable;

        protected PlotContexts Contexts;
        protected PlotConf_Plot_Record PlotConf;
        /// <summary>
        /// True from Run until Finish or Cancel; Finish, Cancel and Forward do nothing while it is
        /// false.
        /// </summary>
        protected bool Running;
        /// <summary>
        /// True from Forward until ForwardFinish; while it is set, further Forward calls are
        /// ignored.
        /// </summary>
        protected bool Forwarding;

        protected abstract void OnRun();
        protected abstract void OnFinish();
        protected abstract void OnCancel();
        protected abstract void OnForward();
        protected abstract void OnDispose();

        public UniTask Run()
        {
            // ReSharper disable once UnusedVariable
            var unused = PlotConf;
            // A second Run on a running node starts nothing and returns the same task.
            if (Running) return _completionSource.Task;
            // Set before OnRun, so a subclass may call Finish from inside OnRun, as the parameter
            // checks do, and still complete the task.
            Running = true;
            Contexts.RunningNodes.Add(this);
            OnRun();
            return _completionSource.Task;
        }

        public void Finish()
        {
            if (!Running) return;
            // OnFinish runs first, so subclasses unsubscribe from view events before the task
            // completes.
            OnFinish();
            // ReSharper disable once UnusedVariable
            var unused = PlotConf;
            Contexts.RunningNodes.Remove(this);
            ForwardFinish();
            // Cleared before the task completes, so code resuming from the awaited Run sees the
            // node as stopped.
            Running = false;
            _completionSource.TrySetResult();
        }

        /// <summary>
        /// Cancel neither completes the task nor removes the node from Contexts.RunningNodes;
        /// awaiters are released through the context token instead.
        /// </summary>
        public void Cancel()
        {
            if (!Running) return;
            OnCancel();
            Running = false;
            Forwarding = false;
            // ReSharper disable once UnusedVariable
            var unused = PlotConf;
        }

        public void Forward()
        {
            // Ignored when the node is not running, or when an earlier forward has not yet been
            // acknowledged through ForwardFinish.
            if (!Running || Forwarding) return;
            Forwarding = true;
            // ReSharper disable once UnusedVariable
            var unused = PlotConf;
            OnForward();
        }

        public void ForwardFinish()
        {
            // Does nothing unless a forward is pending, so Finish can call it unconditionally.
            if (!Forwarding) return;
            Forwarding = false;
            // ReSharper disable once UnusedVariable
            var unused = PlotConf;
        }

        public void Dispose()
        {
            // Cancels a running node before the subclass releases its resources.
            Cancel();
            OnDispose();
        }

        #region Factory
        public static PlotNode CreateNode(PlotContexts contexts, int plotId, int nodeId)
        {
            // Looks up the row by plot id and node id; a missing row returns null rather than
            // throwing.
            var nodeConfig = contexts.ConfigReader.GetRecord<PlotConf_Plot_Record>(nameof(PlotConf_Plot_Record.PlotId), plotId, nameof(PlotConf_Plot_Record.NodeId), nodeId);
            if(nodeConfig != null)
            {
                if (!PlotNodeTypeTable.ContainsKey(nodeConfig.NodeType))
                {
                    throw new InvalidOperationException($"Unhandled plot node type: {nodeConfig.NodeType}");
                }
                // Activator only finds public constructors here, so each registered type needs a
                // public (PlotContexts, int, int) constructor.
                if(Activator.CreateInstance(PlotNodeTypeTable[nodeConfig.NodeType], contexts, plotId, nodeId) is PlotNode p)
                {
                    return p;
                }
                throw new InvalidOperationException($"Create plot node failed, typeId: {nodeConfig.NodeType}");
            }
            return null;
        }

        static PlotNode()
        {
            PlotNodeTypeTable = new Dictionary<int, Type>();
            var baseType = typeof(PlotNode);
            // Scans this assembly for PlotNode and its subclasses; types without the attribute,
            // such as the abstract bases, are skipped.
            var subTypes = baseType.Assembly.GetTypes().Where(v => baseType.IsAssignableFrom(v));
            foreach (var t in subTypes)
            {
                var info = t.GetCustomAttributeEx<PlotNodeTypeAttribute>(false);
                if (info == null) continue;
                // When two types share an id, the one enumerated later replaces the earlier one.
                PlotNodeTypeTable[info.GetTypeId()] = t;
            }
        }
        #endregion

        protected PlotNode(PlotContexts contexts, int plotId, int nodeId) : this(contexts)
        {
            // A node built from config must have a row; a missing one throws here rather than
            // failing later.
            PlotConf = Contexts.ConfigReader.GetRecord<PlotConf_Plot_Record>(nameof(PlotConf_Plot_Record.PlotId), plotId, nameof(PlotConf_Plot_Record.NodeId), nodeId);
            PlotConf = PlotConf ?? throw new Exception(
                $"Plot node create failed, plotId: {plotId}, nodeId: {nodeId}");
        }

        protected PlotNode(PlotContexts contexts)
        {
            Contexts = contexts;
            // Cancelling the context token cancels this node's task, so anyone awaiting Run gets
            // an OperationCanceledException.
            Contexts.Token.Register(v => { _completionSource.TrySetCanceled(); }, null);
        }

        protected static List<int> ParseStringParams(string value)
        {
            // Values are separated by '|'. Each one is parsed as a float in the invariant culture
            // and truncated toward zero, so "3.9" gives 3 and "-1.5" gives -1.
            var p = value.Split('|');
            var list = new List<int>();
            foreach (var v in p)
            {
                try
                {
                    var i = (int) float.Parse(v, CultureInfo.InvariantCulture);
                    list.Add(i);
                }
                catch (FormatException e)
                {
                    // An unparsable piece, such as an empty one, is logged and skipped, so ""
                    // yields an empty list and fails the callers' count checks.
                    LogError($"Param parse error, raw params: {value}, parsing: {v}, exception: {e}");
                }
            }

            return list;
        }

        protected static void ThrowIfNull<T>(T args, string name) where T : class
        {
            if (args == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public override string ToString()
        {
            return
                $"PlotId: {PlotConf?.PlotId}, NodeId: {PlotConf?.NodeId}, Running: {Running}, Forwarding: {Forwarding}";
        }

        /// <summary>
        /// Unless DEBUG is defined, the compiler removes calls to Log along with their argument
        /// evaluation.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected static void Log(string message, params object[] args)
        {
            Logger.Info(LogTagDef.Plot, message, args);
        }

        protected static void LogError(string message, params object[] args)
        {
            Logger.Error(LogTagDef.Plot, message, args);
        }

        protected static void LogWarning(string message, params object[] args)
        {
            Logger.Warning(LogTagDef.Plot, message, args);
        }
    }

    /// <summary>
    /// Inherited = false, so a subclass of a tagged node needs its own attribute to be registered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class PlotNodeTypeAttribute : Attribute
    {
        private readonly int _typeId;
        public PlotNodeTypeAttribute(int typeId)
        {
            this._typeId = typeId;
        }

        public int GetTypeId()
        {
            return _typeId;
        }
    }
}
