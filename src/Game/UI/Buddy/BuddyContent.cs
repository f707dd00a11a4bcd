/*
 * Declares a buddy list item whose fields carry attributes naming child paths:
 * HeadContent/Head/Mask/Icon for PlayerHeadImage, HeadContent/Power/Num for PlayerLevel and
 * Button/Tip for VisibleTag. The Button click, with the UIClick sound, is routed to ClickVisit.
 */
using UnityEngine;
using UGUI = UnityEngine.UI;
using Const = Hotfix.Common.Constant.Const;
using Cysharp.Threading.Tasks;
using Google.Protobuf;

using Hotfix.Common.Constant;

using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;


namespace Hotfix.Game.UI.Buddy
{
    public class BuddyContent : UIItem
    {
        [Component("HeadContent/Head/Mask/Icon")]
        public vFrame.UI.UIImage PlayerHeadImage;
        
        [Component("HeadContent/Power/Num")]
        public vFrame.UI.UIText PlayerLevel;

        [GameObject("Button/Tip")]
        public GameObject VisibleTag;
        
        [ComponentEvent("Button",ViewEventType.ButtonClick,SoundIdDef.UIClick)]
        public void ClickVisit()
        {

        }
    }
}
