/*
 * A level-up popup that shows a hero's new level and six stats, each with its value before the
 * upgrade and the amount gained. It reads the current stats from HeroModule and subtracts each
 * change in the context's dictionary to get the earlier values. It registers its close button with
 * the guide module after a successful open and removes it on close. Closing plays the panel close
 * animation once and then recycles the dialog.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Npc;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Hero
{
    [Asset("Assets/Bundles/UI/UIView/Hero/Prefabs/UpgradeDialog.prefab")]
    [Sound(SoundIdDef.LevelUp)]
    [UIView("Dialog")]
    public class UpgradeDialog : UIPanel
    {
        #region Component
        
        [Component("SafeArea/ImageLevel/TextLevel")]
        public UIText TextLevel;
        [Component("SafeArea/Build/TextCount")]
        public UIText Build;
        [Component("SafeArea/Build/TextAdd")]
        public UIText BuildAdd;
        [Component("SafeArea/Cooking/TextCount")]
        public UIText Cooking;
        [Component("SafeArea/Cooking/TextAdd")]
        public UIText CookingAdd;
        [Component("SafeArea/Felling/TextCount")]
        public UIText Felling;
        [Component("SafeArea/Felling/TextAdd")]
        public UIText FellingAdd;
        [Component("SafeArea/Plant/TextCount")]
        public UIText Plant;
        [Component("SafeArea/Plant/TextAdd")]
        public UIText PlantAdd;
        [Component("SafeArea/Friend/TextCount")]
        public UIText Friend;
        [Component("SafeArea/Friend/TextAdd")]
        public UIText FriendAdd;
        [Component("SafeArea/Combat/TextCount")]
        public UIText Combat;
        [Component("SafeArea/Combat/TextAdd")]
        public UIText CombatAdd;
        [Component("SafeArea/CloseButton")]
        public Transform CloseButton;

        #endregion

        protected override UniTask<bool> OnOpen(object context)
        {
            // An invalid context logs an error and fails before any text is set or any guide
            // element is registered.
            if (context is not HeroUpgradeContext upgradeContext)
            {
                Debug.LogError("UpgradeDialog OnOpen invalid context!");
                return UniTask.FromResult(false);
            }
            
            TextLevel.text = $"{upgradeContext.Level}";
            SetProperty(upgradeContext.NpcId, upgradeContext.PropertyChangeDic);
            
            // Registration happens only after the texts are filled from a valid context.
            RegisterGuideElement();
            
            return base.OnOpen(context);
        }
        
        /// <summary>
        /// Keys in propertyDic are cast to NpcPropertyType and values are the gain for that stat.
        /// </summary>
        private void SetProperty(int npcId, Dictionary<int, int> propertyDic)
        {
            // 当前值
            var build = _heroModule.GetHeroProperty(npcId, NpcPropertyType.Build);
            var cooking = _heroModule.GetHeroProperty(npcId, NpcPropertyType.Cooking);
            var felling = _heroModule.GetHeroProperty(npcId, NpcPropertyType.Felling);
            var plant = _heroModule.GetHeroProperty(npcId, NpcPropertyType.Plant);
            var combat = _heroModule.GetHeroProperty(npcId, NpcPropertyType.Combat);
            var friend = _heroModule.GetHeroProperty(npcId, NpcPropertyType.Friend);
            
            // A stat missing from the dictionary keeps its current value, and its Add text is not
            // written here.
            foreach (var kv in propertyDic)
            {
                var changeValue = kv.Value;
                // Keys that match none of the six cases are ignored.
                switch ((NpcPropertyType)kv.Key)
                {
                    case NpcPropertyType.Build:
                        // For example, a current Build of 15 with a change of 3 shows 12 as the
                        // count and "+3" as the gain.
                        build -= changeValue;
                        BuildAdd.text = $"+{changeValue}";
                        break;
                    case NpcPropertyType.Cooking:
                        cooking -= changeValue;
                        CookingAdd.text = $"+{changeValue}";
                        break;
                    case NpcPropertyType.Felling:
                        felling -= changeValue;
                        FellingAdd.text = $"+{changeValue}";
                        break;
                    case NpcPropertyType.Plant:
                        plant -= changeValue;
                        PlantAdd.text = $"+{changeValue}";
                        break;
                    case NpcPropertyType.Combat:
                        combat -= changeValue;
                        CombatAdd.text = $"{changeValue}";
                        break;
                    case NpcPropertyType.Friend:
                        friend -= changeValue;
                        FriendAdd.text = $"{changeValue}";
                        break;
                }
            }

            // These are the values before the upgrade, after each change has been subtracted.
            Build.text = $"{build}";
            Cooking.text = $"{cooking}";
            Felling.text = $"{felling}";
            Plant.text = $"{plant}";
            Combat.text = $"{combat}";
            Friend.text = $"{friend}";
        }
        
        [ComponentEvent("SafeArea/CloseButton", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Guards against a repeated close during the animation or after the object is gone.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            // The close animation must finish before Recycle runs.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        private void RegisterGuideElement()
        {
            GetModule<GuideModule>().RegisterElement("CloseLevelButton", CloseButton);
        }

        private void UnRegisterGuideElement()
        {
            GetModule<GuideModule>().UnRegisterElement("CloseLevelButton");
        }

        protected override bool OnClose()
        {
            // Removes the close-button registration made in OnOpen.
            UnRegisterGuideElement();
            return base.OnClose();
        }

        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private bool _isClickClose;
    }
}
