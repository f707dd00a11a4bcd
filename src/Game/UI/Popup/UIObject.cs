/*
 * Base for the world-anchored popups on the "Object" canvas. SetPanelPosition maps a world point
 * through the scene camera into that canvas's local space, adds an offset, and re-sorts all
 * siblings so that lower items draw on top. Subclasses can also report a panel's screen rectangle
 * through a CheckUIInScreen event and read the item's world position.
 */
using System.Collections.Generic;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Scenes.Board;
using vFrame.Core.Singletons;
using vFrame.UI;
using UnityEngine;
using UnityEngine.UI;
using Game.Constant;

namespace Hotfix.Game.UI.Popup
{
    public class UIObject : UIItem
    {
        public virtual void SetPanelPosition(Vector3 wp ,Vector2 offset)
        {
            var gameApp = GameApp.Instance();
            var sp = gameApp.SceneCamera.WorldToScreenPoint(wp);
            // The scene camera serves both to project the world point and to map the screen point
            // back into the Object canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object"),sp,gameApp.SceneCamera,out var lp);
            Transform.localPosition = lp+offset;
            // Every reposition re-sorts the whole canvas, not just this item.
            SortUIObjects();
        }
        
        /// <summary>
        /// Siblings are sorted by local y, descending. For example, children at y 50, -20 and 10
        /// become the order 50, 10, -20, so the lowest one renders last and on top.
        /// </summary>
        private static void SortUIObjects()
        {
            var uiObjects = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object");
            var childObjects = new List<Transform>();
            for (var i = 0; i < uiObjects.childCount; i++)
            {
                childObjects.Add(uiObjects.GetChild(i));
            }
            childObjects.Sort((transform1, transform2) =>
            {
                var firstY = transform1.localPosition.y;
                var secondY = transform2.localPosition.y;
                return secondY.CompareTo(firstY);
            });

            for (var index = 0; index<childObjects.Count;index++)
            {
                var child = childObjects[index];
                // Children are visited in their target order, so setting each index in turn
                // produces the sorted order and skips children already in place.
                if (child.GetSiblingIndex() != index)
                    child.SetSiblingIndex(index);
            }
        }

        protected void SendCheckUIInScreenEvent(RectTransform trans)
        {
            // With a ContentSizeFitter, the layout is rebuilt first so that sizeDelta holds the
            // fitted size.
            if (trans.TryGetComponent(out ContentSizeFitter contentSizeFitter))
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(trans);
            }

            // Sends the pivot's screen point together with the rect's sizeDelta.
            var panel = new UIInScreenContext(GameApp.Instance().SceneCamera.WorldToScreenPoint(trans.position),trans.sizeDelta);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CheckUIInScreen, panel);
        }

        public Vector3 GetWorldPosition()
        {
            return Transform.position;
        }
    }
}
