/*
 * Detail panel for the selected hero, with two tabs. The property tab shows the level, an
 * experience slider and six property rows with stars; the description tab shows a name and text
 * taken from a photo album handbook. OnRefresh must receive the hero's list index as an int: it
 * resolves the NPC id, fills the property tab through ResetPropertyText, searches the handbooks
 * for a matching name and description, and switches back to the property tab. Experience-change
 * events redraw the property tab for the stored NPC id, and the add button opens HeroUpgradePanel
 * for that id.
 */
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
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.UI.Common.Badge;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using XlsxConvert.Auto.NpcConf;

namespace Hotfix.Game.UI.Hero
{
    public class HeroPropertyPanelItem : UIItem
    {
        //data
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly PhotoAlbumModule _photoAlbumModule = GetModule<PhotoAlbumModule>();
        /// <summary>
        /// NPC id of the hero on display; OnRefresh sets it, and both ResetPropertyText and the
        /// add-experience button read it, so they always act on the last refreshed hero.
        /// </summary>
        private int _npcId;
        
        [Component("Property")]
        public Animation PropertyAni;
        
        [Component("Property/ExpSlider")]
        public Animation ExpSliderAni;

        [GameObject("Property")]
        public GameObject Property;
        
        [GameObject("DescContent")]
        public GameObject DescContent;
        
        [Component("ButtonProperty")]
        public UIButton ButtonProperty;
        
        [Component("ButtonDesc")]
        public UIButton ButtonDescContent;
        
        [Component("Property/ExpSlider")]
        public UISlider ExpSlider;

        [Component("Property/ExpSlider/ButtonAdd")]
        public Transform ButtonAddExp;
        
        [Component("Property/ExpSlider/Icon/TextLevel")]
        public UIText Level;
        
        [Component("Property/ExpSlider/TextValue")]
        public UIText Exp;
        
        [SubView("Property/Build")]
        public HeroPropertyItem Build;
        
        [SubView("Property/Plant")]
        public HeroPropertyItem Plant;
        
        [SubView("Property/Cooking")]
        public HeroPropertyItem Cooking;
        
        [SubView("Property/Felling")]
        public HeroPropertyItem Felling;
        
        [SubView("Property/Friend")]
        public HeroPropertyItem Friend;
        
        [SubView("Property/Combat")]
        public HeroPropertyItem Combat;
        
        [SubView("Property/ExpSlider/Badge", 0, 0, false, "HeroWindow")]
        public BadgeViewV1 BadgeExpSlider;
        
        [Component("DescContent/TextName")]
        public UIText TextName;
        
        [Component("DescContent/TextDesc")]
        public UIText TextDesc;
        
        protected override async UniTask<bool>OnOpen(object context)
        {
            RegisterGuideElement();
            return await base.OnOpen(context);
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            // Any context other than an int index logs an error and returns false without changing
            // the display.
            if (context is int npcIndex)
            {
                // Handbook ids come from the album's open tab info under key 1; if that entry is
                // missing, the refresh fails before the NPC id changes.
                if (!_photoAlbumModule.GetOpenTabInfo().TryGetValue(1, out var handbookIds))
                {
                    Debug.LogError("HeroPropertyPanel OnRefresh get handbookIds fail!");
                    return false;
                }
                _npcId = _heroModule.GetNpcId(npcIndex);
                // The property tab is redrawn before the handbook search, so it updates even when
                // no handbook matches.
                ResetPropertyText();
                // A handbook belongs to this hero when the last entry of its goods list equals the
                // NPC id, and the first match wins. If no handbook matches, the name and
                // description keep whatever they showed before.
                foreach (var handbookId in handbookIds)
                {
                    var goodList = _photoAlbumModule.GetGoodsList(handbookId);
                    if (goodList != null && goodList.Count > 0 && _npcId == goodList[^1])
                    {
                        var handbookInfo = _photoAlbumModule.GetHandBookInfo(handbookId);
                        // A matching handbook with no info ends the search and leaves both texts
                        // unchanged.
                        if (handbookInfo == null)
                        {
                            break;
                        }
                        // An empty key becomes empty text instead of being passed to localization.
                        TextName.text = string.IsNullOrEmpty(handbookInfo.Name)
                            ? ""
                            : LocalizationUtils.GetLocalizedText(handbookInfo.Name);
                        TextDesc.text = string.IsNullOrEmpty(handbookInfo.Describe)
                            ? ""
                            : LocalizationUtils.GetLocalizedText(handbookInfo.Describe);
                        break;
                    }
                }
                // Every successful refresh, including a switch to another hero, returns to the
                // property tab.
                SwitchContent(true);
                return await base.OnRefresh(context);
            }
            Debug.LogError("HeroPropertyPanel OnRefresh invalid context!");
            return false;
        }

        public void PlayAnimation()
        {
            PropertyAni.Reset();
            PropertyAni.Play();
            ExpSliderAni.Reset();
            ExpSliderAni.Play();
            Build.PlayAnimation();
            Cooking.PlayAnimation();
            Felling.PlayAnimation();
            Plant.PlayAnimation();
            Combat.PlayAnimation();
            Friend.PlayAnimation();
        }

        /// <summary>
        /// Reads the experience, the level record and the NPC record; if the level or NPC record is
        /// missing, the whole tab is left as it was. The slider maximum is the Exp of the current
        /// level's record, so 40 experience against a level record of 100 shows 40/100 and a bar
        /// filled to 40%.
        /// </summary>
        private void ResetPropertyText()
        {
            var exp = _heroModule.GetHeroProperty(_npcId, NpcPropertyType.Exp);
            var level = NpcUtils.GetLevelRecord(_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Level));
            var hero = NpcUtils.GetNpcRecord(_npcId);
            if (level == null || hero == null)
            {
                return;
            }

            ExpSlider.maxValue = level.Exp;
            ExpSlider.value = exp;
            Exp.text = $"{exp}/{level.Exp}";
            Level.text = $"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Level)}";
            // Each row passes its own fixed id, 101 to 106, so that GetPropertyStars can find
            // which of the record's attribute slots the row occupies.
            Build.RefreshUI($"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Build)}", GetPropertyStars(hero, 101));
            Cooking.RefreshUI($"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Cooking)}", GetPropertyStars(hero, 102));
            Felling.RefreshUI($"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Felling)}", GetPropertyStars(hero, 103));
            Plant.RefreshUI($"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Plant)}", GetPropertyStars(hero, 104));
            Combat.RefreshUI($"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Combat)}", GetPropertyStars(hero, 105));
            Friend.RefreshUI($"{_heroModule.GetHeroProperty(_npcId, NpcPropertyType.Friend)}", GetPropertyStars(hero, 106));
        }

        /// <summary>
        /// Returns the star count of the first of the four attribute slots whose id equals
        /// propertyType, or 0 when no slot matches. For example, if Attribute2 is 103 and Star2 is
        /// 2, the Felling row shows two stars.
        /// </summary>
        private int GetPropertyStars(NpcConf_Npc_Record record, int propertyType)
        {
            if (propertyType == record.Attribute1)
            {
                return record.Star1;
            }
            if (propertyType == record.Attribute2)
            {
                return record.Star2;
            }
            if (propertyType == record.Attribute3)
            {
                return record.Star3;
            }
            if (propertyType == record.Attribute4)
            {
                return record.Star4;
            }
            return 0;
        }

        /// <summary>
        /// Redraws for the stored NPC id on any experience-change event, without checking which
        /// hero the event concerns.
        /// </summary>
        [Event(EventIdDef.NpcExpChange)]
        public void OnHeroExpChanged(IEvent e)
        {
            ResetPropertyText();
        }
        
        [ComponentEvent("ButtonProperty", ViewDef.ViewEventType.ButtonClick,
            0, 0, false, SoundIdDef.UIClick)]
        public void OnBtnPropertyClick()
        {
            SwitchContent(true);
        }
        
        [ComponentEvent("ButtonDesc", ViewDef.ViewEventType.ButtonClick,
            0, 0, false, SoundIdDef.UIClick)]
        public void OnBtnDescClick()
        {
            SwitchContent(false);
        }

        /// <summary>
        /// Shows exactly one of the two content objects and marks the matching tab button as
        /// selected.
        /// </summary>
        private void SwitchContent(bool isShowProperty)
        {
            Property.SetActive(isShowProperty);
            DescContent.SetActive(!isShowProperty);
            ButtonProperty.Selected = isShowProperty;
            ButtonDescContent.Selected = !isShowProperty;
        }

        [ComponentEvent("Property/ExpSlider/ButtonAdd", ViewDef.ViewEventType.ButtonClick,
            0, 0, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnAddExpClick()
        {
            // Opens the upgrade panel on top for the NPC id currently shown, bound to this item's
            // destroy token.
            await View.CreateTopView<HeroUpgradePanel>(GetDestroyCancellationToken(), _npcId);
        }
        
        private void RegisterGuideElement()
        {
            var guideModule = View.GetModule<GuideModule>();
            guideModule.RegisterElement("ButtonHeroAddExp", ButtonAddExp.transform);
        }

        private void UnRegisterGuideElement()
        {
            var guideModule = View.GetModule<GuideModule>();
            guideModule.UnRegisterElement("ButtonHeroAddExp");
        }
        
        /// <summary>
        /// Removes the guide key that OnOpen registered.
        /// </summary>
        protected override bool OnClose()
        {
            UnRegisterGuideElement();
            return base.OnClose();
        }
    }
}
