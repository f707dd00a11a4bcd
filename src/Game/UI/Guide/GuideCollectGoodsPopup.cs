/*
 * Guide popup that cuts a hole over a board tile and places an arrow over another tile, both read
 * from the step record. UpdateView awaits OpenAuxiliaryView, loads the sprite named by
 * HollowPicture, then positions image and arrow. Each position is parsed from an "x_y" cell
 * string, turned into a tile position by TilesUtils, into world space through GoodsLayer's parent,
 * onto the screen with the scene camera, and back into a RectTransform's local space with the same
 * camera.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.Core.Loggers;
using vFrame.UI;
using Hotfix.Game.Modules.Goods;
using Game;
using Game.Scenes.Tiles;
using Hotfix.Engine;
using Hotfix.Engine.Entity;
using Hotfix.Game.Entities;
using Hotfix.Common.Constant;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Guide
{
    /// <summary>
    /// 收集任意物资
    /// </summary>
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideCollectGoodsPopup.prefab")]
    [UIView("Object", false)]
    public class GuideCollectGoodsPopup : GuidePanel
    {
        /// <summary>
        /// 镂空图片
        /// </summary>
        [Component("ImageMask/Image")]
        public UIImage Image;
        
        /// <summary>
        /// 镂空图片父物体
        /// </summary>
        [Component("ImageMask")]
        public Transform ImageMask;
        
        /// <summary>
        /// 物资层
        /// </summary>
        [Component("Board/GoodsLayer", 0, 0, true)]
        public Transform GoodsLayer;

        /// <summary>
        /// 箭头
        /// </summary>
        [Component("ImageArrowContent")]
        public Transform ImageArrowContent;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            SetData(context);
            // OnOpen calls OnRefresh directly after SetData, so the record is set before
            // UpdateView reads it.
            await OnRefresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            // The view is updated before base.OnRefresh runs.
            await UpdateView();
            await base.OnRefresh(context);
            return true;
        }
        
        private async UniTask UpdateView()
        {
            await OpenAuxiliaryView();
            //设置图片镂空部分
            string path = string.Format("Assets/Bundles/UI/UIView/Guide/Textures/" + this.GuideStepRecord.HollowPicture);
            var tempObj = this.LoadAsset<Sprite>(path);
            this.Image.sprite = tempObj;
            // Sizes the hole image to the sprite's own pixel size.
            this.Image.SetNativeSize();
            //设置图片镂空部分
            this.CalcPicturePosition();
            //设置箭头位置
            this.CalcArrowPosition();
        }
        //设置图片镂空部分
        private void CalcPicturePosition()
        {
            // StartingPoint is "x_y", e.g. "3_5"; a string without exactly one underscore is
            // skipped silently, and non-numeric parts are logged.
            var grid = GuideStepRecord.StartingPoint.Split('_');
            if (grid.Length != 2)
            {
                return;
            }
            if (!int.TryParse(grid[0], out var xPos) || !int.TryParse(grid[1], out var yPos))
            {
                Logger.Error(global::Game.Constant.LogTagDef.Config, "镂空起点配置错误,字符无法转化成为数字{0},{1}",
                    GuideStepRecord.StartingPoint,this.ToString());
                return;
            }
            // Uses the tile's origin here, while the arrow uses the tile's center.
            var pos = TilesUtils.GetTileOrigin(new Vector2Int(xPos, yPos));
            var worldPos = this.GoodsLayer.parent.TransformPoint(pos);
            // OffsetGridNumber is scaled by 1/10 of 1.6 world units: 5 gives 5 / 10 × 1.6 = 0.8
            // units lower.
            var offset = this.GuideStepRecord.OffsetGridNumber / 10.0f *1.6f;
            var adjustedPos = new Vector3(worldPos.x, worldPos.y - offset);
            var gameApp = GameApp.Instance();
            var screenPos = Singleton<GameApp>.Instance().SceneCamera.WorldToScreenPoint(adjustedPos);
            // Mapped into ImageMask space because Image sits under ImageMask.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.ImageMask as RectTransform,screenPos, gameApp.SceneCamera,out var anchorPos);
            this.Image.transform.localPosition = anchorPos;
        }
        //设置箭头位置
        private void CalcArrowPosition()
        {
            // ArrowTipGrid uses the same "x_y" format.
            var grid = GuideStepRecord.ArrowTipGrid.Split('_');
            if (grid.Length != 2)
            {
                return;
            }
            if (!int.TryParse(grid[0], out var xPos) || !int.TryParse(grid[1], out var yPos))
            {
                Logger.Error(global::Game.Constant.LogTagDef.Config, "镂空起点配置错误,字符无法转化成为数字{0},{1}",
                    GuideStepRecord.StartingPoint,this.ToString());
                return;
            }
            var pos = TilesUtils.GetTileCenter(new Vector2Int(xPos, yPos));
            var worldPos = this.GoodsLayer.parent.TransformPoint(pos);
            var gameApp = GameApp.Instance();
            var screenPos = Singleton<GameApp>.Instance().SceneCamera.WorldToScreenPoint(worldPos);
            // Mapped into the panel root's space, where ImageArrowContent sits.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.Transform as RectTransform,screenPos, gameApp.SceneCamera,out var anchorPos);
            // The arrow is placed 200 local units above the tile center.
            ImageArrowContent.localPosition = new Vector3(anchorPos.x, anchorPos.y + 200);
        }
    }
}
