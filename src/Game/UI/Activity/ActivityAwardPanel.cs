/*
 * Popup for an activity level-up. It reads the activity id and the reached level from a universal
 * trigger's UTRActivityLevelUp result, then shows the progress text and the spirit amount of that
 * level's award. On tap it grants that amount as Power, plays the close animation and recycles
 * itself. Contexts that are not such a trigger open the panel without playing the animation or
 * setting the texts.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Game.Constant;
using Game.Core.Configs;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Scenes.Board;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityAwardPanel.prefab")]
    [UIView("Window")]
    public class ActivityAwardPanel : UIPanel
    {
        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        private readonly ActivityModule _activityModule = View.GetModule<ActivityModule>();
        
        [Component("SafeArea/Text")]
        public UIText Text;
        [Component("SafeArea/ImagePower/Text")]
        public UIText Num;
        [Component("SafeArea/ImagePower")]
        public UIImage ImagePower;
        [Component("/")]
        public Animation Ani;
        private int _getNum;
        private bool _isClose;

        public override UniTask<bool> Open(object context = null)
        {
            // From scene id 4 upward the power icon is replaced with ActivityIcon1; lower scenes
            // keep the prefab's sprite.
            if (_sceneModule.CurrentSceneId >= 4)
            {
                var sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/", $"ActivityIcon1.png"));
                ImagePower.sprite = sprite;
            }
            
            if (!(context is IUniversalTrigger trigger))
            {
                return base.Open(context);
            }
            
            if (!(trigger.GetResult() is UTRActivityLevelUp result))
            {
                return base.Open(context);
            }

            var actId = result.ActId;
            var level = result.Level;
            Ani.Play();
            Init(actId, level);
            return base.Open(context);
        }

        private void Init(int activityId, int level)
        {
            var actObj = _activityModule.ActDic[activityId];
            // The level is zero-based, so level 2 of 5 awards displays as progress 3 of 5, and the
            // same level indexes AwardList for the Spirit amount.
            Text.SetLocalizeId("ID_AWARD_PROGRESS", level + 1, actObj.AwardList.Count);
            _getNum = actObj.AwardList[level].Spirit;
            Num.text = _getNum.ToString();
        }

        private void AddPower(int num)
        {
            // Adds the resource first, then dispatches an effect event anchored at the power icon
            // so the gain animates from there.
            View.GetModule<SceneModule>().AddSceneResources(ResourceType.Power, num, 1000);
            var playEffectContext = new UIPlayEffectEventContext(ImagePower.transform);
            playEffectContext.ResourcesContexts.Add(new ResourcesContext(ResourceType.Power, num));
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, playEffectContext);
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void CloseBtn()
        {
            CloseSelf().Forget();
        }
        
        private async UniTaskVoid CloseSelf()
        {
            // Guards against repeated taps granting the power more than once.
            if (_isClose)
            {
                return;
            }

            _isClose = true;
            // Power is granted before the close animation is awaited, so it applies even if the
            // panel is destroyed during the animation.
            AddPower(_getNum);
            await Ani.PlayUntilFinished("HeBingJingSaiOff", GetDestroyCancellationToken());
            Recycle();
        }

    }
}
