/*
 * Lock marker for an Area. While the scene level is below the area's level limit it shows that
 * limit and the locked texture; once the limit is reached it shows the unlock NPC icon and the
 * unlocked texture. OnOpen keeps the Area context and draws once. Each SceneLevelChange event
 * redraws the marker in place.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = vFrame.UI.UIImage;
using Text = vFrame.UI.UIText;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/OuterFogLockedPopup.prefab")]
    public class OuterFogLockedPopup : UIObject
    {
        private const string LockTexture = "Assets/Bundles/UI/UIView/Popup/Textures/CopyLock1.png";

        private const string UnlockTexture = "Assets/Bundles/UI/UIView/Popup/Textures/CopyLock2.png";

        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private Area _area;

        [Component("ImageLock")]
        public Image ImageLock;

        /// <summary>
        /// Bound to the same ImageLock node to get its Animation component.
        /// </summary>
        [Component("ImageLock")]
        public Animation Animation;

        [Component("ImageLock/TextLevel")]
        public Text TextLevel;

        [Component("ImageLock/ImageIcon")]
        public Image ImageIcon;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _area = context as Area;
            await UpdateView();
            return true;
        }

        [Event(EventIdDef.SceneLevelChange)]
        public async UniTaskVoid OnSceneLevelChange(IEvent e)
        {
            // Redraws on every level change, whatever the payload, because UpdateView reads the
            // level from SceneModule itself.
            await UpdateView();
        }

        private async UniTask UpdateView()
        {
            TextLevel.text = _area.LevelLimit.ToString();
            // 检查玩家等级,更新图片
            var levelOk = _area.LevelLimit <= _sceneModule.CurrentLevel;
            // The level check is inclusive: when CurrentLevel equals LevelLimit, the unlocked
            // texture is used.
            var sprite = await LoadAssetAsync<Sprite>(levelOk ? UnlockTexture : LockTexture);
            ImageLock.sprite = sprite;
            
            // 解锁了，显示上面那个npc图，没解锁显示文本描述
            var path = GoodsUtils.GetGoodsResourcesPath(_area.UnlockNpc);
            // The NPC icon is loaded in both states, but it is shown only when the level is
            // reached.
            sprite = await LoadAssetAsync<Sprite>(path);
            ImageIcon.sprite = sprite;

            // Visibility is switched after both awaits, so the text and the icon always end up in
            // opposite states.
            TextLevel.gameObject.SetActive(!levelOk);
            ImageIcon.gameObject.SetActive(levelOk);
        }
    }
}
