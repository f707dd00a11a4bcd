/*
 * Shows a guide arrow that points at its parent view from one of four sides, using a
 * GuideArrowTips config record chosen by id. OnOpen takes the id from the context. Each refresh
 * looks up the record, resets the arrow to the parent's center, then rotates it and moves it to
 * the matching edge. For records whose StayType is DurationLimit, it waits three seconds and
 * dispatches GuideStepEnd with the arrow id. That wait is cancelled if the view is destroyed.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using UnityEngine;
using Game;
using Game.Constant;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GuideConf;

namespace Hotfix.Game.UI.Guide
{
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideTipsArrow.prefab")]
    public class GuideTipsArrow : GameObjectView
    {
        /// <summary>
        /// Holds the config record id. It is also the payload of the GuideStepEnd event.
        /// </summary>
        private int _guideArrowId;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a boxed int. Any other type fails the unboxing cast.
            _guideArrowId = (int) context;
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
            // If the id has no matching record, the arrow keeps its current placement and no
            // step-end event is sent.
            if (!Singleton<GameApp>.Instance().GetConfigReader().TryGetRecord<GuideConf_GuideArrowTips_Record>(nameof(GuideConf_GuideArrowTips_Record.Id),
                _guideArrowId, out var record))
            {
                return;
            }

            // Both the arrow and its parent must be RectTransforms, because the offset uses the
            // parent's rect size.
            if (!(Transform.parent is RectTransform parentRect) || !(Transform is RectTransform rect))
            {
                return;
            }
            // Resetting to zero first gives SetRotation a fixed base. Without it, offsets would
            // add up over repeated refreshes.
            Transform.localPosition = Vector3.zero;
            SetRotation(record.ArrowDirection,  parentRect, rect);

            if (record.StayType != (int)EndConditionType.DurationLimit)
            {
                return;
            }
            
            // The 3000 ms delay is cancelled through the destroy token, so a destroyed arrow never
            // sends GuideStepEnd.
            await UniTask.Delay(3000, cancellationToken: GetDestroyCancellationToken());
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideStepEnd, _guideArrowId);
        }

        /// <summary>
        /// Each direction rotates the arrow and moves it by half the parent's width or height from
        /// its current position. For example, Left with a 200-wide parent gives a 270° rotation and
        /// x = −100. Unknown direction values leave the rotation and position unchanged.
        /// </summary>
        public void SetRotation(int direction, RectTransform parentRect, RectTransform rect)
        {
            var localPosition = rect.localPosition;
            switch (direction)
            {
                case (int)DirectionType.Left:
                    Transform.localRotation = Quaternion.Euler(0, 0, 270f);
                    Transform.localPosition = new Vector3(localPosition.x - (parentRect.rect.width / 2), localPosition.y, 0);
                    break;
                case (int)DirectionType.Up:
                    Transform.localRotation = Quaternion.Euler(0, 0, 180f);
                    Transform.localPosition = new Vector3(localPosition.x, localPosition.y + (parentRect.rect.height / 2), 0);
                    break;
                case (int)DirectionType.Right:
                    Transform.localRotation = Quaternion.Euler(0, 0, 90f);
                    Transform.localPosition = new Vector3(localPosition.x + (parentRect.rect.width / 2), localPosition.y, 0);
                    break;
                case (int)DirectionType.Down:
                    Transform.localRotation = Quaternion.Euler(0, 0, 0f);
                    Transform.localPosition = new Vector3(localPosition.x, localPosition.y - (parentRect.rect.height / 2), 0);
                    break;
            }
        }
    }
}
