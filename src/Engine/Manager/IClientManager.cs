/*
 * Manager base contract plus a global context, IGame, that gives access to six framework managers.
 * Activate and Deactivate are asynchronous, and each manager can reach IGame through GetGameApp.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base;
using Hotfix.Engine.Entity;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Module;
using Hotfix.Engine.Resource;
using Hotfix.Engine.UI;
using Game.Network;
using UnityEngine;

namespace Hotfix.Engine.Manager
{
    public interface IClientManager : IBaseObject
    {
        UniTask Activate();
        UniTask Deactivate();
        IGame GetGameApp();
    }

    /// <summary>
    /// 提供全局上下文，方便访问框架提供的功能模块
    /// </summary>
    public interface IGame
    {
        IUIManager GetUIManager();
        IResourceManager GetResourceManager();
        INetworkManager GetNetworkManager();
        IModuleManager GetModuleManager();
        IEntityManager GetEntityManager();
        IGameStateManager GetGameStateManager();
    }
}
