/*
 * Flies a material icon with one of three motions and signals when it arrives. OnOpen awaits the
 * base open, then loads the sprite from the string context asynchronously. DoArcMove curves left
 * then flies to the target and dispatches MaterialCollectComplete; DoUIMove curves right and up
 * and dispatches UIMaterialAddComplete with its BubbleFromPart; DoLocalMove moves straight and
 * only recycles. Each finishing path recycles the item, and closing kills the sequence and all
 * transform tweens so no callback fires after recycling.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using UnityEngine.UI;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using vFrame.UI;
using Image = UnityEngine.UI.Image;

namespace Hotfix.Game.UI.Effects
{
    [Asset(Constant.AssetPathUI + "UIView/Effect/Prefabs/RawMaterialFlyItem.prefab")]
    [UIView("Notification", false, false)]
    public class RawMaterialFlyItem : UIPanel
    {
        [Component("ImageIcon")] public UIImage ImageIcon;

        /// <summary>
        /// Created only by DoLocalMove and killed on close.
        /// </summary>
        private Sequence _sequence;

        /// <summary>
        /// The base panel opens before the sprite loads; the context must be a string asset path,
        /// since the direct cast throws for any other type.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            ImageIcon.sprite = await LoadAssetAsync<Sprite>((string)context);
            ImageIcon.color = Color.white;
            // Returns true after the load, whatever the base open returned.
            return true;
        }

        protected override bool OnClose()
        {
            // Tweens are killed so their completion callbacks do not dispatch events or recycle
            // after the item has closed.
            _sequence?.Kill();
            _sequence = null;
            Transform.DOKill();
            return base.OnClose();
        }

        public void DoArcMove(Vector3 startPosition, Vector3 endPosition)
        {
            Transform.localPosition = startPosition;
            Transform.localScale = new Vector3(0, 0, 0);
            // First leg from start (0,0) passes (-120,50) and ends at (-200,0), growing from scale
            // 0 to 1 over 0.4 s.
            Vector3[] path1 = new Vector3[]
            {
                startPosition,
                new Vector3(startPosition.x - 120, startPosition.y + 50, 0),
                new Vector3(startPosition.x - 200, startPosition.y, 0)
            };
            Tween tween1 = Transform.transform.DOLocalPath(path1, 0.4f, PathType.CatmullRom);
            Tweener tweener0 = Transform.DOScale(new Vector3(1, 1, 1), 0.4f);
            // Replaced by the assignment below; completion of the first leg starts the second leg
            // instead of recycling.
            tween1.onComplete = Recycle;

            Vector3[] path2 = new Vector3[]
            {
                new Vector3(startPosition.x - 200, startPosition.y, 0),
                new Vector3(startPosition.x, startPosition.y - 50, 0),
                endPosition
            };
            tweener0.onComplete = () =>
            {
                Transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.4f);
            };
            tween1.onComplete = () =>
            {
                Transform.DOLocalPath(path2, 0.4f, PathType.Linear).onComplete =
                    MaterialResourcesAddComplete;
            };
        }

        public void DoUIMove(Vector3 startPosition, Vector3 endPosition, BubbleFromPart from)
        {
            Transform.localPosition = startPosition;
            Transform.localScale = new Vector3(0, 0, 0);
            // Mirror of the arc: from (0,0) it dips to (50,-120) and ends at (120,0), then the
            // second leg rises through (0,120) to endPosition.
            Vector3[] path1 = new Vector3[]
            {
                startPosition,
                new Vector3(startPosition.x + 50, startPosition.y - 120, 0),
                new Vector3(startPosition.x + 120, startPosition.y, 0)
            };
            Tween tween1 = Transform.transform.DOLocalPath(path1, 0.4f, PathType.CatmullRom);
            Tweener tweener0 = Transform.DOScale(new Vector3(1, 1, 1), 0.4f);
            // Replaced below by the handler that starts the second leg.
            tween1.onComplete = Recycle;

            Vector3[] path2 = new Vector3[]
            {
                new Vector3(startPosition.x + 120, startPosition.y, 0),
                new Vector3(startPosition.x, startPosition.y + 120, 0),
                endPosition
            };
            tweener0.onComplete = () =>
            {
                Transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.4f);
            };
            tween1.onComplete = () =>
            {
                // The origin is captured by the closure and forwarded with the completion event.
                Transform.DOLocalPath(path2, 0.4f, PathType.Linear).onComplete = () =>
                {
                    UIMaterialAddComplete(from);
                };
            };
        }

        public void DoLocalMove(Vector3 startPosition, Vector3 endPosition)
        {
            Transform.localPosition = startPosition;
            Transform.localScale = new Vector3(1, 1, 1);
            _sequence = DOTween.Sequence();
            Transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.6f);
            // Straight 0.6 s move while shrinking to half; it recycles without dispatching any
            // event.
            Transform.DOLocalMove(endPosition, 0.6f).onComplete = Recycle;
        }

        private void MaterialResourcesAddComplete()
        {
            // Dispatched without context, unlike the UI variant, which passes the origin.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MaterialCollectComplete);
            Recycle();
        }

        private void UIMaterialAddComplete(BubbleFromPart from)
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIMaterialAddComplete, from);
            Recycle();
        }
    }
}
