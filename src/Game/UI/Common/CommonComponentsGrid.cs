/*
 * Positions, sizes and replays the animation of one cell of the grid slider; each setter acts only
 * when the view's Transform is a RectTransform and does nothing otherwise.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Common
{
    [Asset("Assets/Bundles/UI/UICommon/CommonGridSlider/Prefabs/CommonComponentsGrid.prefab")]
    public class CommonComponentsGrid : UIItem
    {
        public void SetAnchorPosition(Vector2 pos)
        {
            var rectTrans = Transform as RectTransform;
            if (rectTrans != null)
                rectTrans.anchoredPosition = pos;
        }

        public void SetAnchorWidthAndHeight(Vector2 wh)
        {
            var rectTrans = Transform as RectTransform;
            if (rectTrans != null)
                rectTrans.sizeDelta = wh;
        }

        public void PlayAnimation()
        {
            // The slider calls this only on the last visible cell after a refresh, so just the
            // newest cell animates.
            AnimationUtils.ResetAndPlay(Transform, true);
        }
    }
}
