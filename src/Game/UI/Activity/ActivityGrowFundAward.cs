using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using System;
using Clientproto;
using Game.Utils;
using UnityEngine;
using vFrame.UI;
using static Hotfix.Common.Constant.ViewDef;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.Activity
{
    /// <summary>
    /// One row of the growth fund: it shows the level needed and the power gained, with three
    /// states: level too low, ready to claim, and claimed.
    /// </summary>
    public class ActivityGrowFundAward : UIItem
    {
        [Component("ImageIcon")]
        public UIImage ImageIcon;
        
        [Component("OverImageIcon")]
        public UIImage OverImageIcon;
        
        [Component("ImageIcon/Button")]
        public UIButton RecvButton;
        
        [Component("ImageIcon/OverButton")]
        public UIButton NormalOverRecvButton;
        
        [Component("OverImageIcon/OverButton")]
        public UIButton OverRecvButton;
        
        [Component("ImageIcon/GainNumText/GainNumTextDesc")]
        public UIText GainNumTextDesc;
        
        [Component("OverImageIcon/OverGainNumText/OverGainNumTextDesc")]
        public UIText OverGainNumTextDesc;
        
        [Component("ImageIcon/LevelText/LevelTextDesc")]
        public UIText LevelTextDesc;
        
        [Component("OverImageIcon/OverLevelText/OverLevelTextDesc")]
        public UIText OverLevelTextDesc;
        
        [Component("ImageIcon/Button/RecvText/RecvTextDesc")]
        public UIText RecvTextDesc;

        [Component("OverImageIcon/OverButton/OverRecvText/OverHasRecvTextDesc")]
        public UIText OverHasRecvTextDesc;
        
        [Component("ImageIcon/OverButton/OverRecvText/OverLackLevelTextDesc")]
        public UIText OverLackLevelTextDesc;
        
        [Component("ImageIcon/PowerImage")]
        public UIImage PowerImage;
        
        [Component("OverImageIcon/OverPowerImage")]
        public UIImage OverPowerImage;
        
        private int _activityId;
        private int _curIndex;
        private int _num;
        private ActivityObj _actObj;
        private CommActAward _actAward;
        
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        
        private int _needLevel;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            // The context must be a Tuple of activity id and award index; anything else throws on
            // the next line.
            var tmp = context as Tuple<int, int>;
            _activityId = tmp.Item1;
            _curIndex = tmp.Item2;
            // Throws if the activity is not in ActDic, or if the index is outside AwardList.
            _actObj = _activityModule.ActDic[_activityId];
            _actAward = _actObj.AwardList[_curIndex];
            _num = _actAward.Spirit;
            _needLevel = _actAward.Level;
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            LevelTextDesc.text = LocalizationUtils.GetLocalizedText("ID_ACTIVITY_GROW_FUND_LEVEL",_actAward.Level);
            OverLevelTextDesc.text = LevelTextDesc.text;
            GainNumTextDesc.text = _actAward.Spirit.ToString();
            OverGainNumTextDesc.text = GainNumTextDesc.text;
            RecvTextDesc.text = LocalizationUtils.GetLocalizedText("ID_ACTIVITY_GROW_FUND_RECV");
            OverHasRecvTextDesc.text = LocalizationUtils.GetLocalizedText("ID_ACTIVITY_GROW_FUND_HAS_RECV");
            OverLackLevelTextDesc.text = LocalizationUtils.GetLocalizedText("ID_ACTIVITY_GROW_FUND_LACK_LEVEL");
            // Too low a level shows a lack-level button in place of the claim button.
            if (_needLevel > _sceneModule.CurrentLevel)
            {
                ImageIcon.gameObject.SetActive(true);
                OverImageIcon.gameObject.SetActive(false);
                NormalOverRecvButton.gameObject.SetActive(true);
                RecvButton.gameObject.SetActive(false);
            } else {
                // A claimed reward swaps to the Over image set, which has its own labels.
                if (_activityModule.CheckGrowFundHasRecv(_actObj.ActivityId,_curIndex))
                {
                    ImageIcon.gameObject.SetActive(false);
                    OverImageIcon.gameObject.SetActive(true);
                    OverHasRecvTextDesc.gameObject.SetActive(true);
                } else {
                    ImageIcon.gameObject.SetActive(true);
                    OverImageIcon.gameObject.SetActive(false);
                    NormalOverRecvButton.gameObject.SetActive(false);
                    RecvButton.gameObject.SetActive(true);
                }
            } 
            // The background image is loaded only when one is set; otherwise the prefab sprite
            // stays.
            if (!string.IsNullOrWhiteSpace(_actAward.ImageBg))
            {
                PowerImage.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/", _actAward.ImageBg));
                OverPowerImage.sprite = PowerImage.sprite;
            }
        }

        [ComponentEvent("ImageIcon/Button", ViewEventType.ButtonClick,
            soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid ClickButton()
        {
            // The level and claimability checks are repeated here because the row may be stale
            // since it was drawn.
            if (_needLevel > _sceneModule.CurrentLevel)
            {
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200101");
                return;
            }

            if (!_activityModule.CheckGrowFundCouldReceive(_activityId,_curIndex))
            {
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200161");
                return;
            }
            
            // The power is added to the scene locally before the award request is sent.
            GetModule<SceneModule>().AddSceneResources(ResourceType.Power, _num, 1000);
            _activityModule.GetGrowFundAward(_actObj.ActivityId,_curIndex);
             // The effect starts at the icon's world position and carries the same amount that was
             // granted.
             PlayEffect(PowerImage.transform.position, _num);
             await UpdateView();
        }
        
        
        private void PlayEffect(Vector3 pos, int num, int delay = 0)
        {
            var context = new UIPlayEffectEventContext(pos, delay);
            context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Power, num));
                
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(Hotfix.Game.Event.EventId.UIPlayEffectEvent, context);
        }
    }
}
