/*
 * Controls an artwork object on the board that can be switched between an interactive state and an
 * inert one. Enable creates a task popup on the UI manager's Object canvas the first time, using
 * the task id on the attached behaviour. It then positions the popup from the artwork's position
 * and turns on the collider, click forwarding, effect and popup. Disable turns the same four off,
 * and OnClose recycles the popup.
 */
namespace Hotfix.Game.Scenes
{
    using Cysharp.Threading.Tasks;
    using Hotfix.Common.Constant;
    using Hotfix.Engine.Base.Singletons;
    using Hotfix.Engine;
    using Hotfix.Engine.Views;
    using global::Game.Core.Base.Event;
    using global::Game.Scenes.Board;
    using Hotfix.Game.UI.Popup;
    using UnityEngine;
    using Hotfix.Engine.Views.Attributes;
    using Hotfix.Engine.UI.Attributes;
    using Hotfix.Common.Utils;

    public class ArtworkView : GameObjectView
    {
        /// <summary>
        /// Tip显示偏移
        /// </summary>
        private static readonly Vector3 Offset = new Vector3(100f, 50f, 0f);

        /// <summary>
        /// Tip
        /// </summary>
        private TaskPopup _taskPopup;

        #region prefab

        /// <summary>
        /// 碰撞器
        /// </summary>
        [Component("ImageArt")]
        public PolygonCollider2D Collider;

        /// <summary>
        /// 接收点击事件转发
        /// </summary>
        [Component("ImageArt")]
        public global::Game.Core.Base.Event.EventPassOn EventPassOn;

        [Component("ImageArt")]
        public ArtworkBehaviour Behaviour;

        [GameObject("Effect")]
        public GameObject Effect;
        #endregion

        protected override bool OnClose()
        {
            // Recycles the popup if one was created and clears the field before the base close.
            if (_taskPopup) 
            {
                _taskPopup.Recycle();
                _taskPopup = null;
            }
            return base.OnClose();
        }

        /// <summary>
        /// 激活
        /// </summary>
        public async UniTask Enable()
        {
            // The popup is created only on the first Enable; later calls reuse it.
            if (_taskPopup == null) 
            {
                // 界面提示层
                RectTransform canvasObject = Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("Object");
                _taskPopup = await CreateSubView<TaskPopup>(canvasObject, Behaviour.taskId);
            }

            // Repositioned on every Enable from the artwork's current world position plus the
            // fixed Offset, so the popup follows the artwork if the artwork has moved.
            _taskPopup.SetPanelPosition(Transform.position, Offset);
            Collider.enabled = true;
            EventPassOn.Enable = true;
            Effect.SetActive(true);
            _taskPopup?.SetActive(true);
        }

        /// <summary>
        /// 失活
        /// </summary>
        public void Disable()
        {
            // Disable only hides the popup and does not recycle it, so the next Enable shows the
            // same instance again.
            Collider.enabled = false;
            EventPassOn.Enable = false;
            Effect.SetActive(false);
            _taskPopup?.SetActive(false);
        }
    }
}
