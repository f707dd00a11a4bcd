/*
 * A list cell for one hero slot. It is opened with an int index, from which it resolves the npc id
 * through HeroModule, checks whether that hero is unlocked, shows or hides the lock overlay, loads
 * the icon and fills in the level text. The npc id and unlock state cached at open are reused by
 * the level refresh and by the click handler. A click on a locked hero shows a tip dialog. A click
 * on an unlocked hero is passed to the owner's callback set through SetClickAction, unless the
 * item is already selected. The owner also drives the selection state through ChangeSelected.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.UI.Setting;
using UnityEngine;
using vFrame.UI;
using UnityEngine.UI;
using System;
using Hotfix.Engine.Base.Extensions.UnityEngine;

namespace Hotfix.Game.UI.Hero
{
    public class HeroItem : UIItem
    {
        #region Component

        [GameObject("Locked")]
        public GameObject Locked;

        [Component("/")]
        public UIButton Button;

        [Component("/")]
        public Animation Ani;

        [Component("Mask/Icon")]
        public UIImage Icon;

        [Component("ImageLevel/Value")]
        public UIText Level;

        #endregion

        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be the item's int index; any other value logs an error and reports
            // failure without calling base.
            if (context is int itemIndex)
            {
                _index = itemIndex;
                // The npc id and unlock flag are cached here, so OnRefresh and OnHeroClick keep
                // using the state read at the last open.
                _npcId = _heroModule.GetNpcId(_index);
                _isUnlocked = _heroModule.IsNpcUnlocked(_npcId);
                Locked.SetActive(!_isUnlocked);
                Icon.sprite = LoadAsset<Sprite>(NpcUtils.GetNpcIconPath(_npcId));
                
                RefreshLevel();
                return base.OnOpen(context);
            }

            Debug.LogError("HeroItem OnOpen invalid context!");
            return UniTask.FromResult(false);
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            RefreshLevel();
            return base.OnRefresh(context);
        }

        private void RefreshLevel()
        {
            // Locked heroes get empty text. For an unlocked hero at level 5 this shows "LV "
            // followed by 5 in rich-text size 24.
            Level.text = _isUnlocked ? $"LV <size=24>{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Level)}</size>" : "";
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnHeroClick()
        {
            // A locked hero only shows the introduction tip and never reaches the click callback.
            if (!_isUnlocked)
            {
                await View.CreateTopView<TipDialog>(GetDestroyCancellationToken(), (object)LocalizationUtils.GetLocalizedText("ID_HANDBOOK_CHARACTER_INTRODUCE"));
                return;
            }

            // Clicking the item that is already selected does nothing, so the callback only runs
            // when the selection would change.
            if (Button.Selected)
            {
                return;
            }

            if (_clickFunc == null)
            {
                return;
            }

            // The owner receives both this item and its index, so it can change selection or play
            // the animation on this item.
            await _clickFunc(this, _index);
        }

        public void PlayAnimation()
        {
            Ani.Reset();
            Ani.Play();
        }

        public void ChangeSelected(bool selected)
        {
            if (Button.Selected == selected)
            {
                return;
            }

            // Writes the selection only when it differs from the current state.
            Button.Selected = selected;
        }

        public void SetClickAction(Func<HeroItem, int, UniTask> clickFunc)
        {
            // Replaces any earlier callback; passing null makes clicks on unlocked heroes do
            // nothing.
            _clickFunc = clickFunc;
        }

        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private int _index;
        private int _npcId;
        private bool _isUnlocked;
        private Func<HeroItem, int, UniTask> _clickFunc;
    }
}
