/*
 * LevelUpContext carries an entity id, a name key and a level. On open, the popup formats the
 * localized level-up text from the localized name and the level. GetClipLength returns the length
 * in seconds of the Popup1 animation clip.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    public class LevelUpContext
    {
        public readonly int Level;
        public readonly string Name;
        public readonly ulong EntityId;

        public LevelUpContext(ulong entityId, string name, int level)
        {
            EntityId = entityId;
            Name = name;
            Level = level;
        }
    }
    
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/LevelUpPopup.prefab")]
    public class LevelUpPopup: UIObject
    {
        private const string AnimName = "Popup1";

        [Component("PanelContent/Text")]
        public UIText Text;

        [Component("/")]
        public new Animation Animation;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            // ctx is used without a null check, so the context must be a LevelUpContext.
            var ctx = context as LevelUpContext;
            // Name is itself a localization key and is localized before it is inserted into the
            // message.
            Text.text = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_LEVEL__UP", LocalizationUtils.GetLocalizedText(ctx.Name), ctx.Level);
            return base.OnOpen(context);
        }

        public float GetClipLength()
        {
            return Animation.GetClip(AnimName).length;
        }
    }
}
