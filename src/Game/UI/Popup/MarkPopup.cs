/*
 * A mark view with an appear animation. Opening plays the animation from the start. Showing
 * replays it, then jumps the clip to one second and samples it, so the pose at that time is
 * applied immediately.
 */
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using Cysharp.Threading.Tasks;
using vFrame.Core.Events;
using Game.Constant;
using Hotfix.Game.Modules.Scene;
using Hotfix.Engine.Base.Components;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/MarkPopup.prefab")]
    public class MarkPopup : UIObject
    {
        private const string AnimNameAppear = "HongDianChuXian";

        [Component("/")]
        public new Animation Animation;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            Animation.Play(AnimNameAppear);
            return base.OnOpen(context);
        }

        protected override bool OnShow()
        {
            var clip = Animation[AnimNameAppear];
            Animation.Play(AnimNameAppear);
            // Setting the time and calling Sample applies the pose at one second at once, without
            // waiting for playback to reach it.
            clip.time = 1f;
            Animation.Sample();
            return base.OnShow();
        }
    }
}
