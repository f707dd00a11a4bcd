/*
 * Converts a world-space point into a UI-local position: the scene camera projects it to screen
 * coordinates, then RectTransformUtility maps that into uiParent's local space through the UI
 * camera.
 */
using Game;
using Hotfix.Common.Constant;
using Hotfix.Game;
using Hotfix.Game.Modules.Login;
using UnityEngine;

namespace Hotfix.Common.Utils
{
    public static class PointUtils
    {
        #region 场景UI

        public static Vector2 WorldPointToUILocalPoint(Vector3 wp, RectTransform uiParent,Camera sceneCamera, Camera uiCamera)
        {
            var pos = sceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(uiParent, pos, uiCamera, out Vector2 localPos);
            return localPos;
        }

        #endregion
    }
}
