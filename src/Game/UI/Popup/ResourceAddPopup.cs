/*
 * Small popup that shows a resource gain. Callers set the amount and the resource type. The length
 * of the "Popup" clip on the root Animation is available through GetClipLength.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Singletons;
using vFrame.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = vFrame.UI.UIImage;
using Text = vFrame.UI.UIText;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/ResourceAddPopup.prefab")]
    public class ResourceAddPopup : UIObject
    {
        private const string AnimName = "Popup";

        [Component("PanelContent/ImageIcon")]
        public Image ImageIcon;

        [Component("PanelContent/TextAdd")]
        public Text TextAdd;

        [Component("/")]
        public Animation Animation;
        
        /// <summary>
        /// Read only to choose the icon variant in SetResourceType.
        /// </summary>
        private SceneModule _sceneModule = GetModule<SceneModule>();

        public void SetAddCount(int addCount)
        {
            TextAdd.text = addCount.ToString();
        }

        public void SetResourceType(ResourceType resourceType)
        {
            // From scene id 4 upward, Power uses the ActivityPower icon; scene 3 still uses the
            // Power icon.
            if (resourceType == ResourceType.Power && _sceneModule.CurrentSceneId >= 4)
            {
                resourceType = ResourceType.ActivityPower;
            }
            // The dictionary is indexed directly, so the resource type must have an entry in
            // ResourceIcons.
            var iconName = ResourceDef.ResourceIcons[resourceType];
            var path = PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", iconName);
            ImageIcon.sprite = LoadAsset<Sprite>(path);
        }

        public float GetClipLength()
        {
            // The root Animation must hold a clip with this name.
            return Animation.GetClip(AnimName).length;
        }
    }
}
