/*
 * UI item for one bubble held in BubbleModule, identified by the ulong id it is opened with. It
 * writes its position back into the module's bubble data through ChangeDataLocation after a drag
 * ends, after its entry tweens finish and after a drop fails. It enters the scene either through
 * DoMoveCenter or through ToScene, and both paths end with the show animation, the glow effect and
 * clicking enabled. Clicking a bag bubble dispatches an event, while other bubbles try to drop
 * onto the tile beneath them and shrink away on success.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Game.Scenes.Board;
using Game.Scenes.Tiles;
using Game.UI;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using Vector2Int = UnityEngine.Vector2Int;

namespace Hotfix.Game.UI.Bubble
{
    [Asset("Assets/Bundles/UI/UIView/Bubble/Prefabs/Bubble.prefab")]
    public class BubbleItem : UIItem
    {
        [Component("Board/GoodsLayer", 0, 0, true)]
        public Transform GoodsLayer;
        [Component("Bubble/Content/Image${range}", 1, 4)]
        public List<UIImage> GoodsIcons;

        [Component]
        public UIObjectMovement ObjectMovement;

        [Component]
        public Animation Animation;

        [GameObject("Bubble")]
        public GameObject BubbleContent;

        [GameObject("EFF_QiQiuGlow")]
        public GameObject EffGlow;

        [GameObject("EFF_QiQiuDianJi")]
        public GameObject EffClick;

        [GameObject("Bubble/EFF_CaiLiaoiGlow")]
        public GameObject EffRefresh;

        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();

        /// <summary>
        /// Icon slots are hidden by making them fully transparent rather than deactivating them;
        /// NormalColor shows a sprite untinted.
        /// </summary>
        private static readonly Color AlphaColor = new Color(1, 1, 1, 0);
        private static readonly Color NormalColor = new Color(1, 1, 1);

        private ulong _bubbleId;
        /// <summary>
        /// Zero means no listener was added, and removal is skipped in that case.
        /// </summary>
        private uint _waitRefreshEventCancelHandle;
        private IEventDispatcher _dispatcher;

        /// <summary>
        /// False until OnOpen enables a normal bubble or an entry tween completes; OnBubbleClick
        /// ignores it for bag bubbles.
        /// </summary>
        private bool _canClick;

        /// <summary>
        /// The context must be a boxed ulong. If the module has no data for the id, it returns
        /// false before base.OnOpen runs. Bag bubbles and bubbles flagged for another scene cannot
        /// be dragged and stay unclickable through _canClick; every other bubble becomes clickable
        /// at once and shows its icons.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            _bubbleId = (ulong)context;
            _dispatcher = GameApp.Instance().GetEventDispatcher();
            ObjectMovement.AddEndDragEvent(ChangeDataLocation);
            var bubbleData = _bubbleModule.GetBubbleData(_bubbleId);
            if (bubbleData == null)
            {
                return false;
            }

            if (bubbleData.Type == BubbleType.Bag || bubbleData.IsOtherSceneFlag)
            {
                ObjectMovement.enabled = false;
            }
            else
            {
                _canClick = true;
                RefreshIcon();
            }

            return await base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            // Killing the transform's tweens stops the DoMoveCenter and ToScreenCenter completion
            // callbacks from running on a closed item.
            Transform.DOKill();
            return base.OnClose();
        }

        public void SetWaitRefreshEvent(int eventId)
        {
            // Keeps the handle so ToScene or DelEvent can remove the listener later.
            _waitRefreshEventCancelHandle = _dispatcher.AddEventListener(_ =>
            {
                PlayReceiveEffect().Forget();
            }, eventId);
        }

        /// <summary>
        /// 读取地图数据后 移动到中心播动画
        /// </summary>
        public void DoMoveCenter(Vector3 startPosition)
        {
            // The screen centre is mapped through the scene camera into the Object canvas; this
            // target is saved into the bubble data before the move starts.
            var targetPosition = HotfixApp.Instance().GetUIManager()
                .GetCanvasByViewLevel("Object").InverseTransformPoint(
                    GameApp.Instance().SceneCamera.ScreenToWorldPoint(
                        new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)));
            targetPosition.z = 1f;
            startPosition.z = 1f;
            _bubbleModule.GetBubbleData(_bubbleId).LocalPosition = targetPosition;
            Transform.localScale = Vector3.zero;
            Transform.localPosition = startPosition;
            ObjectMovement.enabled = false;
            // Scale goes from 0 to 0.5 in 0.2 s, then to 1 in 0.35 s, ending at 0.55 s, just
            // before the 0.6 s move completes and enables clicking and dragging.
            Transform.DOScale(Vector3.one * 0.5f, 0.2f)
                .OnComplete(() => Transform.DOScale(Vector3.one, 0.35f));
            Transform.DOLocalMove(targetPosition, 0.6f)
                .OnComplete(() =>
                {
                    PlayShowBubbleAnimation();
                    _canClick = true;
                    ObjectMovement.enabled = true;
                    ChangeDataLocation();
                });
        }

        /// <summary>
        /// Scene bubbles store their own local position; other types store the screen centre in
        /// Object canvas space. Either way z is stored as 0, replacing the z of 1 used during the
        /// entry tweens.
        /// </summary>
        public void ChangeDataLocation()
        {
            var data = _bubbleModule.GetBubbleData(_bubbleId);
            if (data == null)
            {
                return;
            }

            Vector3 location;
            if (data.Type == BubbleType.SceneBubble)
            {
                location = Transform.localPosition;
            }
            else
            {
                location = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Object")
                    .InverseTransformPoint(
                        GameApp.Instance().SceneCamera.ScreenToWorldPoint(new Vector2(Screen.width * 0.5f,
                            Screen.height * 0.5f)));
            }

            location.z = 0;
            data.LocalPosition = location;
        }

        private async UniTaskVoid PlayReceiveEffect()
        {
            // While the refresh effect is showing, further events are ignored, including their
            // icon refresh; the effect turns off after 700 ms.
            if (EffRefresh.activeInHierarchy)
            {
                return;
            }

            EffRefresh.SetActive(true);
            RefreshIcon();
            await UniTask.Delay(700, cancellationToken: GetDestroyCancellationToken());
            EffRefresh.SetActive(false);
        }

        private void PlayShowBubbleAnimation()
        {
            Animation.Play();
            PlayToSceneEffect().Forget();
        }

        [Event(EventIdDef.PlayShowBubbleAnimation)]
        public void OnPlayShowBubbleAnimation(IEvent e)
        {
            // Only an event whose context is this bubble's id plays the animation.
            if (e.GetContext() is not ulong id || id != _bubbleId)
            {
                return;
            }

            PlayShowBubbleAnimation();
        }

        public void ToScene()
        {
            if (_waitRefreshEventCancelHandle != 0)
            {
                _dispatcher.RemoveEventListener(_waitRefreshEventCancelHandle);
            }

            RefreshIcon();
            ToScreenCenter();
        }

        public void DelEvent()
        {
            if (_waitRefreshEventCancelHandle != 0)
            {
                _dispatcher.RemoveEventListener(_waitRefreshEventCancelHandle);
            }
        }

        /// <summary>
        /// Two 0.3 s moves in the Dialog canvas: first to a fifth of the way, e.g. (100, 60, 0) for
        /// an end of (500, 300, 0), then the scale is set to 0 and it moves to the end. It is then
        /// reparented to the Object canvas at the screen centre as mapped by the scene camera,
        /// where the show animation plays and clicking and dragging are enabled.
        /// </summary>
        private void ToScreenCenter()
        {
            var screenPoint = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            var endPosition = HotfixApp.Instance().GetUIManager()
                .GetCanvasByViewLevel("Dialog")
                .InverseTransformPoint(GameApp.Instance().UICamera.ScreenToWorldPoint(screenPoint));
            endPosition.z = 0f;
            Transform.DOLocalMove(endPosition * 0.2f, 0.3f)
                .OnComplete(() =>
                {
                    Transform.localScale = Vector3.zero;
                    Transform.DOLocalMove(endPosition, 0.3f).OnComplete(() =>
                    {
                        var canvasObject = HotfixApp.Instance().GetUIManager()
                            .GetCanvasByViewLevel("Object");
                        var targetPosition = canvasObject.InverseTransformPoint(
                            GameApp.Instance().SceneCamera.ScreenToWorldPoint(screenPoint));
                        targetPosition.z = 1f;
                        Transform.SetParent(canvasObject);
                        Transform.localPosition = targetPosition;
                        Animation.Play();
                        PlayToSceneEffect().Forget();
                        ChangeDataLocation();
                        _canClick = true;
                        ObjectMovement.enabled = true;
                    });
                });
        }

        /// <summary>
        /// Shows the glow for 2 s; destroying the item cancels the wait.
        /// </summary>
        public async UniTaskVoid PlayToSceneEffect()
        {
            EffGlow.SetActive(true);
            await UniTask.Delay(2000, cancellationToken: GetDestroyCancellationToken());
            EffGlow.SetActive(false);
        }

        /// <summary>
        /// Slot i shows goods ids[i] only when i is within the array and the id is non-zero. With
        /// ids [5, 0] and four slots, slot 0 shows goods 5 and slots 1 to 3 are transparent.
        /// </summary>
        public void RefreshIcon()
        {
            var ids = _bubbleModule.GetBubbleShowGoodsIds(_bubbleId);

            for (var i = 0; i < GoodsIcons.Count; i++)
            {
                var icon = GoodsIcons[i];
                if (i < ids.Length)
                {
                    var id = ids[i];
                    icon.color = id != 0 ? NormalColor : AlphaColor;
                    if (id != 0)
                    {
                        icon.sprite = LoadAsset<Sprite>(GoodsUtils.GetGoodsResourcesPath(id));
                    }
                }
                else
                {
                    icon.color = AlphaColor;
                }
            }
        }

        [ComponentEvent("Bubble")]
        public void OnBubbleClick()
        {
            var data = _bubbleModule.GetBubbleData(_bubbleId);
            if (data == null || GameObject == null)
            {
                return;
            }

            // Bag bubbles only report their BubbleIndex through OnUiBubbleClick and skip the
            // _canClick check.
            if (data.Type == BubbleType.Bag)
            {
                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.OnUiBubbleClick, data.BubbleIndex);
                return;
            }

            if (!_canClick)
            {
                return;
            }

            PlaySoundById(SoundIdDef.OpenBubble, false);
            // The position is converted through world space into GoodsLayer space, stored in the
            // data and mapped to a tile for the drop.
            var localPosition = Transform.parent.TransformPoint(Transform.localPosition);
            localPosition = GoodsLayer.InverseTransformPoint(localPosition);
            data.LocalPosition = localPosition;
            var location = TilesUtils.PositionToTileLocation(localPosition);
            if (!_bubbleModule.DropBubbleData(_bubbleId, location, false))
            {
                // On a failed drop, ChangeDataLocation overwrites the GoodsLayer position just
                // stored and the icons are redrawn.
                ChangeDataLocation();
                RefreshIcon();
                return;
            }

            // On success the click effect plays and the content shrinks to nothing over 0.5 s.
            EffClick.SetActive(true);
            ObjectMovement.enabled = true;
            BubbleContent.GetComponent<Animation>().Stop();
            BubbleContent.transform.DOScale(Vector3.zero, 0.5f);
        }
    }
}
