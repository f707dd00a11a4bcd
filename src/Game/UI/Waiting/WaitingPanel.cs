/*
 * Loading overlay that counts nested shows and hides. Only the first show arms a timer that
 * reveals the content after a delay. Only the hide that brings the count back to zero cancels that
 * timer and hides the content, so short waits never show the animation.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Waiting
{
    [Asset("Assets/Bundles/UI/UIView/Waiting/Prefabs/WaitingPanel.prefab")]
    [UIView("Loading", true, false)]
    public class WaitingPanel : UIPanel
    {
        private const float AnimDelay = 1.5f;
        
        private const string WaitingAnimName = "Waiting";

        [GameObject("Content")]
        public GameObject Content;

        private int _refCount;

        private Timer _timer;
        
        private void PlayAnim()
        {
            if (Content == null)
            {
                return;
            }
            
            Content.SetActive(true);
        }
        
        private void StopAnim()
        {
            if (Content == null)
            {
                return;
            }
            
            Content.SetActive(false);
        }


        protected override bool OnShow()
        {
            if (!base.OnShow())
            {
                return false;
            }

            // Example: two shows then one hide leave the count at 1, so the overlay stays; later
            // shows return false without restarting the timer.
            _refCount++;

            if (_refCount != 1)
            {
                return false;
            }
            
            Content.SetActive(false);
            
            // Content stays hidden for AnimDelay seconds before PlayAnim reveals it.
            _timer= AttachTimer(AnimDelay, PlayAnim, null, false);

            return true;
        }

        protected override bool OnHide()
        {
            if (!base.OnHide())
            {
                return false;
            }

            _refCount--;

            // Extra hides stop at zero instead of going negative.
            if (_refCount < 0)
            {
                _refCount = 0;
            }

            if (_refCount != 0)
            {
                return false;
            }
            
            _timer?.Cancel();

            StopAnim();
            
            Content.SetActive(false);

            return true;
        }
    }
}
