/*
 * A window for leveling up one hero with exp books. It is opened with an npc id. It fills an exp
 * bar from the hero's level record, then the title and icon, and a recycled list of the exp books
 * the player holds, sorted by id. Each list cell is opened with the npc id, the hero's current
 * level and one book id. Its click reports whether the use succeeded; the bar is then redrawn and,
 * in one case, the list is rebuilt. An NpcUpgrade event opens an UpgradeDialog on top and recycles
 * any earlier one. Guide elements for the close button and the first list cell are registered
 * while the panel is up and removed again on close or cell disable.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Base.Components;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.UI;
using Game.Constant;

namespace Hotfix.Game.UI.Hero
{
    [Asset("Assets/Bundles/UI/UIView/Hero/Prefabs/HeroUpgradePanel.prefab")]
    [UIView("Window")]
    public class HeroUpgradePanel : UIPanel
    {
        #region Component

        [Component("SafeArea/PanelBG/Title")]
        public UIText Title;

        [Component("SafeArea/PanelBG/Head/Mask/Icon")]
        public UIImage Icon;

        [Component("SafeArea/PanelBG/HeroExpSlider")]
        public UISlider ExpSlider;

        [Component("SafeArea/PanelBG/HeroExpSlider/Icon/TextLevel")]
        public UIText TextLevel;

        [Component("SafeArea/PanelBG/HeroExpSlider/TextValue")]
        public UIText TextExp;

        [Component("SafeArea/PanelBG/GridItem/TextTip")]
        public UIText TextTip;

        [Component("SafeArea/PanelBG/ButtonClose")]
        public Transform ButtonClose;
        
        [SubView("SafeArea/PanelBG/GridItem/Viewport/Content")]
        public UILayoutGroup<ExpBookItem> ExpBookGroup;
        #endregion

        protected override async UniTask<bool> OnOpen(object context)
        {
            // The close button is registered before the context is checked; OnClose removes it.
            RegisterGuideElement();
            
            if (context is int npcId)
            {
                _npcId = npcId;
                
                // Opening fails when the hero's current level has no level record.
                if (!SetExpSliderValue())
                {
                    return false;
                }

                // The enable and disable handlers are attached before InitExpBookIds sizes the
                // list.
                ExpBookGroup.SetItemEnabledAction(OnItemEnabled);
                ExpBookGroup.SetItemDisabledAction(OnExpItemDisabled);
                InitExpBookIds();
                
                Title.text = GoodsUtils.GetGoodsName(_npcId);
                Icon.sprite = await LoadAssetAsync<Sprite>(NpcUtils.GetNpcIconPath(_npcId));
                return await base.OnOpen(context);
            }
            
            Debug.LogError("HeroUpgradePanel OnOpen invalid context!");
            return false;
        }

        private void InitExpBookIds()
        {
            // Keeps the previous list size so the rebuild check below can compare old and new
            // counts.
            var count = _expBookIds.Count;
            _expBookIds.Clear();
            foreach (var kv in _expBookModule.GetAllExpBookToServer())
            {
                // Entries with a count of zero or less are skipped, so only books the player still
                // holds are listed.
                if (kv.Value <= 0)
                {
                    continue;
                }
                
                _expBookIds.Add(kv.Key);
            }
            
            // Sorting by id gives a fixed order whatever order the module's dictionary returns.
            _expBookIds.Sort();
            ExpBookGroup.ItemCount = _expBookIds.Count;
            TextTip.text = LocalizationUtils.GetLocalizedText(_expBookIds.Count > 0 ? "ID_LONG_PRESS_USE" : "ID_EMPTY_LIST");
            // A rebuild is forced when the list shrank (for example 3 to 2 after the last copy of
            // one book is used) or went from empty to filled (0 to 2). Any other change relies
            // only on the new ItemCount.
            if (_expBookIds.Count < count || (count == 0 && _expBookIds.Count > 0))
            {
                ExpBookGroup.ForceRebuildItems();
            }
        }

        private async UniTaskVoid OnItemEnabled(ExpBookItem item, int index)
        {
            // The level is read when the cell is enabled, so cells enabled after a level-up get
            // the new level.
            var itemContext = new ExpBookItemContext(_npcId, _heroModule.GetHeroProperty(_npcId, NpcPropertyType.Level), _expBookIds[index]);
            await item.Open(itemContext);
            // The click listener is attached only after the cell's Open has completed.
            item.SetOnClickListener(OnExpBookClick);
            if (index == 0)
            {
                // 如果此位置最后改变了，引导需要相应同步
                _guideModule.RegisterElement("ExpItemFirst", item.GetItemTransform());
            }
        }
        
        private void OnExpItemDisabled(ExpBookItem item, int index)
        {
            // Pairs with the registration in OnItemEnabled, so the guide never points at a
            // disabled first cell.
            if (index == 0)
            {
                _guideModule.UnRegisterElement("ExpItemFirst");
            }
        }

        private void OnExpBookClick(bool isUseSuccess)
        {
            // The bar is redrawn after every click, whether or not the use succeeded.
            SetExpSliderValue();
            if (!isUseSuccess && ExpSlider.maxValue > 0)    // 如果是尝试使用达到上限，不刷新列表
            {
                // The book list is re-read only when the use reports failure and the level
                // record's exp requirement is above zero.
                InitExpBookIds();
            }
        }

        private bool SetExpSliderValue()
        {
            var level = _heroModule.GetHeroProperty(_npcId, NpcPropertyType.Level);
            // With no record for the level, the method returns false and leaves all texts and the
            // bar unchanged.
            var record = NpcUtils.GetLevelRecord(level);
            if (record == null)
            {
                return false;
            }
            
            var curExp = _heroModule.GetHeroProperty(_npcId, NpcPropertyType.Exp);
            TextLevel.text = $"{level}";
            // For example, 30 exp against a requirement of 100 shows "30/100". The max is set
            // before the value, so a slider that clamps to its range does not cut the new value to
            // the old max.
            TextExp.text = $"{curExp}/{record.Exp}";
            ExpSlider.maxValue = record.Exp;
            ExpSlider.value = curExp;
            return true;
        }
        
        [Event(EventIdDef.NpcUpgrade)]
        public async UniTaskVoid OnHeroUpgrade(IEvent e)
        {
            // Events without a HeroUpgradeContext are ignored.
            if (e.GetContext() is not HeroUpgradeContext context)
            {
                return;
            }
            
            // Recycling the earlier dialog keeps this panel to one upgrade dialog at a time.
            if (_dialog != null)
            {
                _dialog.Recycle();
            }
            _dialog = await View.CreateTopView<UpgradeDialog>(GetDestroyCancellationToken(), context);
        }
        
        /// <summary>
        /// Bound both to the panel root and to the close button, so either one closes the panel.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // The flag stops a second close while the close animation is still playing; the null
            // check covers an already destroyed object.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
        
        private void RegisterGuideElement()
        {
            GetModule<GuideModule>().RegisterElement("HeroLevelUpCloseButton", ButtonClose.transform);
        }

        private void UnRegisterGuideElement()
        {
            GetModule<GuideModule>().UnRegisterElement("HeroLevelUpCloseButton");
        }

        protected override bool OnClose()
        {
            // Undoes the registration made at the start of OnOpen.
            UnRegisterGuideElement();
            return base.OnClose();
        }

        private readonly ExpBookModule _expBookModule = GetModule<ExpBookModule>();
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly GuideModule _guideModule = GetModule<GuideModule>();
        private readonly List<int> _expBookIds = new();
        
        private UpgradeDialog _dialog;
        private int _npcId;
        private bool _isClickClose;
    }
}
