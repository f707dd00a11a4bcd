/*
 * A client manager whose Activate and Deactivate both return completed tasks without doing any
 * work.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Manager;
using vFrame.Core.Loggers;
using VEngine;

namespace Hotfix.Engine.Resource
{
    public class ResourceManager : ClientManager, IResourceManager
    {
        public override UniTask Activate()
        {
            return UniTask.CompletedTask;
        }

        public override UniTask Deactivate()
        {
            return UniTask.CompletedTask;
        }
    }
}
