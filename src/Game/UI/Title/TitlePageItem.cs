/*
 * Renders one entry in the title list: the localized name in its normal, selected and disabled
 * states, a badge, and a mark shown while this title is the worn one. The panel opens it with the
 * list index, which picks the TitleContext from TitleModule, and then registers a click callback.
 * OnClick forwards the item and its index to that callback unless the item is already selected. A
 * title-change event refreshes the worn mark and replays its animation when this title becomes
 * worn.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.ViceIsland;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.Badge;
using Hotfix.Game.UI.Dialog;
using Hotfix.Game.UI.Setting;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.UI;
using GameApp = Game.GameApp;

namespace Hotfix.Game.UI.Title
{
    public class TitlePageItem : UIItem
    {
        #region ConstString

        private const string WearAniName = "TuBiaoSuoFang";

        #endregion

        #region ParseContext

        [Component("/")]
        public UIButton ButtonTitle;

        [Component("Text")]
        public UIText TextNormal;

        [Component("Selected/Text")]
        public UIText TextSelected;

        [Component("Disable/Text")]
        public UIText TextDisabled;

        [Component("ImageWear")]
        public Animation WearAni;

        [GameObject("Disable")]
        public GameObject DisableObj;

        [GameObject("ImageWear")]
        public GameObject WearObj;

        [SubView("Badge")]
        public BadgeViewV1 Badge;

        #endregion

        #region Modules

        private static readonly TitleModule TitleModule = GetModule<TitleModule>();

        #endregion

        /// <summary>
        /// Stays -1 until OnOpen receives an index, and is passed back unchanged to the click
        /// callback.
        /// </summary>
        private int _buttonIndex = -1;
        private TitleContext _titleContext;
        private Func<TitlePageItem, int, UniTask> _clickFunc;

        protected override UniTask<bool> OnOpen(object context)
        {
            // Any context other than an int is rejected: the error is logged and false is
            // returned, which the panel's enable callback checks.
            if (context is int index)
            {
                _buttonIndex = index;
                _titleContext = TitleModule.GetTitleContext(index);
                string titleName = LocalizationUtils.GetLocalizedText(_titleContext.Name);
                // The badge id joins a fixed key with the title number, so each title gets its own
                // badge.
                string badgeId = BadgeUtils.CombineBadgeId("TitleListItem", _titleContext.Number);
                TextNormal.text = titleName;
                TextSelected.text = titleName;
                TextDisabled.text = titleName;
                Badge.SetContext(badgeId);
                WearObj.SetActive(_titleContext.Number == TitleModule.WearTitleNumber);
                return base.OnOpen(context);
            }

            Debug.LogError("TitlePageItem OnOpen invalid context!");
            return UniTask.FromResult(false);
        }

        public bool IsSelected()
        {
            return ButtonTitle.Selected;
        }

        public void SetSelected(bool isSelected)
        {
            if (ButtonTitle.Selected == isSelected)
            {
                return;
            }

            ButtonTitle.Selected = isSelected;
        }

        private void SetDisabled(bool isDisabled)
        {
            // Compares against activeInHierarchy; any change of the overlay, on or off, also hides
            // the worn mark.
            if (DisableObj.activeInHierarchy == isDisabled)
            {
                return;
            }

            DisableObj.SetActive(isDisabled);
            WearObj.SetActive(false);
        }

        public void SetOnClickListener(Func<TitlePageItem, int, UniTask> clickFunc)
        {
            _clickFunc = clickFunc;
        }

        [Event(EventIdDef.ViceIslandTitleChange)]
        public void OnTitleChange(IEvent e)
        {
            // Runs on every list item for each title change, so only the item whose number matches
            // the worn number keeps its mark, and the animation is reset so it replays from the
            // start.
            bool isWear = _titleContext.Number == TitleModule.WearTitleNumber;
            WearObj.SetActive(isWear);
            if (!isWear)
            {
                return;
            }

            WearAni.Reset();
            WearAni.Play(WearAniName);
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnClick()
        {
            // A selected item ignores clicks, so tapping the current title does not reload the
            // panel.
            if (ButtonTitle.Selected)
            {
                return;
            }

            if (_clickFunc != null)
            {
                await _clickFunc.Invoke(this, _buttonIndex);
            }
        }
    }
}
