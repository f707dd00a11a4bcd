/*
 * Dims the screen except for a cut-out picture placed over a board tile, then opens a talk panel
 * for the same guide step. OnOpen only stores the step data, so the view is built when a refresh
 * runs UpdateView. That method loads the picture and converts the configured tile position into
 * local coordinates inside the mask. It then awaits the talk panel until that panel is recycled
 * and finally closes itself through RecycleGuidePanel. Closing the popup also recycles the talk
 * panel.
 */
using Cysharp.Threading.Tasks;
using Game.Scenes.Tiles;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Base.Inputs;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Guide;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Guide
{
    [UIView(UIModuleName.Object, false, false)]
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideHollowGridPopup.prefab")]
    public class GuideHollowGridPopup : GuidePanel
    {
        /// <summary>
        /// Keeps the talk panel opened by OpenTalkPanel so that OnClose can recycle it along with
        /// the popup.
        /// </summary>
        private GuidePanel _talkPanel;

        [Component("ImageMask/Image")] public UIImage Image;


        [Component("ImageMask")] public Transform ImageMask;


        [Component("Board/GoodsLayer", 0u, 0u, true)] public Transform GoodsLayer;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            SetData(context);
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
            // HollowPicture names a sprite under the guide textures folder. SetNativeSize makes
            // the cut-out match that sprite's pixel size.
            var texturePath = $"Assets/Bundles/UI/UIView/Guide/Textures/{GuideStepRecord.HollowPicture}";
            var sprite = this.LoadAsset<Sprite>(texturePath);
            Image.sprite = sprite;
            Image.SetNativeSize();

            CalcPicturePosition();

            // The popup stays open for as long as the talk panel is open, then invokes Action and
            // recycles itself.
            await OpenTalkPanel();
            RecycleGuidePanel();
        }

        private void CalcPicturePosition()
        {
            var p = GuideStepRecord;
            // StartingPoint is written as "x_y": "3_5" gives tile (3, 5). Any other number of
            // parts returns without logging, and the image keeps its prefab position.
            var points = p.StartingPoint.Split('_');
            if (points.Length != 2)
            {
                return;
            }

            if (!int.TryParse(points[0], out var x) || !int.TryParse(points[1], out var y))
            {
                Logger.Error(LogTagDef.Config, "镂空起点配置错误,字符无法转化成为数字{0},{1}", GuideStepRecord.StartingPoint, ToString());
                return;
            }

            var startPos = TilesUtils.GetTileOrigin(new Vector2Int(x, y));
            var to = GoodsLayer.parent.TransformPoint(startPos);

            // OffsetGridNumber is in tenths of a grid cell, and one cell is taken as 1.6 world
            // units. A value of 5 moves the point 0.8 units down from the tile origin.
            var offset = p.OffsetGridNumber / 10f * 1.6f;
            var pos1 = new Vector3(to.x, to.y - offset);


            var application = Singleton<GameApp>.Instance();
            // The world point is projected to screen space with the scene camera and then back
            // into ImageMask's local space. Because Image is a child of ImageMask, the result can
            // be used directly as its local position.
            var targetPos = Singleton<GameApp>.Instance().SceneCamera.WorldToScreenPoint(pos1);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ImageMask as RectTransform, targetPos, application.SceneCamera, out var viewPos);
            Image.transform.localPosition = viewPos;
        }

        private async UniTask OpenTalkPanel()
        {
            // The context gives the talk panel the same group and step ids. It also passes
            // RecycleGuidePanel as the finish action, so the talk panel can close this popup.
            var stepRecord = GuideUtils.GetGuideStep(GuideGroupId, GuideGroupStepId);
            var context = new Game.Modules.Guide.Step.Imps.GuideParameterContext
            {
                GuideGroupId = GuideGroupId,
                GuideStepId = GuideGroupStepId,
                FinishGuideAction = RecycleGuidePanel
            };

            // A TalkType outside Normal, Awake and MergeTips throws here. The await then never
            // completes normally, and UpdateView does not reach RecycleGuidePanel.
            switch ((GuideTalkType) stepRecord.TalkType)
            {
                case GuideTalkType.Normal:
                    _talkPanel = await CreateTopView<GuideNormalTalkPanel>(GetDestroyCancellationToken(), context);
                    break;
                case GuideTalkType.Awake:
                    _talkPanel = await CreateTopView<GuideAwakeTalkPanel>(GetDestroyCancellationToken(), context);
                    break;
                case GuideTalkType.MergeTips:
                    _talkPanel = await CreateTopView<GuideMergeTalkPanel>(GetDestroyCancellationToken(), context);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // The wait is tied to this popup's destroy token, so destroying the popup cancels it.
            await _talkPanel.WaitForRecycle(GetDestroyCancellationToken());
        }

        public void RecycleGuidePanel()
        {
            // Action runs before Recycle, so any registered callback sees the popup before it is
            // recycled.
            Action?.Invoke();
            Recycle();
        }

        protected override bool OnClose()
        {
            // The talk panel may still be null if the popup closes before OpenTalkPanel has
            // created it.
            _talkPanel?.Recycle();
            return base.OnClose();
        }
    }
}
