/*
 * Drives one floating spirit on the board UI. It spawns at a module-chosen offset from the scene
 * camera's top-left corner, then drifts linearly at a fixed speed toward a random point far right
 * of and below its parent's center; the player can drag it or tap it. A refresh stores a
 * SpiritContext, starts the move and shows one of four lazily loaded effect prefabs. A tap grants
 * goods in one of three ways: it places one item, drops one onto the tile below, or opens an ad
 * reward dialog. Reaching the end point, the recycle after a reward, or a crop activity ending
 * each mark the spirit complete in NewSpiritModule and dispatch SpiritChanged.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Spirit;
using Hotfix.Game.UI.Advertising;
using UnityEngine;
using Game.Scenes.Board;
using Game.Scenes.Tiles;
using Hotfix.Game.Entities;
using vFrame.Core.Events;

namespace Hotfix.Game.Scenes.Board
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/SpiritItem.prefab")]
    public class SpiritView : GameObjectView
    {
        /// <summary>
        /// True while the view holds no active spirit. SetData clears it, every completion path
        /// sets it again, and UserSpirit exposes it.
        /// </summary>
        private bool _isFree = true;
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        /// <summary>
        /// Speed in local units per second. Each tween lasts distance / _moveSpeed, so 600 units
        /// take 20 seconds.
        /// </summary>
        private int _moveSpeed = 30;
        /// <summary>
        /// Scales the module's spawn offset. An offset of (0.5, -0.2) starts the spirit 50 right of
        /// and 20 below the camera's top-left corner.
        /// </summary>
        private int _posRange = 100;
        private const string SpiritNormalPrefab = "Assets/Bundles/Effects/Prefabs/EFF_XiaoJingLing_H.prefab";
        private const string SpiritMainSceneViceIslandPrefab = "Assets/Bundles/Effects/Prefabs/EFF_XiaoJingLing_ViceIsland_L.prefab";
        private const string SpiritAdPrefab = "Assets/Bundles/Effects/Prefabs/EFF_XiaoJingLing_Z.prefab";
        private const string FoliagePrefab = "Assets/Bundles/Effects/Prefabs/EFF_Foliage.prefab";

        private SpiritContext _spiritContext;
        /// <summary>
        /// Set during a drag. Taps and the activity-end handler are ignored while it is set.
        /// </summary>
        private bool _isDrag;
        /// <summary>
        /// Set once a reward is taken or the spirit is force-completed, so further taps are
        /// ignored.
        /// </summary>
        private bool _isBreak;
        private readonly NewSpiritModule _spiritModule = GetModule<NewSpiritModule>();
        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();
        private readonly ActivityModule _actModule = GetModule<ActivityModule>();
        
        [Component("Board/GoodsLayer", Ignore = true)]
        public Transform GoodsLayer;
        
        [Component("Board/FloatUIObject", Ignore = true)]
        public Transform FloatUIObject;
        
        [GameObject("BreakParticle", Ignore = false)]
        public GameObject BreakParticle;

        [GameObject("CameraBusiness", Ignore = false)]
        public GameObject CameraBusiness;

        [GameObject("NormalGift", Ignore = false)]
        public GameObject NormalGift;

        /// <summary>
        /// The current drift tween. It is killed before every new move, on drag, on pause and on
        /// close.
        /// </summary>
        private Sequence _sequence;
        /// <summary>
        /// End point of the current drift. ContinueMove reuses it, while OnDragEnd picks a new one.
        /// </summary>
        private Vector3 _moveEndPosition;
        /// <summary>
        /// Instances of the four effect prefabs. Each is created on first use under this Transform,
        /// reused afterwards, and destroyed in OnClose.
        /// </summary>
        private GameObject _normalSpirit;
        private GameObject _mainSceneViceIslandSpirit;
        private GameObject _adSpirit;
        private GameObject _foliageSpirit;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Parks the view far off-screen until a spirit is assigned, as SetPosition does.
            Transform.localPosition = new Vector3(999999f, 999999f);
            // DoCompleteState hides every effect and deactivates the object, so the next line
            // reactivates it.
            DoCompleteState();
            Transform.gameObject.SetActive(true);
            return true;
        }

        private void DoCompleteState()
        {
            HideSpirit();
            BreakParticle.SetActive(false);
            CameraBusiness.SetActive(false);
            NormalGift.SetActive(false);
            _sequence?.Kill();
            Transform.gameObject.SetActive(false);
        }
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // Order matters. SetData stores the context that UpdateView and ShowSpirit read, and
            // UpdateView starts the drift before the effect prefab has finished loading.
            SetData(context);
            UpdateView();
            await ShowSpirit();
            return true;
        }

        public void SetData(object context)
        {
            // Any other context type leaves the previous spirit and flags untouched.
            if (context is not SpiritContext spiritData) return;
            _spiritContext = spiritData;
            _isFree = false;
            _isDrag = false;
            _isBreak = false;
            Transform.gameObject.SetActive(true);
        }

        private async UniTask ShowSpirit()
        {
            if (_spiritContext == null) return;

            // Flags are checked in a fixed priority: advertising, then vice island, then activity,
            // otherwise normal. Only the first match is shown.
            if (_spiritContext.IsAdvertisingSpirit)
            {
                if (_adSpirit == null)
                {
                    _adSpirit = await LoadAssetAsync<GameObject>(SpiritAdPrefab);
                    // The loaded asset is replaced by its instance under this Transform, so later
                    // refreshes skip loading.
                    _adSpirit = GameObject.Instantiate(_adSpirit, Transform);
                    _adSpirit.transform.localPosition = new Vector3(-27.5f, 43, 0);
                }
                _adSpirit.SetActive(true);
            }
            else if (_spiritContext.IsViceIslandSpirit)
            {
                if (_mainSceneViceIslandSpirit == null)
                {
                    _mainSceneViceIslandSpirit = await LoadAssetAsync<GameObject>(SpiritMainSceneViceIslandPrefab);
                    _mainSceneViceIslandSpirit = GameObject.Instantiate(_mainSceneViceIslandSpirit, Transform);
                    _mainSceneViceIslandSpirit.transform.localPosition = new Vector3(-26f, 34.5f, 0);
                }
                _mainSceneViceIslandSpirit.SetActive(true);
            }
            else if (_spiritContext.IsActivitySpirit)
            {
                if (_foliageSpirit == null)
                {
                    _foliageSpirit = await LoadAssetAsync<GameObject>(FoliagePrefab);
                    // The foliage effect keeps the prefab's own local position.
                    _foliageSpirit = GameObject.Instantiate(_foliageSpirit, Transform);
                }
                _foliageSpirit.SetActive(true);
            }
            else
            {
                if (_normalSpirit == null)
                {
                    _normalSpirit = await LoadAssetAsync<GameObject>(SpiritNormalPrefab);
                    _normalSpirit = GameObject.Instantiate(_normalSpirit, Transform);
                    _normalSpirit.transform.localPosition = new Vector3(-15.5f, 38.5f, 0);
                }
                _normalSpirit.SetActive(true);
            }
        }

        private void HideSpirit()
        {
            if (_adSpirit != null) _adSpirit.SetActive(false);
            if (_mainSceneViceIslandSpirit != null) _mainSceneViceIslandSpirit.SetActive(false);
            if (_normalSpirit != null) _normalSpirit.SetActive(false);
            if (_foliageSpirit != null) _foliageSpirit.SetActive(false);
        }
        
        private void ExecuteAnimation()
        {
            var game = GameApp.Instance();
            // Viewport (0, 1) is the top-left of the scene camera. It is converted into
            // FloatUIObject's local space as the base spawn point.
            var vector = game.SceneCamera.ViewportToScreenPoint(new Vector2(0, 1));
            RectTransformUtility.ScreenPointToLocalPointInRectangle(FloatUIObject as RectTransform, vector, game.SceneCamera, out var reconvert);
            var random = _spiritModule.GetSpiritGeneratePosition(_spiritContext.SpiritId);
            var x = reconvert.x + random.x * _posRange;
            var y = reconvert.y + random.y * _posRange;
            Transform.localPosition = new Vector3(x, y);
            _moveEndPosition = GetAnimationEndPosition();
            // Duration is distance over speed, so every drift moves at the same pace. For example,
            // 2400 units at 30 take 80 seconds.
            var distanceMove = Vector3.Distance(Transform.localPosition, _moveEndPosition);
            _sequence = DOTween.Sequence();
            // Completing the sequence finishes the spirit through OnDoMoveComplete.
            _sequence.Append(Transform.DOLocalMove(_moveEndPosition, distanceMove / _moveSpeed).SetEase(Ease.Linear))
                .onComplete = OnDoMoveComplete;
        }

        private void OnDoMoveComplete()
        {
            // Reaching the end counts as completion. The spirit is marked complete, the module is
            // told that one spirit finished, and listeners receive the spirit id.
            _isFree = true;
            DoCompleteState();
            Transform.gameObject.SetActive(false);
            _spiritModule.MarkSpiritToComplete(_spiritContext.SpiritId);
            _spiritModule.SpiritComplete();
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SpiritChanged, _spiritContext.SpiritId);
        }

        private void OnDrag()
        {
            _isDrag = true;
            // Stopping the drift lets the drag component move the Transform freely.
            _sequence.Kill();
            PlaySoundById(SoundIdDef.ElfDrag);
        }

        private void OnDragEnd()
        {
            _sequence.Kill();
            _isDrag = false;
            // Where the drag left the spirit; the resumed drift starts from here.
            var temp = Transform.localPosition;
            // Without a RectTransform parent no new drift starts, so the spirit stays where it was
            // dropped.
            if (Transform.parent is not RectTransform)
            {
                return;
            }
            _moveEndPosition = GetAnimationEndPosition();
            _sequence = DOTween.Sequence();
            var distanceMove = Vector3.Distance(temp, _moveEndPosition);
            _sequence.Append(Transform.DOLocalMove(_moveEndPosition, distanceMove / _moveSpeed).SetEase(Ease.Linear))
                .onComplete = OnDoMoveComplete;
        }

        private void UpdateView()
        {
            BreakParticle.SetActive(false);
            // The camera icon shows only for advertising spirits. The gift icon shows only for
            // spirits that are neither advertising nor activity spirits.
            CameraBusiness.SetActive(_spiritContext.IsAdvertisingSpirit);
            NormalGift.SetActive(!_spiritContext.IsAdvertisingSpirit && !_spiritContext.IsActivitySpirit);
            var moveObject = Transform.GetComponent<UIObjectMovement>();
            if (moveObject != null)
            {
                // Re-enabled here because the tap paths disable dragging during the break
                // animation.
                moveObject.enabled = true;
                moveObject.AddBeginDragEvent(OnDrag);
                moveObject.AddEndDragEvent(OnDragEnd);
            }
            Transform.gameObject.SetActive(true);
            // Runs after the view is active so the spawn position and tween apply to the visible
            // object.
            ExecuteAnimation();
        }

        public Vector3 GetAnimationEndPosition()
        {
            // Without a RectTransform parent the end point is Vector3.down, (0, -1, 0).
            if (Transform.parent is RectTransform parentTf)
            {
                return RandomXy(parentTf);
            }
            return Vector3.down;
        }
        
        private Vector3 RandomXy(RectTransform rect)
        {
            // Half the parent width, truncated to int. A width of 1080 gives an end x of roughly
            // 740 to 2540, and y is always -2300.
            var width = (int)(rect.sizeDelta.x * 0.5f);
            return new Vector3(RandomUtils.Range(width + 200, width + 2000), -2300f);
        }

        public bool UserSpirit()
        {
            return _isFree;
        }
        private async UniTask OpenAdvertisingSpirit()
        {
            // The drift stops while the reward dialog is open. The dialog's callbacks decide what
            // happens next.
            PauseDoMove();
            await OpenRewardSelectDialog();
        }

        private async UniTask ReceiveNormalSpirit()
        {
            // The spirit's world position is taken into GoodsLayer space to search for a free tile
            // near it.
            var localPos = GoodsLayer.transform.InverseTransformPoint(Transform.position);
            var findOk = _goodsModule.FindNearBySpace(localPos, out var location);
            // With no free tile only a text notification appears; the spirit keeps drifting and
            // can still be tapped.
            if (!findOk)
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                return;
            }
            // Only the first goods item of the context is placed.
            _goodsModule.AddSingleGoods(_spiritContext.GoodsItems[0].GoodsId, location);
            PlaySoundById(SoundIdDef.ElfDrag);
            PlayBreakAnimation(location);
            // RecycleSpirit waits two seconds so the 0.5-second flight and the break particle can
            // play before completion.
            await RecycleSpirit();
        }

        private async UniTask ReceiveMainViceIslandSpirit()
        {
            var localPos = GoodsLayer.InverseTransformPoint(Transform.position);
            // Instead of searching for space, this path drops the goods on the tile under the
            // spirit. On failure only an error is logged, and the spirit can still be tapped.
            var goodsOperator = new GoodsDrop(new List<int>(){_spiritContext.GoodsItems[0].GoodsId});
            if (!_goodsModule.DropGoods(TilesUtils.PositionToTileLocation(localPos), goodsOperator))
            {
                Debug.LogError($"Receive MainScene ViceIslandSpirit fail! GoodsId is {_spiritContext.GoodsItems[0].GoodsId}");
                return;
            }
            // The spirit breaks in place without flying to a tile. It is marked complete
            // immediately, but the module and listeners hear of it only after the recycle delay.
            _isBreak = true;
            _spiritModule.MarkSpiritToComplete(_spiritContext.SpiritId);
            //点击时候删掉拖拽组件，防止动画没执行完就被拖拽走
            var moveObject = Transform.GetComponent<UIObjectMovement>();
            if (moveObject != null)
            {
                moveObject.enabled = false;
            }
            PlaySoundById(SoundIdDef.ElfLand);
            ResetSpiritState();
            await RecycleSpirit();
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnItemClick()
        {
            // Taps are ignored during a drag or once a reward is underway.
            if (_isDrag || _isBreak) return;
            if (_spiritContext.IsAdvertisingSpirit)
            {
                await OpenAdvertisingSpirit();
                return;
            }
            
            if (_spiritContext.IsViceIslandSpirit)
            {
                await ReceiveMainViceIslandSpirit();
                return;
            }
            
            await ReceiveNormalSpirit();
        }

        private async UniTask OpenRewardSelectDialog()
        {
            var view = await CreateTopView<SpiritAdvertising>(cancellationToken: GetDestroyCancellationToken(), context: _spiritContext);
            // ExecuteGoodsDrop handles a chosen reward. The other callback resumes the drift
            // toward the stored end point.
            view.SetSelectCallBack(ExecuteGoodsDrop,() =>
            {
                ContinueMove();
            });
        }

        private void PlayBreakAnimation(Vector2Int location, bool moveCamera = false)
        {
            // Stops the drift, marks the spirit complete and disables dragging, then flies the
            // spirit to the tile center in world space over 0.5 seconds.
            _sequence.Kill();
            var objectPos = location.GetTileCenter();
            var pos = GoodsLayer.transform.TransformPoint(objectPos);
            _spiritModule.MarkSpiritToComplete(_spiritContext.SpiritId);
            _isBreak = true;
            var moveObject = Transform.GetComponent<UIObjectMovement>();
            if (moveObject != null)
            {
                moveObject.enabled = false;
            }
            Transform.DOMove(pos, 0.5f).OnComplete(() =>
            {
                PlaySoundById(SoundIdDef.ElfLand);
                ResetSpiritState();
            });
            // Only the ad reward path passes moveCamera, which asks listeners to bring the camera
            // to the tile.
            if (!moveCamera) return;
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.OperateCamera, location);
        }

        private async UniTask RecycleSpirit()
        {
            // The delay is cancelled if the view is destroyed, and the completion steps after it
            // then do not run.
            await UniTask.Delay(2000,false, cancellationToken: GetDestroyCancellationToken());
            DoCompleteState();
            Transform.gameObject.SetActive(false);
            // Completion is announced only after the delay, and _isFree is set last.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SpiritChanged, _spiritContext.SpiritId);
            _spiritModule.SpiritComplete();
            _isFree = true;
        }

        private void ResetSpiritState()
        {
            HideSpirit();
            // Turning the particle off and then on makes it start again even if it was already
            // active.
            BreakParticle.SetActive(false);
            BreakParticle.SetActive(true);
            NormalGift.SetActive(false);
        }

        private async UniTask ExecuteGoodsDrop(SpiritGoodsContext goodsContext)
        {
            var localPos = GoodsLayer.transform.InverseTransformPoint(Transform.position);
            
            // Requests GoodsCount free tiles near the spirit. The loop either uses every returned
            // location or none of them.
            var findOk = _goodsModule.FindNearBySpace(localPos, goodsContext.GoodsCount, out var locations);
            var goodsList = new List<int>();
            //没找到就直接气泡生成，正常流程是存在空位置属性可以生成的
            for (var i = 0; i < goodsContext.GoodsCount; i++)
            {
                // When space was found, each item goes on its own tile with triggerCheck off. Only
                // after the last item does the spirit break, fly to that tile with the camera
                // following, and recycle. For example, GoodsCount 3 fills locations[0] to
                // locations[2] and breaks toward locations[2].
                if (findOk)
                {
                    _goodsModule.AddSingleGoods(goodsContext.GoodsId, locations[i],triggerCheck: false);
                    if(i + 1 >= goodsContext.GoodsCount)   //最后一个goods生成的时候生成
                    {
                        PlaySoundById(SoundIdDef.ElfDrag);
                        PlayBreakAnimation(locations[i], true);
                        CameraBusiness.SetActive(false);
                        await RecycleSpirit();
                    }
                }
                else
                {
                    // Without space every item is collected into one list for a bubble.
                    goodsList.Add(goodsContext.GoodsId);
                }
            }

            if (findOk) return;
            
            // The bubble is created at the screen-center position of the Object UI level and
            // handed to listeners. The spirit then completes at once, without flying.
            var bubble = _bubbleModule.CreateBubbleToScene(goodsList, UIDef.UILevel.GetLocalPositionByScreenCenter("Object"));
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BubbleToView, bubble);
            AdSpiritReset();
        }

        private void AdSpiritReset()
        {
            DoCompleteState();
            CameraBusiness.gameObject.SetActive(false);
            // Same completion steps as OnDoMoveComplete, without the two-second wait that
            // RecycleSpirit uses.
            _spiritModule.MarkSpiritToComplete(_spiritContext.SpiritId);
            _spiritModule.SpiritComplete();
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SpiritChanged, _spiritContext.SpiritId);
            _isFree = true;
        }

        private void PauseDoMove()
        {
            _sequence.Kill();
        }
        
        //立即执行选择精灵道具后的回调，防止UI反应过慢
        private void ContinueMove()
        {
            // Resumes toward the stored _moveEndPosition from the current position, keeping the
            // same speed.
            _sequence.Kill();
            _sequence = DOTween.Sequence();
            var distance = Vector3.Distance(Transform.localPosition, _moveEndPosition);
            _sequence.Append(Transform.DOLocalMove(_moveEndPosition, distance / _moveSpeed).SetEase(Ease.Linear))
                .onComplete = OnDoMoveComplete;
        }
        
        protected override bool OnClose()
        {
            _sequence?.Kill();
            _sequence = null;
            // Effect instances are destroyed rather than hidden, so the next open loads them
            // again.
            if (_adSpirit != null)
            {
                GameObject.Destroy(_adSpirit);
                _adSpirit = null;
            }
            if (_mainSceneViceIslandSpirit != null)
            {
                GameObject.Destroy(_mainSceneViceIslandSpirit);
                _mainSceneViceIslandSpirit = null;
            }
            if (_normalSpirit != null)
            {
                GameObject.Destroy(_normalSpirit);
                _normalSpirit = null;
            }
            if (_foliageSpirit != null)
            {
                GameObject.Destroy(_foliageSpirit);
                _foliageSpirit = null;
            }
            return base.OnClose();
        }

        /// <summary>
        /// 对象池使用
        /// </summary>
        public void OnRecycleCallBack()
        {
            // Only the tween is cleared for pooling; the effect instances and the context are
            // kept.
            _sequence?.Kill();
            _sequence = null;
        }
        
        public void SetPosition()
        {
            Transform.localPosition = new Vector3(999999f, 999999f);
        }
        
        [Event(EventIdDef.ActivityRefresh)]
        public void OnActivityStateRefresh(IEvent e)
        {
            // Only a live activity spirit that is not being dragged reacts, and the event context
            // must be an activity id.
            if (_spiritContext == null || _spiritContext.IsComplete || !_spiritContext.IsActivitySpirit || _isDrag)
                return;
            if (e.GetContext() is not int actId)
                return;
            // The spirit is force-completed only when that activity is a crop activity in the Over
            // state.
            if (!_actModule.ActDic.TryGetValue(actId, out var actObj) 
                || actObj.ActType != ActivityType.Crop || actObj.State != ActivityStateType.Over)
                return;

            // Completes without a reward. The spirit is marked complete and hidden, the change is
            // announced, and the view is freed.
            _isBreak = true;
            _spiritModule.MarkSpiritToComplete(_spiritContext.SpiritId);
            DoCompleteState();
            GameApp.Instance().GetEventDispatcher()
                .DispatchEvent(EventIdDef.SpiritChanged,
                    _spiritContext.SpiritId);
            _spiritModule.SpiritComplete();
            _isFree = true;
        }
    }
}
