/*
 * Lets a handler wait until the UI manager reports no in-layer UI. WaitUntilAvailable checks at
 * once and, if UI is still open, listens for UIManagerOnInLayerUpdate events, rechecking the count
 * on each one and completing when it reaches zero. Cancelling the constructor's token removes the
 * listener and cancels the wait.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls
{
    public class UTHNonOverlayableCtrl
    {
        private readonly IEventDispatcher _dispatcher;
        private CancellationToken _token;

        public UTHNonOverlayableCtrl(CancellationToken token)
        {
            _dispatcher = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher();
            _token = token;
        }

        public UniTask WaitUntilAvailable()
        {
            if (CanOpen())
            {
                return UniTask.CompletedTask;
            }

            uint handle = 0;
            IEventDispatcher dispatcher = _dispatcher;
            var source = new UniTaskCompletionSource();
            // Zeroes handle after removal, so a second call, such as cancellation after
            // completion, removes nothing.
            void RemoveHandle()
            {
                if (handle > 0)
                {
                    dispatcher?.RemoveEventListener(handle);
                }
                handle = 0;
            }

            _token.Register(() =>
            {
                RemoveHandle();
                source.TrySetCanceled(_token);
            });

            void OnLayerUpdate(IEvent e)
            {
                // An update that still leaves UI open keeps the listener in place for the next
                // one.
                if (!CanOpen())
                {
                    return;
                }

                RemoveHandle();
                source.TrySetResult();
            }

            handle = _dispatcher.AddEventListener(OnLayerUpdate, (int) EventIdDef.UIManagerOnInLayerUpdate);

            return source.Task;
        }

        private static bool CanOpen()
        {
            return Singleton<HotfixApp>.Instance().GetUIManager().GetInLayerUICount() <= 0;
        }
    }
}
