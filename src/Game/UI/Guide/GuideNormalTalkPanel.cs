/*
 * Provides a minimal guide talk panel: it stores the step data and opens the auxiliary view, and a
 * click anywhere continues the guide.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.UI.Guide
{
    public class GuideNormalTalkPanel : GuidePanel
    {
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            SetData(context);
            await OpenAuxiliaryView();
            return true;
        }


        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);

            return true;
        }


        /// <summary>
        /// The handler is bound to the root, so any click on the panel advances the guide.
        /// </summary>
        [ComponentEvent("/")]
        public void OnBtnContinueClick()
        {
            OnGuideContinueClick();
        }
    }
}
