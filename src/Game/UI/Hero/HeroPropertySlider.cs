/*
 * Acts as one summary slider per property type in the hero panel: it shows the level and
 * experience progress that the hero module reports for its type, and its icon opens a tip through
 * the callback given to Init. Init must run before the first refresh or icon click, because it
 * stores the type that SetProperty and the click handler use.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Npc;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Hero
{
    public class HeroPropertySlider : UIItem
    {
        private readonly HeroModule _heroModule = GetModule<HeroModule>();

        [Component("/")]
        public Animation PropertyAni;
        
        [Component("/")]
        public UISlider Slider;
        
        [Component("Icon")]
        public RectTransform IconTrans;
        
        [Component("Icon/TextLevel")]
        public UIText TextLevel;
        
        [Component("TextValue")]
        public UIText TextValue;

        private NpcPropertyType _propertyType;
        private System.Func<int, Vector3, UniTask> _func;

        public void Init(NpcPropertyType type,
            System.Func<int, Vector3, UniTask> func)
        {
            _propertyType = type;
            _func = func;
            SetProperty();
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            SetProperty();
            return await base.OnRefresh(context);
        }

        public void PlayAnimation()
        {
            PropertyAni.Reset();
            PropertyAni.Play();
        }

        private void SetProperty()
        {
            // With no data for the type, the slider keeps its previous values. Otherwise, Exp 30
            // with NextLevelExp 50 at level 2 gives a bar at 60%, level text "2" and value text
            // "30/50".
            var hero = _heroModule.GetPropertyCount(_propertyType);
            if (hero == null)
            {
                return;
            }

            Slider.maxValue = hero.NextLevelExp;
            Slider.value = hero.Exp;
            TextLevel.text = $"{hero.Level}";
            TextValue.text = $"{hero.Exp}/{hero.NextLevelExp}";
        }

        [ComponentEvent("Icon", ViewDef.ViewEventType.ButtonClick,
            0, 0, false, SoundIdDef.UIOpen2)]
        public async UniTaskVoid OnBtnTipClick()
        {
            // A null callback, meaning Init was never called or was given null, makes the click do
            // nothing.
            if (_func == null)
            {
                return;
            }
            await _func((int)_propertyType, IconTrans.position);
        }
    }
}
