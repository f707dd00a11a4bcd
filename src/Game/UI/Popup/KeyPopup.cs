/*
 * Shows progress toward the number of keys an area needs, with a send button to activate the area.
 * Opening stores the Area, sets the slider maximum and the required count, then draws the current
 * scene key count. UpdateView reruns on every SceneKeyChange event. The button panel is visible
 * only once the current count reaches the requirement.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/KeyPopup.prefab")]
    public class KeyPopup : UIObject
    {
        private const float ProgressWidth = 227f;

        private readonly AreaModule _areaModule = GetModule<AreaModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private Area _area;

        [GameObject("PanelBG")]
        public GameObject PanelBg;

        [Component("SliderProgress")]
        public UISlider SliderProgress;

        [Component("SliderProgress/TextKeyProgress")]
        public UIText TextKeyProgress;
        
        [Component("PanelBG/ButtonSend/TextKeyCount")]
        public UIText TextKeyCount;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _area = context as Area;
            SliderProgress.maxValue = _area.Keys;
            TextKeyCount.text = $"{_area.Keys}";
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var key = _sceneModule.CurrentKey;
            PanelBg.SetActive(key >= _area.Keys);
            SliderProgress.value = key;
            // The text is capped at the requirement. For an area needing 5 keys, holding 7 shows
            // "5/5" and holding 3 shows "3/5".
            TextKeyProgress.text = $"{(key < _area.Keys ? key : _area.Keys)}/{_area.Keys}";

        }

        [Event(EventIdDef.SceneKeyChange)]
        public void OnSceneKeyChange(IEvent e)
        {
            UpdateView();
        }

        [ComponentEvent("PanelBG/ButtonSend")]
        public void OnSendClick()
        {
             // Activates the area by id. The popup does not hide or recycle itself here.
             _areaModule.ActiveArea(_area.Id);
        }
    }
}
