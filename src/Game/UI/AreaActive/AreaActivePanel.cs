/*
 * Shows a window whose title is the open-context string and closes it when the root is clicked,
 * playing the panel close animation before recycling. ChapterActivePanel builds on it by passing
 * in a composed title.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Scenes;
using Hotfix.Game.Scenes.Board;
using Hotfix.Generate;
using Newtonsoft.Json;
using UnityEngine;
using vFrame.UI;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.AreaActive
{
    [Asset("Assets/Bundles/UI/UIView/AreaActive/Prefabs/AreaActivePanel.prefab")]
    [Sound(SoundIdDef.CivilizationUnlock)]
    [UIView(UIDepth.Window)]
    public class AreaActivePanel : UIPanel
    {
        [Component("SafeArea/ImageTitle/TextTitle")]
        public UIText TextTitle;

        /// <summary>
        /// Set on the first close click and never cleared, so further clicks during the animation
        /// return early.
        /// </summary>
        private bool _isClickClose;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            // The context is cast directly, so a non-string context throws.
            TextTitle.text = (string)context;
            return base.OnOpen(context);
        }

        [ComponentEvent("/", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            if (_isClickClose || GameObject == null)
            {
                return;
            }
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
