/*
 * Drives a floating package icon on the board UI. On open it reads the package record for the id
 * passed as context. On refresh it loads the icon and starts a linear DOTween move toward a random
 * point low in the parent rect; when the move finishes, the package is removed from the scene and
 * the view is recycled. Dragging stops the move and releasing restarts it, while a click pauses it
 * and opens a confirmation dialog whose cancel resumes the move and whose confirm tries the
 * purchase. Every move shares the single _sequence field, which is killed before a new sequence is
 * built.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Scenes.Board;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.BalloonPackage;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using Game;
using Hotfix.Game.UI.BalloonPackage;
using Hotfix.Game.UI.RechargeShop;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/BalloonPackage.prefab", false)]
    public class BalloonPackage : UIObject
    {
        /// <summary>
        /// Divisor for tween durations: a distance of 400 gives 400 / 20 = 20 seconds.
        /// </summary>
        private int _moveSpeed = 20;
        private BalloonPackageMessage _ballPackage;
        private int _ballId;
        /// <summary>
        /// Target of the current drift, kept so OnCancelCallBack can resume toward the same point
        /// after the dialog closes.
        /// </summary>
        private Vector3 _endPosition;
        /// <summary>
        /// Shared by the drift, drag and buy-success moves; each starter kills the previous
        /// sequence before building its own.
        /// </summary>
        private Sequence _sequence;
        /// <summary>
        /// Set while the user drags, so OnBtnClick ignores clicks that come from a drag.
        /// </summary>
        private bool _isDrag;
        private readonly BalloonPackageModule _balloonPackageModule = GetModule<BalloonPackageModule>();
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly ActivityModule _actModule = GetModule<ActivityModule>();
        
        [Component("Content/ImageIcon")]
        public UIImage ImageIcon;

        [Component("Content/Image")]
        public UIImage Image;

        [Component("Board/UIObject", 0, 0, true)]
        public Transform UIObject;
        
        [Component("Board/GoodsLayer", 0, 0, true)]
        public Transform GoodsLayer;
        
        [Component("/")]
        public UIObjectMovement Movement;

        /// <summary>
        /// Non-null while the confirmation dialog is open, so further clicks don't open another;
        /// cleared on cancel and once a purchase proceeds.
        /// </summary>
        private BalloonPackageDialog _packageDialog;
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Context must be a boxed int package id, or this cast throws.
            _ballId = (int)context;
            _ballPackage = _balloonPackageModule.GetBallPackage(_ballId);
            
            // Drag start stops the drift and drag end restarts it from the release point.
            Movement.AddBeginDragEvent(OnDrag);
            Movement.AddEndDragEvent(OnDragEnd);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // Icon setup and the drift start run on refresh rather than on open.
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var ballGoodsConfig = GoodsUtils.GetGoodsConfig(_ballId);
            // With no goods config for this id the icon stays unset and no move starts.
            if (ballGoodsConfig == null)
            {
                return;
            }
            var iconPath = GoodsUtils.GetGoodsResourcesPath(_ballId);
            ImageIcon.sprite = LoadAsset<Sprite>(iconPath);
            ExecuteAnimation();
        }

        private void OnCancelCallBack()
        {
            _packageDialog = null;
            // Resumes from wherever the balloon was paused, with the duration scaled to the
            // remaining distance.
            var distance = Vector3.Distance(Transform.position, _endPosition);
            _sequence?.Kill();
            _sequence = DOTween.Sequence();
            _sequence.Append(Transform.DOLocalMove(_endPosition, distance / _moveSpeed).SetEase(Ease.Linear))
                .onComplete += OnDoMoveComplete;
        }

        private async UniTask<bool> OnMakeSureCallBack(int ballId)
        {
            var goodsConfig = GoodsUtils.GetGoodsConfig(ballId);
            var buyQuantity = goodsConfig.BuyQuantity;
            var isValidAct = _actModule.HasValidActivity(ActivityType.CurrencyConverter);
            // While the currency-converter activity runs, the price is checked against gold and
            // multiplied by ActivityModule.DiamondToCoinNum; otherwise it is checked against
            // diamonds at face value. For example, BuyQuantity 5 with a multiplier of 100 needs
            // 500 gold.
            buyQuantity *= isValidAct
                ? ActivityModule.DiamondToCoinNum
                : 1;
            
            if (isValidAct && _playerModule.Gold < buyQuantity)
            {
                
                // Short on gold: open the shop on its first page and report failure, leaving the
                // balloon paused and the dialog reference set.
                var uiShop = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
                uiShop.ChangePage(0);
                return false;
            }
            if (!isValidAct && _playerModule.Diamond < buyQuantity)
            {
                var gameApp = Singleton<GameApp>.Instance();
                var configReader = gameApp.GetConfigReader();
                // A function value of 1 sends the player to the recharge shop; any other value
                // shows a text notification instead.
                var value = FunctionUtils.GetIntValue(2003);
                if (value == 1)
                {
                    await View.CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                    return false;
                }
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                return false;
            }

            _packageDialog = null;

            // Convert the balloon's world position into goods-layer space so the free-tile search
            // starts where the balloon is.
            var smodelPos = GoodsLayer.transform.InverseTransformPoint(Transform.position);
            var isSpaceEnough = _goodsModule.FindNearBySpace(smodelPos, out var goodsLocation);
            _balloonPackageModule.BuyPackage(ballId, goodsLocation, !isSpaceEnough);
            _balloonPackageModule.RemoveScenePackage(ballId);
            // With space found, the icon flies to the tile and then recycles; without space, the
            // view recycles at once.
            if (isSpaceEnough)
            {
                PlayBuySuccessAnimation(goodsLocation);
                return true;
            }
            Recycle();
            return true;
        }

        private void OnPause()
        {
            // Stops the drift where it is; OnCancelCallBack later builds a fresh sequence toward
            // _endPosition.
            _sequence.Kill();
        }

        private void ExecuteAnimation()
        {
            
            var localPos = Transform.localPosition;
            if (!(Transform.parent is RectTransform rect))
            {
                return;
            }
            var size = rect.sizeDelta;
            // Minimum x for the random end point: past a quarter of the parent width, 200 to the
            // right of the current x, otherwise the quarter mark. With width 1000, x 300 gives 500
            // and x 100 gives 250.
            var x = localPos.x > size.x / 4 ? localPos.x + 200 : size.x / 4;
            
            _endPosition = GetAnimationEndPosition(x);
            var distance = Vector3.Distance(Transform.position, _endPosition);
            _sequence?.Kill();
            _sequence = DOTween.Sequence();
            _sequence.Append(Transform.DOLocalMove(_endPosition, distance / _moveSpeed).SetEase(Ease.Linear))
                .onComplete += OnDoMoveComplete;
        }

        private void OnDoMoveComplete()
        {
            _balloonPackageModule.RemoveScenePackage(_ballId);
            _isDrag = false;
            Recycle();
        }

        public Vector3 GetAnimationEndPosition(float minValue)
        {
            if (!(Transform.parent is RectTransform rect))
            {
                // Without a RectTransform parent the end point falls back to Vector3.down.
                return Vector3.down;
            }
            return RandomXY(rect, (int)minValue);
        }

        private Vector3 RandomXY(RectTransform rect, int minValue)
        {
            var width = rect.sizeDelta.x;
            var x = minValue;
            // Upper bound is half the parent width plus 2000, with y fixed at -2300; for width
            // 1000 and minValue 250, x is drawn between 250 and 2500.
            var max = (int)(width / 2 + 2000);
            return new Vector3(RandomUtils.Range(x, max), -2300);
        }
        
        [ComponentEvent("Content", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnClick()
        {
            if (_isDrag || _packageDialog != null)
            {
                return;
            }
            // Stop if the module no longer holds this package.
            if (_balloonPackageModule.GetBallPackage(_ballId) == null)
            {
                return;
            }

            OnPause();
            var dialog = await View.CreateTopView<BalloonPackageDialog>(GetDestroyCancellationToken(), _ballId);
            _packageDialog = dialog;
            // Cancel resumes the drift; confirm runs the currency checks and purchase.
            _packageDialog.SetMakeSureAndCancelCallBack(OnCancelCallBack, OnMakeSureCallBack);
        }

        private void OnDrag()
        {
            _isDrag = true;
            _sequence.Kill();
        }

        private void OnDragEnd()
        {
            _isDrag = false;
            var localPos = Transform.localPosition;
            if (!(Transform.parent is RectTransform rect))
            {
                return;
            }
            var size = rect.sizeDelta;
            // Same minimum-x rule as ExecuteAnimation, recomputed from the point where the drag
            // was released.
            var x = localPos.x > size.x / 4 ? localPos.x + 200 : size.x / 4;
            _endPosition = GetAnimationEndPosition((int)x);
            _sequence?.Kill();
            _sequence = DOTween.Sequence();
            // Distance here is measured from localPosition, so the duration follows the
            // local-space length.
            var distance = Vector3.Distance(localPos, _endPosition);
            _sequence.Append(Transform.DOLocalMove(_endPosition, distance / _moveSpeed).SetEase(Ease.Linear))
                .onComplete += OnDoMoveComplete;
        }

        private void PlayBuySuccessAnimation(Vector2Int location)
        {
            _sequence.Kill();
            var tileCenter = TilesUtils.GetTileCenter(location);
            // The tile center is in goods-layer space and DOMove works in world space; the 0.7 s
            // flight ends in OnDoMoveComplete, which removes the package and recycles the view.
            var posWorld = GoodsLayer.transform.TransformPoint(tileCenter);
            _sequence = DOTween.Sequence();
            _sequence.Append(ImageIcon.transform.DOMove(posWorld, 0.7f))
                .onComplete += OnDoMoveComplete;
        }

        protected override bool OnClose()
        {
            // Killing here stops OnDoMoveComplete from firing after the view has closed.
            _sequence?.Kill();
            _sequence = null;
            return base.OnClose();
        }
    }
}
