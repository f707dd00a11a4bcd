/*
 * Chapter variant of the area-active window, with its own prefab. From an Area it plays the area's
 * sound when one is set, shows the chapter name, and passes the area name plus the unlock text to
 * the base as the title.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes;
using Hotfix.Generate;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.AreaActive
{
    [Asset("Assets/Bundles/UI/UIView/AreaActive/Prefabs/AreaActivePanel_Chapter.prefab")]
    [UIView(UIDepth.Window)]
    public class ChapterActivePanel : AreaActivePanel
    {
        [Component("SafeArea/TextChapte")]
        public UIText TextChapter;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            var area = context as Area;
            // An AudioId of 0 skips the sound.
            if (area.AudioId != 0)
            {
                PlaySoundById(area.AudioId);
            }
            
            // AreaName holds two localization keys separated by '|'. For "A|B", A's text becomes
            // the chapter and B's text plus the ID_FUTURE_UNLOCK text becomes the title. Without a
            // '|', the split has one element and areaName[1] throws.
            var areaName = area.AreaName.Split('|');
            TextChapter.text = LocalizationUtils.GetLocalizedText(areaName[0]);
            return base.OnOpen(LocalizationUtils.GetLocalizedText(areaName[1]) + LocalizationUtils.GetLocalizedText("ID_FUTURE_UNLOCK"));
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
