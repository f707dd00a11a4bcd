/*
 * Shows what a fogged Area needs to unlock: a civilization level limit and, when set, an NPC that
 * must be unlocked, each with a check mark and a lock or unlock icon. The view is rebuilt on open,
 * on a scene level change and on an NPC being added, and the area name is refreshed on a language
 * change. When an NPC requirement exists, one material is applied to all child images: gray when
 * both requirements are met and normal otherwise.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/FogLockedPopup.prefab")]
    public class FogLockedPopup : UIObject
    {
        [Component("ImageLevelLock")]
        public UIImage ImageLevelLock;
        [Component("ImageLevelLock/TextLevel")]
        public UIText TextLevel;
        [GameObject("ImageLevelLock/ImageCheck")]
        public GameObject ImageLevelCheck;
        [Component("ImageNpcLock")]
        public UIImage ImageNpcLock;
        [Component("ImageNpcLock/Mask/ImageNpc")]
        public UIImage ImageNpc;
        [Component("ImageCivilization/TextName")]
        public UIText TextName;
        [GameObject("ImageNpcLock/ImageCheck")]
        public GameObject ImageNpcCheck;

        private Area _area;
        private readonly NpcModule _npcModule = GetModule<NpcModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private const string GrayMaterial = "Assets/Bundles/UI/UIView/Popup/Materials/GrayMaterial.mat";
        private const string NormalMaterial = "Assets/Bundles/UI/UIView/Popup/Materials/NormalMaterial.mat";
        private const string LockTexture = "Assets/Bundles/UI/UIView/Popup/Textures/CommonLock1.png";
        private const string UnlockTexture = "Assets/Bundles/UI/UIView/Popup/Textures/CommonLock3.png";

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context is cast with as, so a non-Area context leaves _area null; the
            // localization handler added here is removed in OnClose.
            _area = context as Area;
            GameApp.Instance().GetLocalization().OnLocalize += OnLanguageChange;
            await UpdateView();
            return true;
        }

        [Event(EventIdDef.SceneLevelChange)]
        public async UniTaskVoid OnSceneLevelChange(IEvent e)
        {
            await UpdateView();
        }
        [Event(EventIdDef.NpcAdd)]
        public async UniTaskVoid OnNpcAdd(IEvent e)
        {
            await UpdateView();
        }

        /// <summary>
        /// A name containing '|' is shown as the localized first part followed by the localized
        /// second part, e.g. "A|B" becomes localized A plus localized B; further parts are ignored.
        /// </summary>
        private void OnLanguageChange(string obj)
        {
            var areaName = _area.AreaName;
            if (areaName.Contains("|"))
            {
                var splitName = areaName.Split('|');
                TextName.text = LocalizationUtils.GetLocalizedText(splitName[0]) + LocalizationUtils.GetLocalizedText(splitName[1]);
                return;
            }
            TextName.text = LocalizationUtils.GetLocalizedText(areaName);
        }

        private async UniTask UpdateView()
        {
            TextLevel.text = _area.LevelLimit.ToString();
            OnLanguageChange("");
            var currentCivilizationLevel = _sceneModule.CurrentLevel;
            // The level requirement is met when the area's limit is at or below the current scene
            // level.
            var levelOk = _area.LevelLimit <= currentCivilizationLevel;
            ImageLevelCheck.SetActive(levelOk);
            ImageLevelLock.sprite = await LoadAssetAsync<Sprite>(levelOk ? UnlockTexture : LockTexture);
            // Without an unlock NPC, the NPC widgets and the material are left as they were.
            if (_area.UnlockNpc > 0)
            {
                var iconPath = NpcUtils.GetNpcIconPath(_area.UnlockNpc);
                ImageNpc.sprite =  await LoadAssetAsync<Sprite>(iconPath);
                var npcOk = _npcModule.IsNpcUnlock(_area.UnlockNpc);
                ImageNpcCheck.SetActive(npcOk);
                ImageNpcLock.sprite = await LoadAssetAsync<Sprite>(npcOk ? UnlockTexture : LockTexture);

                // The material is chosen from both requirements but applied only inside this
                // branch.
                iconPath = levelOk && npcOk ? GrayMaterial : NormalMaterial;
                var material= await LoadAssetAsync<Material>(iconPath);
                SetMaterialRecursive(material);
            }
        }

        /// <summary>
        /// Sets the material on every UIImage under this view, including the popup's own icons. By
        /// Unity's default, inactive children are skipped.
        /// </summary>
        private void SetMaterialRecursive(Material material)
        {
            var images = Transform.GetComponentsInChildren<UIImage>();
            foreach (var image in images)
            {
                image.material = material;
            }
        }

        protected override bool OnClose()
        {
            GameApp.Instance().GetLocalization().OnLocalize -= OnLanguageChange;
            return  base.OnClose();
        }
    }
}
