/*
 * Guide step that lets the player click anywhere on the panel: the target element is cloned into
 * SafeArea with an arrow beside it, and a click on the panel root invokes the callback given to
 * SetCallBack. OnRefresh calls UpdateView, which sets the mask alpha from the record, clones the
 * element GuideModule returns for CommonParams, positions the copy and arrow, starts a 0.33-second
 * position timer and reveals both after DelayTime. The copy's animation is reset, played and
 * forced to its end state right after cloning. OnClose cancels the timer.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Guide
{
    /// <summary>
    /// 点击任意位置引导
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideClickAnyPanel.prefab")]
    [UIView("Guide", false)]
    public class GuideClickAnyPanel : GuidePanel
    {
        /// <summary>
        /// Gap in local units between the copy's edge and the arrow for the straight directions;
        /// diagonals use _offset1, which starts at zero.
        /// </summary>
        private int _offset = 15;
        
        private int _offset1;
        
        private GuideModule _guideModule = GetModule<GuideModule>();
        
        /// <summary>
        /// Copy under SafeArea, used by the timer callback, the delayed reveal and arrow placement.
        /// </summary>
        private Transform _cloneTargetTransform;

        [Component("SafeArea")]
        public Transform SafeArea;
        
        [Component("SafeArea/ImageArrow")]
        public Transform ImageArrow;
        
        /// <summary>
        /// Cancelled before being replaced in UpdateView and in OnClose, so one position timer runs
        /// at a time.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Stays null until SetCallBack is called; OnClick uses a null check, so an early click
        /// does nothing.
        /// </summary>
        private Action _action;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context goes to SetData before Refresh because UpdateView reads GuideStepRecord.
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
                // Alpha is configured on 0–255: 0 makes the mask image fully transparent, 255
                // fully opaque.
                color.a = this.GuideStepRecord.Alpha / 255.0f;
                image.color = color;
            }
            //设置克隆物品
            var result = this.CloneGuideTargetElement();
            // This runs before the result check, so a failed clone after an earlier one hides the
            // old copy, and a failed first clone has no copy to hide.
            this._cloneTargetTransform?.gameObject.SetActive(false);
            this.ImageArrow.gameObject.SetActive(false);
            if (!result)
            {
                return;
            }

            //设置克隆物品位置
            this.SetCloneTargetPosition();
            //定时监听位置的变化
            _timer?.Cancel();
            // Timer with a 0.33-second interval calling SetCloneTargetPosition so the copy follows
            // the real element.
            _timer = this.AttachTimer(0.33f, this.SetCloneTargetPosition, null, true);
            //延时打开克隆物品
            this.DelaySetCloneTarget().Forget();
        }

        private async UniTask DelaySetCloneTarget()
        {
            // The wait is tied to the panel's destroy token, so destroying the panel ends it
            // before the reveal.
            await UniTask.Delay(GuideStepRecord.DelayTime, delayTiming: PlayerLoopTiming.Update, cancellationToken:this.GetDestroyCancellationToken());
            this._cloneTargetTransform.gameObject.SetActive(true);
            // The arrow is shown only when the step has a direction.
            this.ImageArrow.gameObject.SetActive(this.GuideStepRecord.Direction != (int)GuideArrowPosition.None);
        }
        
        private void SetCloneTargetPosition()
        {
            var temp = Singleton<GameApp>.Instance().UICamera;
            var element = this._guideModule.GetGuideElement(this.GuideStepRecord.CommonParams);
            // World position to screen via the UI camera, then screen to SafeArea-local with the
            // same camera, so the copy sits over the original.
            var screenPos = Singleton<GameApp>.Instance().UICamera.WorldToScreenPoint(element.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.SafeArea as RectTransform,screenPos, temp,out var anchorPos);
            this._cloneTargetTransform.transform.localPosition = anchorPos;
            this.SetArrowPosition(anchorPos);
        }
        
        protected override bool OnClose()
        {
            base.OnClose();
            _timer?.Cancel();
            return true;
        }

        private bool CloneGuideTargetElement()
        {
            var element = this._guideModule.GetGuideElement(this.GuideStepRecord.CommonParams);
            // No element for this step's CommonParams: nothing is cloned and UpdateView stops
            // after hiding the arrow.
            if (element == null)
            {
                return false;
            }
            var temp = element.gameObject;
            this._cloneTargetTransform = UnityEngine.Object.Instantiate(temp).transform;
            if (this._cloneTargetTransform == null)
            {
                return false;
            }
            this._cloneTargetTransform.gameObject.SetActive(true);
            // Single-argument SetParent keeps the world transform, so the local scale is reset to
            // 1 next.
            this._cloneTargetTransform.transform.SetParent(this.SafeArea);
            this._cloneTargetTransform.localScale = new Vector3(1.0f,1.0f,1.0f);
            AnimationUtils.ResetAndPlay(this._cloneTargetTransform, true);
            //修正部分动画超尺寸变化时造成的bug
            AnimationUtils.ResetToEnd(this._cloneTargetTransform);
            // Any path that reaches here has a copy, so the result is always true.
            return true;
        }
        
        public void SetArrowPosition(Vector2 location)
        {
            // Direction None, or a copy without a RectTransform, hides the arrow.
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

            // Without a RectTransform on ImageArrow the arrow keeps its last placement.
            if (!(this.ImageArrow.transform is RectTransform arrow))
            {
                return;
            }

            var arrowRect = arrow.rect;
            var arrowWidthHalf = arrowRect.width / 2;
            var arrowHeightHalf = arrowRect.height / 2;

            // Example for Right: location (0, 0), a 120-wide copy and a 40-wide arrow give
            // halfWidth 60 and arrowWidthHalf 20, so x = 0 + 60 + 20 + 15 = 95 and y stays 0.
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
                // Example for LeftTop with _offset1 at 0: location (0, 0), copy 120×80, arrow
                // 40×60 give (−80, 70).
                case GuideArrowPosition.LeftTop:
                    this.ImageArrow.rotation = Quaternion.Euler(0, 0, -135);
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
                    // Direction values outside these cases throw from UpdateView or the timer
                    // callback.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only one callback is kept; a later call replaces the earlier one.
        /// </summary>
        public void SetCallBack(Action callBack)
        {
            this._action = callBack;
        }

        /// <summary>
        /// Bound by the attribute as a button click on the "/" path.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        public void OnClick()
        {
            _action?.Invoke();
        }
    }
}
