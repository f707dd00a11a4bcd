/*
 * Displays one property row in the hero detail panel: its value text, a star rating of one to
 * three and a replayable animation, all set by HeroPropertyPanelItem.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Hero
{
    public class HeroPropertyItem : UIItem
    {
        [Component("/")]
        public Animation PropertyAni;

        [Component("TextValue")]
        public UIText TextValue;

        [GameObject("Star")] 
        public GameObject Star;
        
        [GameObject("TwoStar")] 
        public GameObject TwoStar;
        
        [GameObject("ThreeStar")] 
        public GameObject ThreeStar;

        /// <summary>
        /// Exactly one star object is shown for a count of 1, 2 or 3; any other count, such as the
        /// 0 returned for an unmatched attribute, hides all three.
        /// </summary>
        public void RefreshUI(string propertyValue, int starNum)
        {
            TextValue.text = propertyValue;
            Star.SetActive(starNum == 1);
            TwoStar.SetActive(starNum == 2);
            ThreeStar.SetActive(starNum == 3);
        }

        public void PlayAnimation()
        {
            PropertyAni.Reset();
            PropertyAni.Play();
        }
    }
}
