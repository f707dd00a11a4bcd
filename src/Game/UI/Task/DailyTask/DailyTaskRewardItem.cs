/*
 * Shows one reward icon with a count for a diamond, gold or experience reward. SetData stores the
 * type and amount and loads the matching sprite. PlayEffect dispatches a UI effect event for that
 * amount and, when asked, credits it: experience goes to SceneModule and other types go to
 * PlayerModule.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using GameApp = Game.GameApp;

namespace Hotfix.Game.UI.Task.DailyTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/DailyTask/Prefabs/DailyTaskRewardItem.prefab")]
    public class DailyTaskRewardItem : UIItem
    {
        private ResourceType _type;
        private int _count;
        private const string ImagePath1 = "Assets/Bundles/UI/UICommon/Textures/Diamond.png";
        private const string ImagePath2 = "Assets/Bundles/UI/UICommon/Textures/Coin.png";
        private const string ImagePath3 = "Assets/Bundles/UI/UICommon/Textures/Experience.png";
        #region Path

        [Component("/")] public UIImage Image;
        [Component("TextCount")] public UIText TextCount;

        #endregion
        
        public async UniTask SetData(ResourceType type, int count)
        {
            _type = type;
            _count = count;
            await UpdateView();
        }

        private async UniTask UpdateView()
        {
            // Types other than diamond, gold and exp leave the sprite unchanged, but the count
            // text is still set.
            switch (_type)
            {
                case ResourceType.Diamond:
                {
                    var sprite = await LoadAssetAsync<Sprite>(ImagePath1);
                    Image.sprite = sprite;
                    break;
                }
                case ResourceType.Gold:
                {
                    var sprite = await LoadAssetAsync<Sprite>(ImagePath2);
                    Image.sprite = sprite;
                    break;
                }
                case ResourceType.Exp:
                {
                    var sprite = await LoadAssetAsync<Sprite>(ImagePath3);
                    Image.sprite = sprite;
                    break;
                }
            }

            TextCount.text = _count.ToString();
        }
        
        public void PlayEffect(bool isAddGoods = false)
        {
            var ctx = new UIPlayEffectEventContext(Transform, 0);
            // The effect event carries exactly one resource context, with the stored type and
            // count.
            ctx.ResourcesContexts.Add((new ResourcesContext(_type, _count)));
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventDefine.UIPlayEffect, ctx);
            // Without isAddGoods, only the effect plays and nothing is credited.
            if (isAddGoods)
            {
                var playerModule = GetModule<PlayerModule>();
                var sceneModule = GetModule<SceneModule>();
                if (_type == ResourceType.Exp)
                {
                    // Experience is added to scene resources; both branches pass 1000 as the third
                    // argument.
                    sceneModule.AddSceneResources(_type, _count, 1000);
                }
                else
                {
                    playerModule.AddPlayerResources(_type, _count, 1000, true);
                }
            }
            
        }
    }
}
