/*
 * Drives a Spine animation through three phases on track 0. Start plays the appear animation, and
 * when that completes the Complete handler switches to the looping start animation. Stop plays the
 * disappear animation once and waits 1000 ms for it. The handler is attached in OnOpen and
 * detached in OnClose, so a reopened view does not handle each event twice.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Spine;
using Spine.Unity;

namespace Hotfix.Game.Objects.Effects
{
    [Asset("Assets/Bundles/Spine/NormalWorker/NormalWorker.prefab")]
    public class NormalWorkerEffect : GameObjectView
    {
        private const string AnimNameAppear = "Appear";
        private const string AnimNameStart = "Start";
        private const string AnimNameDisappear = "Disappear";
        private const int DisappearAnimDuration = 1000;

        [Component("Content")] public SkeletonAnimation Spine;

        protected override async UniTask<bool> OnOpen(object context)
        {
            Spine.AnimationState.Complete += AnimationStateOnComplete;
            return await base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            Spine.AnimationState.Complete -= AnimationStateOnComplete;
            return base.OnClose();
        }

        private void AnimationStateOnComplete(TrackEntry trackentry)
        {
            if (trackentry.Animation.Name == AnimNameAppear)
            {
                Spine.AnimationState.SetAnimation(0, AnimNameStart, true);
            }
        }

        public void Start()
        {
            // Looping is on here, but the first completion already replaces this animation with
            // the start loop.
            Spine.AnimationState.SetAnimation(0, AnimNameAppear, true);
        }

        public async UniTask Stop()
        {
            Spine.AnimationState.SetAnimation(0, AnimNameDisappear, false);
            await UniTask.Delay(DisappearAnimDuration, cancellationToken:GetDestroyCancellationToken());
        }
    }
}
