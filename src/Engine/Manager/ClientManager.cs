/*
 * Abstract base for client managers: OnCreate keeps the game instance for GetGameApp, and
 * OnDestroy deactivates the manager before dropping that instance.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Engine.Base;

namespace Hotfix.Engine.Manager
{
    public abstract class ClientManager : BaseObject<IGame>, IClientManager
    {
        protected IGame GameImpl;

        public abstract UniTask Activate();
        public abstract UniTask Deactivate();

        protected override void OnCreate(IGame gameImpl)
        {
            GameImpl = gameImpl;
        }

        protected override void OnDestroy()
        {
            // The returned task is not awaited, so only Deactivate's synchronous part runs before
            // the game reference is cleared.
            Deactivate();
            GameImpl = null;
        }

        public IGame GetGameApp()
        {
            return GameImpl;
        }
    }
}
