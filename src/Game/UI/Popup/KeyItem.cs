/*
 * A draggable key item that unlocks areas. Opening stores the Key context, hooks the drag
 * callbacks and shows the arrow unless the key-unlock area is already active. While a drag is in
 * progress, clicks are ignored; when the drag ends, the position is saved back to the key. A click
 * dispatches KeyUnlockArea for the next center area. If no area remains, the click plays a tap
 * animation and removes the key instead. FlyTo tweens the item to a world point in the float UI
 * canvas, then removes the key and activates the area. A static flag blocks clicks on every
 * KeyItem while any key is flying.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Game.Scenes.Board;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Key;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common;
using UnityEngine;
using vFrame.UI;
using DG.Tweening.Core;
using vFrame.Core.Utils;
using vFrame.Core.Singletons;
using vFrame.Core.Extensions;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/KeyItem.prefab")]
    public class KeyItem : GameObjectView
    {
        private readonly KeyModule _keyModule = GetModule<KeyModule>();
        private readonly AreaModule _areaModule = GetModule<AreaModule>();
        /// <summary>
        /// Target rect for WpToLp, so flight destinations are expressed in this canvas's local
        /// space.
        /// </summary>
        private readonly RectTransform _floatUIObject = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel(GameDef.UILevel.FloatUIObject);

        /// <summary>
        /// Scale the item shrinks to over the one-second flight.
        /// </summary>
        private readonly Vector3 _flyScale = new (0.3f,0.3f,0.3f);

        [Component("/")]
        public UIObjectMovement Movement;

        [Component("/")]
        public UIEmptyGraphic Graphic;
        
        [Component("/")]
        public new Animation Animation;
        
        [GameObject("EFF_YuMaoGlow1")]
        public GameObject Tail1;
        
        [GameObject("EFF_YuMaoGlow2")]
        public GameObject Tail2;
        
        [GameObject("ArrowPopup")]
        public GameObject Arrow;

        /// <summary>
        /// True only between begin-drag and end-drag.
        /// </summary>
        private bool _isDrag;
        /// <summary>
        /// Once set, stays true for this instance, so it can neither fly nor be tapped again.
        /// </summary>
        private bool _isFly;
        private Key _key;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            _key = context as Key;
            Movement.AddBeginDragEvent(OnDrag);
            Movement.AddEndDragEvent(OnDragEnd);
            UpdateArrow();
            return base.OnOpen(context);
        }

        private void UpdateArrow()
        {
            var area = _areaModule.GetArea(GameDef.KeyUnlockAreaId);
            // A missing unlock area hides the arrow.
            if (area == null)
            {
                Arrow.SetActive(false);
                return;
            }
            Arrow.SetActive(area.State != AreaStateTypeDef.Actived);
        }

        private void OnDrag()
        {
            _isDrag = true;
        }

        private void OnDragEnd()
        {
            _isDrag = false;
            if (_key == null)
                return;
            // Writes the dropped position back to the key model.
            _key.LocalPosition = Transform.localPosition;
        }

        protected override bool OnClose()
        {
            // Kills tweens on this transform. That fires the flight's OnKill, which clears the
            // shared _isFlying flag so the other keys stay clickable.
            DOTween.Kill(Transform);
            return base.OnClose();
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.None)]
        public async UniTaskVoid OnItemClick()
        {
            if (_isDrag) return;
            if (_isFly) return;
            // Shared across instances, so a tap on any key is ignored while another key is flying.
            if (_isFlying) return;
            var area = _areaModule.GetNextUnlockArea(AreaType.Center);
            if (area == null)
            {
                // Set before the animation so repeated taps are ignored while it plays.
                _isFly = true;
                await Animation.PlayUntilFinished("YuMaoDianJi", GetDestroyCancellationToken());
                _keyModule.RemoveKey(_key.Index);
                return;
            }

            GameApp.Instance().GetEventDispatcher()
                .DispatchEvent(EventIdDef.KeyUnlockArea, new KeyUnlockAreaEventContext(_key.Index,area));
        }

        private Vector3 WpToLp(Vector3 wp)
        {
            var gameApp = GameApp.Instance();
            var viewport = gameApp.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_floatUIObject, viewport,
                gameApp.SceneCamera, out var anchoredPosition);
            return anchoredPosition;
        }

        /// <summary>
        /// Static, so the flag is shared by all KeyItem instances.
        /// </summary>
        private static bool _isFlying;
        public void FlyTo(int areaId, Vector3 wp)
        {
            if (_isFly) return;
            _isFly = true;
            _isFlying = true;
            // Switches the item into its flight look: graphic and arrow off, both glow tails on.
            Graphic.enabled = false;
            Tail1.SetActive(true);
            Tail2.SetActive(true);
            Arrow.SetActive(false);

            var lp = WpToLp(wp);
            Transform.DOScale(_flyScale, 1f);
            // Key removal and area activation happen only when the move completes. DOTween also
            // calls OnKill when a tween finishes, so _isFlying is cleared both after a normal
            // flight and after an early kill.
            Transform.DOLocalMove(lp, 1f).OnComplete(() =>
            {
                _keyModule.RemoveKey(_key.Index);
                _areaModule.ActiveArea(areaId);
                _isFlying = false;
            }).OnKill(() =>
            {
                _isFlying = false;
            });
        }
    }
}
