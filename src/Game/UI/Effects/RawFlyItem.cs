/*
 * Flies a goods icon across local space and reports when it lands. Open fails without loading
 * anything unless the context is a non-blank string, which is used as the sprite asset name.
 * DoArcMove grows the icon in a curved 0.4 s leg and then moves it linearly to the target while
 * shrinking; DoArcMove1 makes one 0.6 s linear flight. Both end in FlyItemFinish, which dispatches
 * the goods type and recycles, and closing kills any tweens left on the transform.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Image = UnityEngine.UI.Image;

namespace Hotfix.Game.UI.Effects
{
    [Asset(Constant.AssetPathUI + "UIView/Effect/Prefabs/RawMaterialFlyItem.prefab")]
    [UIView("Notification", false, false)]
    public class RawFlyItem : UIPanel
    {
        [Component("ImageIcon")] public UIImage ImageIcon;

        private GoodsTypeDef _goodsType;

        protected override UniTask<bool> OnOpen(object context)
        {
            // Returning false fails the open before any asset is loaded.
            if (context is not string iconName || string.IsNullOrWhiteSpace(iconName))
            {
                return UniTask.FromResult(false);
            }

            ImageIcon.sprite = LoadAsset<Sprite>(iconName);
            // Colour is reset to white each time the icon opens.
            ImageIcon.color = Color.white;
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            // Killing tweens stops their completion callbacks from dispatching or recycling after
            // the item has closed.
            Transform.DOKill();
            return base.OnClose();
        }

        public void DoArcMove(Vector3 startPosition, Vector3 endPosition, GoodsTypeDef typeDef)
        {
            _goodsType = typeDef;
            Transform.localPosition = startPosition;
            // The icon starts at scale 0, grows to 1 during the first leg, then shrinks to 0.5
            // during the second.
            Transform.localScale = new Vector3(0, 0, 0);
            // First leg curves left through a raised point: from start (0,0) it passes (-120,50)
            // and ends at (-200,0); intermediate points use z = 0.
            Vector3[] path1 = new Vector3[]
            {
                startPosition,
                new Vector3(startPosition.x - 120, startPosition.y + 50, 0),
                new Vector3(startPosition.x - 200, startPosition.y, 0)
            };
            Tween tween1 = Transform.transform.DOLocalPath(path1, 0.4f, PathType.CatmullRom);
            Tweener tweener0 = Transform.DOScale(new Vector3(1, 1, 1), 0.4f);
            // This Recycle handler is replaced by the assignment below, so completion of the first
            // leg starts the second leg instead.
            tween1.onComplete = Recycle;

            // Second leg runs linearly from the end of the first leg, dips to (x, y-50), then
            // reaches endPosition, so the whole flight takes 0.8 s.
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
                    FlyItemFinish;
            };
        }

        public void DoArcMove1(Vector3 startPosition, Vector3 endPosition, GoodsTypeDef typeDef)
        {
            _goodsType = typeDef;
            Transform.localPosition = startPosition;
            // Starts at full scale and shrinks to half over the 0.6 s flight.
            Transform.localScale = new Vector3(1, 1, 1);
            Vector3[] path2 = new Vector3[]
            {
                new Vector3(startPosition.x, startPosition.y, 0),
                new Vector3(startPosition.x - 200, startPosition.y + 50, 0),
                endPosition
            };
            Transform.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.6f);
            Transform.DOLocalPath(path2, 0.6f, PathType.Linear).onComplete = FlyItemFinish;
        }

        private void FlyItemFinish()
        {
            // The goods type set by the move call is the event context.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.RawFlyItemToUIComplete, _goodsType);
            Recycle();
        }
    }
}
