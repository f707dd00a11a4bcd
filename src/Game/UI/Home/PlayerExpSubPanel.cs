/*
 * Shows the current scene's level and experience progress. It reads two integer scene properties,
 * used as the level and the current experience, and compares them with the experience required by
 * that level's config. The view is built on open and rebuilt whenever an Exp resource-added event
 * arrives.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using XlsxConvert.Auto.LevelConf;

namespace Hotfix.Game.UI.Home
{
    public class PlayerExpSubPanel : UIItem
    {
        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();

        [Component("Progress")]
        public UISlider Slider;

        [Component("Progress/Icon")]
        public Transform Icon;

        [Component("Progress/Icon/TextLevel")]
        public UIText TextLevel;

        [Component("Progress/TextExp")]
        public UIText TextExp;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            UpdateView();
            return true;
        }

        /// <summary>
        /// Writes "current/required" text and sets the slider's range to the required experience.
        /// For example, 300 experience at a level needing 1000 shows "300/1000" with the slider at
        /// 300 of 1000. When the required experience is 100000 or more, the font size is set to 22.
        /// </summary>
        private void UpdateView()
        {
            var level = _sceneModule.CurrentScene.GetIntProperty(102, 0);
            TextLevel.text = level.ToString();
            var curExp = _sceneModule.CurrentScene.GetIntProperty(103, 0);

            LevelConf_Level_Record conf = LevelUtils.GetLevelConfig(_sceneModule.CurrentSceneId, level);
            TextExp.text = $"{curExp}/{conf.Exp}";
            if (conf.Exp >= 100000) //超过10万，显示的时候调小字体
            {
                TextExp.GetComponent<UIText>().fontSize = 22;
            }
            Slider.maxValue = conf.Exp;
            Slider.value = curExp;
        }

        [Event(EventIdDef.ResourcesAddRefresh)]
        public void OnResourcesCountChanged(IEvent e)
        {
            // The context is cast to ResourceAddedEventContext, so any other context type throws;
            // non-Exp resources are ignored.
            var resourceType = ((ResourceAddedEventContext)e.GetContext()).ResourceType;
            if (resourceType != ResourceType.Exp)
            {
                return;
            }
            // Replays the icon animation before the numbers are refreshed.
            AnimationUtils.ResetAndPlay(Icon, true);
            UpdateView();
        }
        
        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
