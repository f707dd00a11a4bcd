/*
 * Highlights a UI element during a guide step by cloning it into this panel's SafeArea and
 * pointing an arrow at the copy. OnRefresh calls UpdateView, which sets the mask image's alpha
 * from the step record, clones the element GuideModule returns for the step's CommonParams, and
 * places the clone and arrow at that element's screen position. A timer with a 0.33-second
 * interval keeps calling SetCloneTargetPosition so the copy follows the real element, and
 * DelaySetCloneTarget shows the copy and arrow after the record's DelayTime. The copy gets an
 * EventPropagation whose Target is the real element, and any LongPress on the copy is disabled.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
namespace Hotfix.Game.UI.Guide
{
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideButtonClick.prefab")]
    [UIView("Guide", false)]
    public class GuideButtonClick : GuidePanel
    {
        
        /// <summary>
        /// Gap in local units between the clone's edge and the arrow's edge for the four straight
        /// directions; the diagonal directions use _offset1, which starts at zero.
        /// </summary>
        private int _offset = 15;
        
        private int _offset1;
        
        private GuideModule _guideModule = GetModule<GuideModule>();
        
        /// <summary>
        /// The copy parented under SafeArea, shared by UpdateView, the timer callback,
        /// DelaySetCloneTarget and SetArrowPosition.
        /// </summary>
        private Transform _cloneTargetTransform;
        
        [Component("SafeArea")]
        public Transform SafeArea;

        [Component("SafeArea/ImageArrow")]
        public Transform ImageArrow;

        /// <summary>
        /// Cancelled before a new one is attached in UpdateView, so repeated refreshes keep one
        /// position timer, and cancelled again in OnClose.
        /// </summary>
        private Timer _timer;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // UpdateView reads GuideStepRecord, so the context goes to SetData before Refresh.
            SetData(context);
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            //设置镂空图片
            var image = this.Transform.GetComponent<UIImage>();
            if (image != null)
            {
                var color = image.color;
                // Alpha is configured on a 0–255 scale, so 128 gives 128 / 255 ≈ 0.50 opacity.
                color.a = this.GuideStepRecord.Alpha / 255.0f;
                image.color = color;
            }
            //设置克隆物品
            var result = this.CloneGuideTargetElement();
            // The clone is hidden until DelaySetCloneTarget runs. If CloneGuideTargetElement fails
            // before instantiating, _cloneTargetTransform keeps its previous value, which may be
            // null.
            if (this._cloneTargetTransform != null)
            {
                this._cloneTargetTransform.gameObject.SetActive(false);
            }
            this.ImageArrow.gameObject.SetActive(false);
            // On failure the clone and arrow stay hidden, and no timer or delayed reveal is
            // started.
            if (!result)
            {
                return;
            }
            //设置克隆物品位置
            this.SetCloneTargetPosition();
            //定时监听位置的变化
            _timer?.Cancel();
            // Starts a timer with a 0.33-second interval that calls SetCloneTargetPosition, so the
            // copy tracks the real element if it moves.
            _timer = this.AttachTimer(0.33f, this.SetCloneTargetPosition, null, true);
            //延时打开克隆物品
            this.DelaySetCloneTarget().Forget();
        }

        private async UniTask DelaySetCloneTarget()
        {
            // The destroy cancellation token ends the wait if the panel's object is destroyed, so
            // the reveal never touches a destroyed view.
            await UniTask.Delay(GuideStepRecord.DelayTime, delayTiming: PlayerLoopTiming.Update, cancellationToken:this.GetDestroyCancellationToken());
            if (this._cloneTargetTransform != null)
            {
                this._cloneTargetTransform.gameObject.SetActive(true);
                var group = this._cloneTargetTransform.GetComponent<CanvasGroup>();
                if (group != null)
                {
                    // A CanvasGroup on the copy keeps whatever alpha the source had; it is forced
                    // to full opacity so the copy is visible.
                    group.alpha = 1.0f;
                }
            }
            this.ImageArrow.gameObject.SetActive(this.GuideStepRecord.Direction != (int)GuideArrowPosition.None);
        }

        private bool CloneGuideTargetElement()
        {
            var element = this._guideModule.GetGuideElement(this.GuideStepRecord.CommonParams);
            if (element == null)
            {
                return false;
            }
            var temp = element.gameObject;
            // Instantiate without a parent creates the copy at the scene root; it is moved under
            // SafeArea below.
            this._cloneTargetTransform = Object.Instantiate(temp).transform;
            if (this._cloneTargetTransform == null)
            {
                return false;
            }
            this._cloneTargetTransform.gameObject.SetActive(true);
            // SetParent with one argument keeps the world transform, which changes the local scale
            // relative to SafeArea, so localScale is reset to 1 on the next line.
            this._cloneTargetTransform.transform.SetParent(this.SafeArea);
            this._cloneTargetTransform.localScale = new Vector3(1.0f,1.0f,1.0f);
            var isChange = this._cloneTargetTransform.gameObject.AddComponent<UnityEngine.UI.EventPropagation>();
            isChange.Target = element.gameObject;
            // The copy has its LongPress turned off.
            var longPress = this._cloneTargetTransform.GetComponent<LongPress>();
            if (longPress)
            {
                longPress.enabled = false;
            }
            return this._cloneTargetTransform != null;
        }

        private void SetCloneTargetPosition()
        {
            var temp = Singleton<GameApp>.Instance().UICamera;
            var element = this._guideModule.GetGuideElement(this.GuideStepRecord.CommonParams);
            // The real element's world position is projected to screen space with the UI camera,
            // then mapped back into SafeArea's local space with the same camera, so the copy lands
            // over the original.
            var screenPos = Singleton<GameApp>.Instance().UICamera.WorldToScreenPoint(element.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.SafeArea as RectTransform,screenPos, temp,out var anchorPos);
            this._cloneTargetTransform.transform.localPosition = anchorPos;
            // The arrow is placed from the same SafeArea-local point as the copy.
            this.SetArrowPosition(anchorPos);
        }

        protected override bool OnClose()
        {
            base.OnClose();
            _timer?.Cancel();
            return true;
        }
        
        public void SetArrowPosition(Vector2 location)
        {
            // Direction None, or a copy without a RectTransform, hides the arrow; there is no size
            // to offset from.
            if (this.GuideStepRecord.Direction == (int)GuideArrowPosition.None
                || !(this._cloneTargetTransform is RectTransform rect))
            {
                this.ImageArrow.gameObject.SetActive(false);
                return;
            }

            var anchorPosition = (GuideArrowPosition)this.GuideStepRecord.Direction;
            var rectRect = rect.rect;
            var halfWidth = rectRect.width / 2;
            var halfHeight = rectRect.height / 2;

            // If ImageArrow has no RectTransform, the arrow keeps its previous placement.
            if (!(this.ImageArrow.transform is RectTransform arrow))
            {
                return;
            }

            var arrowRect = arrow.rect;
            var arrowWidthHalf = arrowRect.width / 2;
            var arrowHeightHalf = arrowRect.height / 2;

            // Example for Top: location (100, 50), a 200×80 copy and a 40×60 arrow give halfHeight
            // 40 and arrowHeightHalf 30, so the arrow goes to (100, 50 + 40 + 30 + 15) = (100,
            // 135).
            switch (anchorPosition)
            {
                case GuideArrowPosition.Top:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, 180);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x, location.y + halfHeight + arrowHeightHalf+ this._offset);
                    break;
                case GuideArrowPosition.Down:
                    this.ImageArrow.rotation = Quaternion.Euler(0,0,0);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x, location.y - halfHeight - arrowHeightHalf - this._offset);
                    break;
                case GuideArrowPosition.Left:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, 270);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x - halfWidth - arrowWidthHalf - this._offset, location.y);
                    break;
                case GuideArrowPosition.Right:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, 90);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x + halfWidth + arrowWidthHalf + this._offset, location.y);
                    break;
                case GuideArrowPosition.LeftTop:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, -135);
                    // Diagonal cases push out on both axes by the half sizes plus _offset1, and
                    // rotate the arrow by ±45 or ±135 degrees.
                    this.ImageArrow.transform.localPosition = new Vector3(location.x - halfWidth - arrowWidthHalf - this._offset1, location.y + halfHeight + arrowHeightHalf + this._offset1);
                    break;
                case GuideArrowPosition.RightTop:
                    this.ImageArrow.rotation = Quaternion.Euler(0,0,135);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x + halfWidth + arrowWidthHalf + this._offset1, location.y + halfHeight + arrowHeightHalf + this._offset1);
                    break;
                case GuideArrowPosition.LeftBottom:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, -45);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x - halfWidth - arrowWidthHalf - this._offset1, location.y - halfHeight - arrowHeightHalf - this._offset1);
                    break;
                case GuideArrowPosition.RightBottom:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, 45);
                    this.ImageArrow.transform.localPosition = new Vector3(location.x + halfWidth + arrowWidthHalf + this._offset1, location.y - halfHeight - arrowHeightHalf - this._offset1);
                    break;
                default:
                    // A Direction value outside these cases throws, from whichever caller ran
                    // this, UpdateView or the timer callback.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
