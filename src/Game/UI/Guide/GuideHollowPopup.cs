/*
 * Highlights a cut-out region over a board tile for a guide step. It can optionally show a second
 * range image and a drag-hint animation. OnOpen stores the step data, opens the auxiliary view and
 * refreshes, then moves the popup to the end of its siblings. Each refresh loads the cut-out and
 * the optional range sprite, places both at the tile's projected position and creates the drag
 * animation once if the step asks for it. Drag events hide the animation while a building is
 * dragged and show it again when the drag is cancelled. Closing the popup recycles the animation.
 */
using Cysharp.Threading.Tasks;
using Game.Scenes.Tiles;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Base.Inputs;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Game.Modules.Goods;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Guide
{
    [UIView(UIModuleName.ObjectHigh, false, false)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideHollowPopup.prefab")]
    public class GuideHollowPopup : GuidePanel
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        /// <summary>
        /// Created at most once by OpenGuideDragAnimation and recycled in OnClose.
        /// </summary>
        private GuideDragAnimation _guideDragAnimation;

        [Component("ImageMask/Image")] public UIImage Image;


        [Component("ImageMask")] public Transform ImageMask;

        [Component("ImageRange")] public UIImage ImageRange;

        [Component("Board/GoodsLayer", 0u, 0u, true)] public Transform GoodsLayer;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            SetData(context);
            await OpenAuxiliaryView();
            await Refresh();
            // Giving an index equal to childCount puts the popup after all of its siblings, so it
            // draws above them.
            Transform.SetSiblingIndex(Transform.parent.childCount);
            
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();

            return true;
        }

        private async UniTask UpdateView()
        {
            var texturePath = $"Assets/Bundles/UI/UIView/Guide/Textures/{GuideStepRecord.HollowPicture}";
            var sprite = this.LoadAsset<Sprite>(texturePath);
            Image.sprite = sprite;
            Image.SetNativeSize();

            // ImageRange is shown only when MaskPicture is set. With no mask picture, it stays
            // hidden and keeps its previous sprite.
            ImageRange.gameObject.SetActive(!string.IsNullOrEmpty(GuideStepRecord.MaskPicture));
            if (!string.IsNullOrEmpty(GuideStepRecord.MaskPicture))
            {
                var texturePath1 = $"Assets/Bundles/UI/UIView/Guide/Textures/{GuideStepRecord.MaskPicture}";
                var sprite1 = this.LoadAsset<Sprite>(texturePath1);
                ImageRange.sprite = sprite1;
                ImageRange.SetNativeSize();
            }
            
            CalcPicturePosition();

            // Any value other than BoolValue.False turns on the drag hint.
            if (GuideStepRecord.IsDragMoveAnimation != (int)BoolValue.False)
            {
                await OpenGuideDragAnimation();
            }
        }

        private async UniTask OpenGuideDragAnimation()
        {
            // This guard stops repeated refreshes from stacking several drag animations.
            if (_guideDragAnimation != null)
            {
                return;
            }

            // The whole step record is passed as the animation's context.
            var animation = await CreateTopView<GuideDragAnimation>(GetDestroyCancellationToken(), GuideStepRecord);
            _guideDragAnimation = animation;
        }

        private void CalcPicturePosition()
        {
            var p = GuideStepRecord;

            // StartingPoint must be "x_y", for example "3_5". A wrong part count or a non-numeric
            // part is logged as a config error, and the images are not moved.
            var points = p.StartingPoint.Split('_');
            if (points.Length != 2)
            {
                Logger.Error(LogTagDef.Config, "镂空起点配置错误,需要两个数值:{0}", ToString());
                return;
            }

            if (!int.TryParse(points[0], out var x) || !int.TryParse(points[1], out var y))
            {
                Logger.Error(LogTagDef.Config, "镂空起点配置错误,字符无法转化成为数字{0},{1}", GuideStepRecord.StartingPoint, ToString());
                return;
            }

            var startPos = TilesUtils.GetTileOrigin(new Vector2Int(x, y));
            var to = GoodsLayer.parent.TransformPoint(startPos);

            // The offset is OffsetGridNumber tenths of a 1.6-unit cell, measured downward. For
            // example, 10 moves the point 1.6 units down.
            var offset = p.OffsetGridNumber / 10f * 1.6f;
            var pos1 = new Vector3(to.x, to.y - offset);


            var application = Singleton<GameApp>.Instance();
            var targetPos = Singleton<GameApp>.Instance().SceneCamera.WorldToScreenPoint(pos1);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ImageMask as RectTransform, targetPos, application.SceneCamera, out var viewPos);
            Image.transform.localPosition = viewPos;
            // Both images get the same local point, so the range image stays centered on the
            // cut-out.
            ImageRange.transform.localPosition = viewPos;
        }
        
        
        protected override bool OnClose()
        {
            // The base close result is ignored, so this override always reports true after also
            // recycling the animation.
            base.OnClose();
            _guideDragAnimation?.Recycle();
            return true;
        }



        /// <summary>
        /// Hides the drag hint while the player is dragging a building, so it doesn't overlap the
        /// drag.
        /// </summary>
        [Event(EventIdDef.CastleCanDevourOnDragBuilding)]
        public void OnBeginDrag(IEvent e)
        {
            _guideDragAnimation?.SetVisible(false);
        }

        /// <summary>
        /// Shows the hint again when that drag is cancelled.
        /// </summary>
        [Event(EventIdDef.CastleCanDevourOnDragBuildingCancel)]
        public void OnEndDrag(IEvent e)
        {
            _guideDragAnimation?.SetVisible(true);
        }
    }
}
