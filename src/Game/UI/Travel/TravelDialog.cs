/*
 * Shows the travel dialog. On open it gives each travel item a one-based index and redraws it. The
 * close button and the background image both play the close animation and then recycle the panel,
 * and a shared flag stops a second close from starting while that animation runs.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Travel
{
    [Asset("Assets/Bundles/UI/UIView/Travel/Prefabs/TravelDialog.prefab")]
    [UIView("Dialog")]
    public class TravelDialog : UIPanel
    {
        /// <summary>
        /// Set when a close starts and cleared on each redraw; both click handlers return early
        /// while it is set.
        /// </summary>
        private bool _isClose;

        [SubView("SafeArea/ScrollView/Viewport/Content/TravelItem${range}",1,4)]
        public List<TravelItem> TravelItems;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            _isClose = false;
            for (var i = 0; i < TravelItems.Count; i++)
            {
                // Items are numbered from one, so the first item gets 1; TravelItem maps indexes 1
                // to 3 straight to scene ids.
                TravelItems[i].SetData(i + 1);
                TravelItems[i].UpdateView();
            }
        }

        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            if (_isClose)
            {
                return;
            }

            CloseSelf().Forget();
        }

        [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnButtonClick()
        {
            if (_isClose)
            {
                return;
            }
            
            CloseSelf().Forget();
        }
        
        private async UniTaskVoid CloseSelf()
        {
            _isClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
