/*
 * Draws one milestone on the theme-island progress bar from a ThemeRewardContext and hosts that
 * milestone's reward item. OnOpen casts the context and builds the view, where the marker sprite
 * and the slider fill depend on whether the current points have reached this milestone and whether
 * it is the first or the last one. SetHandler has to be called before OnOpen, because UpdateView
 * passes the stored handler to the reward item.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Task;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.ThemeIsland
{
    [Asset("Assets/Bundles/UI/UIView/ThemeIsLand/Prefabs/ThemeSliderItem.prefab")]
    public class ThemeSliderItem : UIItem
    {
        private ThemeRewardContext _data;
        private Action<bool> _handler;

        [Component("Slider")] public UISlider Slider;
        [Component("Slider/ImagePoint")] public UIImage ImagePoint;
        [GameObject("Slider/Background")] public GameObject Back;
        [Component("TextCount")] public UIText TextCount;
        [SubView("Reward")] public ThemeIslandRewardItem Reward;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a ThemeRewardContext; a different type fails the cast.
            _data = (ThemeRewardContext) context;
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var themeTaskModule= View.GetModule<ThemeTaskModule>();
            // The last milestone hides its background and enlarges its marker to 1.2 on x and y.
            Back.SetActive(!_data.IsLast);
            ImagePoint.transform.localScale = _data.IsLast ? new Vector3(1.2f, 1.2f, 1) : Vector3.one;
            // Reaching the milestone means the points are at or above its ActivityPoints, and the
            // marker sprite then depends only on whether this is the last milestone.
            if (_data.Point >= _data.Config.ActivityPoints)
            {
                string str = _data.IsLast
                    ? "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress3.png" :
                    "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress1.png";
                var skin = this.LoadAsset<Sprite>(str);
                ImagePoint.sprite = skin;
                if (!_data.IsLast)
                {
                    // The fill shows progress from this milestone toward the next one; for
                    // example, with this milestone at 100, the next at 200 and 150 points, the
                    // fill is 50 / 100 = 0.5.
                    var sumValue = _data.NextPoint - _data.Config.ActivityPoints;
                    var curValue = _data.Point - _data.Config.ActivityPoints;
                    Slider.value = (float)curValue / sumValue;
                }
                else
                {
                    Slider.value = 0f;
                }
            }
            else
            {
                // Below the milestone the marker sprite is chosen by position, with first checked
                // before last, and the bar stays empty.
                var str = _data.IsFirst ? "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress4.2.png" :
                    _data.IsLast ? "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress4.4.png" : "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress4.3.png";
                var skin = this.LoadAsset<Sprite>(str);
                ImagePoint.sprite = skin;
                Slider.value = 0f;
            }
            TextCount.text = _data.Config.ActivityPoints.ToString();
            // The reward state comes from the module's award list at this milestone's index and is
            // cast to TaskState for the reward item.
            var state = themeTaskModule.GetAwardList(_data.Config.ThemeTaskID)[_data.Index].State;
            Reward.SetData(_data.Config.Award,(TaskState)state,_data.Config.ThemeTaskID,_data.Index,_handler);
        }

        public void SetHandler(Action<bool> handler)
        {
            _handler = handler;
        }
    }
}
