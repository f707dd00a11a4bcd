/*
 * Shows the hero window: a scrollable list of NPC heroes, a large portrait and a detail panel for
 * the selected hero, and six sliders, one per property type, whose values come from the hero
 * module and whose icons open a tip popup. OnOpen initializes the sliders with CreateTipPopup as
 * their tip callback, then sizes and rebuilds the hero list. As each list item is enabled,
 * OnItemEnable wires its click handler and silently selects the item whose index matches
 * _selectedIndex. Selecting a hero, by click or automatically, goes through ChangeHeroSelected to
 * swap the highlight and portrait, and then refreshes HeroPropertyPanelItem with the same index.
 * Upgrade events refresh the selected item and the sliders, and guide elements are registered on
 * open and removed on close.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using XlsxConvert.Auto.NpcConf;

namespace Hotfix.Game.UI.Hero
{
    [Asset("Assets/Bundles/UI/UIView/Hero/Prefabs/HeroPanel.prefab")]
    [UIView("Window")]
    public class HeroPanel : UIPanel
    {
        /// <summary>
        /// Title color for every tip popup; the body lines use _tipTextColor instead.
        /// </summary>
        private static readonly Color TipTitleColor = Color.white;
        
        private readonly HeroModule _heroModule = GetModule<HeroModule>();

        [Component("SafeArea/PanelBG/ImageNPC")]
        public UIImage ImageNpc;
        
        [Component("SafeArea/PanelBG/PropertyPanel/ButtonTip")]
        public RectTransform TipTrans;
        
        [SubView("SafeArea/PanelBG/HeroPropertyPanel")]
        public HeroPropertyPanelItem PropertyPanelItem;
        
        [Component("SafeArea/PanelBG/HeroPropertyPanel/Property")]
        public Transform Property;
        
        [SubView("SafeArea/PanelBG/PropertyPanel/BuildCount")]
        public HeroPropertySlider Build;
        
        [SubView("SafeArea/PanelBG/PropertyPanel/PlantCount")]
        public HeroPropertySlider Plant;
        
        [SubView("SafeArea/PanelBG/PropertyPanel/CookingCount")]
        public HeroPropertySlider Cooking;
        
        [SubView("SafeArea/PanelBG/PropertyPanel/FellingCount")]
        public HeroPropertySlider Felling;
        
        [SubView("SafeArea/PanelBG/PropertyPanel/FriendCount")]
        public HeroPropertySlider Friend;
        
        [SubView("SafeArea/PanelBG/PropertyPanel/CombatCount")]
        public HeroPropertySlider Combat;

        [SubView("SafeArea/PanelBG/GridNPC/Viewport/Content")] 
        public UILayoutGroup<HeroItem> HeroGroup;
        
        [Component("SafeArea/PanelBG")]
        public Animation PanelBgAni;
        
        [Component("SafeArea/PanelBG/PropertyPanel")]
        public Animation PropertyAni;
        
        /// <summary>
        /// Currently highlighted list item; it is null until the first selection, so
        /// ChangeHeroSelected null-checks it before clearing its highlight.
        /// </summary>
        private HeroItem _oldSelected;
        private TipPopup _popup;
        
        /// <summary>
        /// Index of the hero that should appear selected; OnItemEnable compares each enabled item
        /// against it, so it must hold the right value before the list is rebuilt.
        /// </summary>
        private int _selectedIndex;

        private Color _tipTextColor;

        /// <summary>
        /// Set once closing starts so that a second click on the background or the close button
        /// neither replays the close animation nor recycles twice.
        /// </summary>
        private bool _isClickClose;

        protected override async UniTask<bool> OnOpen(object context)
        {
            ColorUtility.TryParseHtmlString("#CD8D3B", out _tipTextColor);
            // The initial selection is read before the list is built, because OnItemEnable selects
            // whichever item matches this index when that item is enabled.
            _selectedIndex = _heroModule.FindUnlockedNpcIndex();
            // Each slider reads its values now and keeps CreateTipPopup as its icon-click
            // callback, which it calls with its property type cast to int and the icon position.
            Build.Init(NpcPropertyType.Build, CreateTipPopup);
            Cooking.Init(NpcPropertyType.Cooking, CreateTipPopup);
            Felling.Init(NpcPropertyType.Felling, CreateTipPopup);
            Plant.Init(NpcPropertyType.Plant, CreateTipPopup);
            Combat.Init(NpcPropertyType.Combat, CreateTipPopup);
            Friend.Init(NpcPropertyType.Friend, CreateTipPopup);
            // The enable callback is installed before the list is sized and rebuilt, so that the
            // new items get their click handler and the matching item gets selected.
            HeroGroup.SetItemEnabledAction(OnItemEnable);
            HeroGroup.ItemCount = _heroModule.GetNpcCount();
            HeroGroup.ForceRebuildItems();
            RegisterGuideElement();
            return await base.OnOpen(context);
        }
        /// <summary>
        /// Refreshes the six sliders one after another, and each re-reads its value from the hero
        /// module.
        /// </summary>
        private async UniTask SetPropertyCount()
        {
            await Build.Refresh();
            await Cooking.Refresh();
            await Felling.Refresh();
            await Plant.Refresh();
            await Combat.Refresh();
            await Friend.Refresh();
        }

        private async UniTask OnHeroItemClick(HeroItem item, int index)
        {
            await OnHeroItemClick(item, index, true);
        }

        /// <summary>
        /// Animation is skipped when the selection comes from OnItemEnable rather than a user
        /// click; the highlight and portrait are updated before the detail panel is refreshed with
        /// the same index.
        /// </summary>
        private async UniTask OnHeroItemClick(HeroItem item, int index, bool isPlayAnimation)
        {
            if (isPlayAnimation)
            {
                PlayAnimation(item);
            }
            await ChangeHeroSelected(item, index);
            await PropertyPanelItem.Refresh(index);
        }

        /// <summary>
        /// Resets and replays the background, property-panel, detail-panel and clicked-item
        /// animations and all six slider animations together.
        /// </summary>
        private void PlayAnimation(HeroItem item)
        {
            PanelBgAni.Reset();
            PanelBgAni.Play();
            PropertyAni.Reset();
            PropertyAni.Play();
            PropertyPanelItem.PlayAnimation();
            item.PlayAnimation();
            Build.PlayAnimation();
            Cooking.PlayAnimation();
            Felling.PlayAnimation();
            Plant.PlayAnimation();
            Combat.PlayAnimation();
            Friend.PlayAnimation();
        }

        /// <summary>
        /// Layout-group callback for each enabled item: it opens the item with its index and hooks
        /// up the two-argument click handler. It then either selects the item without animation or
        /// clears its highlight, so that only the item at _selectedIndex looks selected.
        /// </summary>
        private async UniTaskVoid OnItemEnable(HeroItem hero, int index)
        {
            await hero.Open(index);
            hero.SetClickAction(OnHeroItemClick);
            if (index == _selectedIndex)
            {
                await OnHeroItemClick(hero, index, false);
            }
            else
            {
                hero.ChangeSelected(false);
            }
        }

        /// <summary>
        /// Stores the new index and moves the highlight from the previous item to this one;
        /// clicking the same item clears its highlight and then sets it again. It then loads the
        /// portrait sprite from the drawing path of the NPC id at this index.
        /// </summary>
        private async UniTask ChangeHeroSelected(HeroItem selectedHero, int index)
        {
            _selectedIndex = index;
            _oldSelected?.ChangeSelected(false);
            selectedHero.ChangeSelected(true);
            _oldSelected = selectedHero;
            ImageNpc.sprite = await LoadAssetAsync<Sprite>(NpcUtils.GetNpcDrawPath(_heroModule.GetNpcId(index)));
        }

        [Event(EventIdDef.NpcUpgrade)]
        public async UniTaskVoid OnHeroUpgrade(IEvent e)
        {
            // Only upgrade events that carry a HeroUpgradeContext are handled; any other context
            // is ignored.
            if (e.GetContext() is not HeroUpgradeContext)
            {
                return;
            }

            // Before any item has been selected, the item refresh is skipped, but the sliders are
            // still updated.
            if (_oldSelected != null)
            {
                await _oldSelected.Refresh();
            }
            await SetPropertyCount();
        }

        [ComponentEvent("SafeArea/PanelBG/PropertyPanel/ButtonTip", ViewDef.ViewEventType.ButtonClick,
            0, 0, false, SoundIdDef.UIOpen2)]
        public async UniTaskVoid OnBtnTipClick()
        {
            // Passing -1 asks CreateTipPopup for the general explanation tip, with an empty title,
            // placed at the tip button.
            await CreateTipPopup(-1, TipTrans.position);
        }
        
        /// <summary>
        /// Builds the tip for one property type when called from a slider icon, or the general tip
        /// when given -1, then opens TipPopup as a child of this panel. For a property type it
        /// lists the current bonuses from the module's three hero attribute slots. When another
        /// level exists, it adds a heading and the three bonuses from that level's attribute
        /// record.
        /// </summary>
        private async UniTask CreateTipPopup(int properType, Vector3 position)
        {
            string title;
            var tipContents = new List<TextProperty>();
            if (properType != -1)
            {
                // A type with no title entry produces no popup at all.
                if (!NpcPropertyDef.PropertyTitle.TryGetValue((NpcPropertyType)properType, out var s))
                {
                    return;
                }

                title = LocalizationUtils.GetLocalizedText(s);
                var property = _heroModule.GetPropertyCount((NpcPropertyType)properType);
                // When the module has no data for this type, the popup still opens and shows only
                // the title.
                if (property != null)
                {
                    // Slots 0, 1 and 2 map to HeroAttribute, HeroAttributeB and HeroAttributeC;
                    // GenerateTipTextProperty drops any slot whose id or value is not positive or
                    // has no localization.
                    for (var i = 0; i < 3; i++)
                    {
                        var hero = i switch
                        {
                            0 => property.HeroAttribute,
                            1 => property.HeroAttributeB,
                            _ => property.HeroAttributeC
                        };
                        if (GenerateTipTextProperty(hero.AttributeType, hero.AttributeUp,
                                out var tipGen))
                        {
                            tipContents.Add(tipGen);
                        }
                    }

                    // The next level is shown only when NextLevelExp is positive and a record
                    // exists for Level + 1; for example, level 3 looks up the record for level 4.
                    if (property.NextLevelExp > 0)
                    {
                        var attributeRecord =
                            NpcUtils.GetAttributeRecord(properType, property.Level + 1);
                        if (attributeRecord != null)
                        {
                            // modify last tip
                            if (tipContents.Count > 0)
                            {
                                // The last current bonus is taken out and written back with
                                // IsAppendEmptyLine set, which puts a blank line between the
                                // current bonuses and the next-level block.
                                var lastTip = tipContents[^1];
                                lastTip.IsAppendEmptyLine = true;
                                tipContents.RemoveAt(tipContents.Count - 1);
                                tipContents.Add(lastTip);
                            }
                            tipContents.Add(new TextProperty(LocalizationUtils.GetLocalizedText("ID_PROPERTY_NEXT_TIP"), 
                                _tipTextColor));
                            // Attribute1/UP1, Attribute2/UP2 and Attribute3/UP3 are paired by
                            // index and filtered the same way as the current bonuses.
                            for (var i = 0; i < 3; i++)
                            {
                                var attributeId = i switch
                                {
                                    0 => attributeRecord.Attribute1,
                                    1 => attributeRecord.Attribute2,
                                    _ => attributeRecord.Attribute3
                                };
                                var attributeValue = i switch
                                {
                                    0 => attributeRecord.UP1,
                                    1 => attributeRecord.UP2,
                                    _ => attributeRecord.UP3
                                };
                                if (GenerateTipTextProperty(attributeId, attributeValue, out var tipGen))
                                {
                                    tipContents.Add(tipGen);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                title = "";
                tipContents.Add(new TextProperty(LocalizationUtils.GetLocalizedText("ID_PROPERTY_COUNT_TIP"),
                    _tipTextColor));
            }
            // The last argument is true only for per-property tips, not for the general one.
            var context = new TipContext(
                new TextProperty(title, TipTitleColor), position,
                tipContents,
                properType != -1);
            // Each call creates a new popup under this panel's transform and keeps the reference
            // in _popup.
            _popup = await CreateSubView<TipPopup>(Transform, context);
        }

        /// <summary>
        /// Turns one attribute id and raw value into a localized line, and returns false when
        /// either number is not positive or the id has no localization entry. Id 6 shows the value
        /// divided by 1000 and truncated, so 2500 becomes 2. Other ids show a percentage of
        /// value/10: multiples of 10 give a whole number (200 becomes 20%), and any other value
        /// uses one decimal in percent format (125 becomes 12.5%, laid out by the current culture).
        /// </summary>
        private bool GenerateTipTextProperty(int attrId, int attrValue, out TextProperty textProperty)
        {
            if (attrId <= 0 || attrValue <= 0
                || !NpcAttributeDef.AttributeLocalization.TryGetValue((NpcAttributeType)attrId, out var localized))
            {
                textProperty = default;
                return false;
            }

            string valueText;
            if (attrId == 6)
            {
                valueText = $"{(int)(attrValue * 0.001f)}";
            }
            else
            {
                valueText = attrValue % 10 == 0
                    ? $"{(int)(attrValue * 0.1f)}%"
                    : $"{attrValue * 0.001f:P1}";
            }

            textProperty = new TextProperty(LocalizationUtils.GetLocalizedText(localized,  valueText),
                _tipTextColor);
            return true;
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, 
            0, 0, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Clicks on the root and on the close button both land here; the flag and the null
            // GameObject check stop a second close once one has started or once the panel is gone.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            // The close animation runs with the panel's destroy token, and Recycle is called only
            // after the animation has been awaited.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        /// <summary>
        /// Exposes the tip button and the property content to the guide module under fixed keys;
        /// UnRegisterGuideElement removes the same keys, so the two sets of names must stay in
        /// sync.
        /// </summary>
        private void RegisterGuideElement()
        {
            var guideModule = View.GetModule<GuideModule>();
            guideModule.RegisterElement("HeroTipsButton", TipTrans.transform);
            guideModule.RegisterElement("HeroAttributeContent", Property.transform);
        }

        private void UnRegisterGuideElement()
        {
            var guideModule = View.GetModule<GuideModule>();
            guideModule.UnRegisterElement("HeroTipsButton");
            guideModule.UnRegisterElement("HeroAttributeContent");
        }
        
        /// <summary>
        /// Guide entries are removed before the base close runs.
        /// </summary>
        protected override bool OnClose()
        {
            UnRegisterGuideElement();
            return base.OnClose();
        }
    }
}
