/*
 * Base view for one area's fog object on the board. Opening binds it to the Area passed as
 * context, refuses to open for disabled areas and passes the area id to the attached FogBehaviour.
 * A click plays the "Click" clip and ignores taps while it runs. A global mouse-down event
 * carrying another area's id resets that clip. Subclasses override OnClick and OnActivateArea, and
 * the cancellation source lives from OnOpen to OnClose.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Game.Scenes.Fog;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Events;
using Area = Hotfix.Game.Modules.Scene.Area;

namespace Hotfix.Game.Scenes.Board
{
    public class BaseFogView : GameObjectView
    {
        protected static readonly Vector2 CenterOffset = new(0, 0);
        protected const string Click = "Click";
        protected Area Area;

        [Component("Fog")] public FogBehaviour FogBehaviour;

        [Component("/")] public Animation Animation;

        /// <summary>
        /// Resolved as each instance is constructed, from the canvas registered for the "Object"
        /// view level; subclasses parent their popups here.
        /// </summary>
        protected readonly RectTransform UIObject =
            Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("Object");

        /// <summary>
        /// Replaced on open and on resets for unlocked areas; OnClose cancels and disposes it and
        /// leaves it null.
        /// </summary>
        protected CancellationTokenSource AnimationToken;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Callers must pass the Area as context, because it is read below without a null
            // check.
            var area = context as Area;
            Area = area;
            // Returning false tells the caller the view did not open, and no token is created.
            if (Area.State == AreaState.Disable) { return false; }
            // A reopened view disposes its previous source before taking a fresh one.
            AnimationToken?.Dispose();
            AnimationToken = new CancellationTokenSource();

            FogBehaviour.areaId = Area.Id;
            return true;
        }

        protected override bool OnClose()
        {
            AnimationToken?.Cancel();
            AnimationToken?.Dispose();
            AnimationToken = null;
            return base.OnClose();
        }

        public virtual UniTask OnClick()
        {
            // Ignoring taps while the clip plays keeps repeated clicks from restarting it.
            if (Animation.IsPlaying(Click))
            {
                return UniTask.CompletedTask;
            }

            Animation.Play(Click);

            return UniTask.CompletedTask;
        }

        public Vector3 GetWorldPosition()
        {
            return Transform.position;
        }

        public Vector3 GetLocalPosition()
        {
            return Transform.localPosition;
        }

        [Event(SysEventIdDef.MouseDown)]
        public void OnFogClick(IEvent e)
        {
            // Only an int context goes on. An id equal to this view's own area leaves its clip
            // running, and any other id proceeds to the reset.
            if (e.GetContext() is int id)
            {
                if (id == Area.Id)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            
            if (!Animation.IsPlaying(Click))
            {
                return;
            }

            // Locked areas keep their current token; other states get a new source, cancelling
            // work started with the old one.
            if (Area.State != AreaState.Locked)
            {
                AnimationToken?.Cancel();
                AnimationToken?.Dispose();
                AnimationToken = new CancellationTokenSource();
            }

            // Reached only while Click is playing and the press carried another area's id.
            Animation.Reset();
        }

        public virtual UniTask OnActivateArea()
        {
            return UniTask.CompletedTask;
        }
    }
}
