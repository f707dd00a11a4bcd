/*
 * Shows a badge for a badge id held in a BadgeViewContext. The view subscribes to BadgeModule
 * value changes for that id, reads the current value once, and is visible only while the value is
 * above zero. Opening, closing and each SetContext call first unsubscribe and hide, so the
 * previous id's listener is removed before a new one is added.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Badge;
using vFrame.Core.Loggers;

namespace Hotfix.Game.UI.Common.Badge
{
    public class BadgeViewV1 : BadgeViewBase
    {
        
    }
    
    public class BadgeViewV2 : BadgeViewBase
    {
        
    }

    public struct BadgeViewContext
    {
        private readonly string _badgeId;
        private readonly object[] _args;

        public BadgeViewContext(string badgeId)
        {
            _badgeId = badgeId;
            _args = null;
        }
        
        public BadgeViewContext(string badgeId, params object[] args)
        {
            _badgeId = badgeId;
            _args = args;
        }

        public string GetBadgeId()
        {
            return _badgeId;
        }

        public object[] GetArgs()
        {
            return _args;
        }
        
        /// <summary>
        /// Lets a plain badge id string be passed wherever a context is expected, such as a
        /// SetContext call with a string argument.
        /// </summary>
        public static implicit operator BadgeViewContext(string badgeId) => new BadgeViewContext(badgeId);
    }

    public abstract class BadgeViewBase : UIItem
    {
        protected BadgeViewContext Context;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            var ret = base.OnOpen(context);
            Reset();
            // Only a string context starts tracking; any other context leaves the view hidden with
            // no listener.
            if (context is string badgeId)
            {
                SetContext(new BadgeViewContext(badgeId));
            }

            return ret;
        }

        protected override bool OnClose()
        {
            Reset();
            return base.OnClose();
        }
        
        public void SetContext(BadgeViewContext context)
        {
            // Reset works on the old Context, so it must run before Context is replaced in order
            // to remove the listener for the previous id.
            Reset();
            Context = context;
            // Any exception from linking or reading the value is logged and not rethrown, so the
            // caller continues.
            try
            {
                LinkBadgeView();
                RefreshBadge();
            }
            catch (System.Exception e)
            {
                Logger.Error(LogTagDef.UI, "{0}", e);
            }
        }

        private void Reset()
        {
            UnlinkBadgeView();
            SetVisible(false);
        }

        private void UnlinkBadgeView()
        {
            // Skips unsubscribing when the current id fails BadgeIdDef.IsValid.
            if (!global::Hotfix.Common.Constant.BadgeIdDef.IsValid(Context.GetBadgeId()))
                return;
            
            View.GetModule<BadgeModule>().RemoveValueChangedListener(Context.GetBadgeId(), OnBadgeValueChange);
        }

        private void LinkBadgeView()
        {
            View.GetModule<BadgeModule>().AddValueChangedListener(Context.GetBadgeId(), OnBadgeValueChange);
        }

        private void OnBadgeValueChange(int value)
        {
            RefreshBadge(value);
        }

        private void RefreshBadge()
        {
            var value = View.GetModule<BadgeModule>().GetValue(Context.GetBadgeId());
            RefreshBadge(value);
        }
        
        private void RefreshBadge(int value)
        {
            // A value of 3 shows the badge, while 0 or a negative value hides it; OnRefresh gets
            // the raw value either way.
            SetVisible(value > 0);
            OnRefresh(value);
        }
    }
}
