/*
 * A GM list entry that labels itself from an (index, description) tuple and hands that same tuple
 * to its click handler.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.GM;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.GM
{
    public class GMButton : UIItem
    {
        [Component("Text")]
        public UIText Text;

        private Action<object> _handler;
        private object _context;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            _context = context;
            // The context must be a boxed (int, string) tuple, or the cast throws. An empty
            // description shows the index, so (7, "") reads "7".
            var (i, description) = ((int,string))context;
            SetText(string.IsNullOrEmpty(description) ? i.ToString() : description);
            return base.OnOpen(context);
        }

        public void SetClickHandler(Action<object> handler)
        {
            _handler = handler;
        }

        [ComponentEvent("/")]
        public void OnItemClick()
        {
            // With no handler set, a click does nothing.
            _handler?.Invoke(_context);
        }
        
        public void SetText(string text)
        {
            Text.text = text;
        }
    }
}
