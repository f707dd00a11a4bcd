/*
 * Shows the bonus value for a super-merge size and exposes the length of its "SuperMerge" clip.
 * Callers pass a SuperMergeType; Two through Five map to the texts "5" through "20" in steps of 5.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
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

using System.Collections.Generic;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/SuperMergePopup.prefab")]
    public class SuperMergePopup : UIObject
    {
        private const string AnimName = "SuperMerge";
        
        [Component("PanelContent/TextValue")]
        public Text TextValue;

        [Component("/")]
        public Animation Animation;
        
        /// <summary>
        /// A static table shared by every instance. Its values are shown as they are, with no
        /// localization.
        /// </summary>
        private static readonly Dictionary<SuperMergeType, string> MergeNumberDic = new Dictionary<SuperMergeType, string>(){
            {SuperMergeType.Two,"5"},
            {SuperMergeType.Three,"10"},
            {SuperMergeType.Four,"15"},
            {SuperMergeType.Five,"20"},
        };

        public void SetSuperMergeType(SuperMergeType superMergeType)
        {
            // A type with no entry leaves TextValue at its previous text.
            if (MergeNumberDic.ContainsKey(superMergeType))
            {
                TextValue.text = MergeNumberDic[superMergeType];
            }
        }

        public float GetClipLength()
        {
            // The root Animation must hold a clip named "SuperMerge".
            return Animation.GetClip(AnimName).length;
        }
    }
}
