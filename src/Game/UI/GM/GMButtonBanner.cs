/*
 * Labels a banner item in the GM grid from a boxed int context, so 3 becomes "Banner 3". Any other
 * context type makes the cast throw.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.GM;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.GM
{
    public class GMButtonBanner : UIItem
    {
        [Component("Text")]
        public UIText Text;

        protected override UniTask<bool> OnOpen(object context)
        {
            var i = (int)context;
            SetText($"Banner {i}");
            return base.OnOpen(context);
        }

        public void SetText(string text)
        {
            Text.text = text;
        }
    }
}
