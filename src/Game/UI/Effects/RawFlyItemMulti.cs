/*
 * Flies goods icons from a start point to an end point in two animated stages, then recycles the
 * panel. DoArc moves the panel to the start point, converts the world end point into the panel's
 * local space, and for each goods id loads its sprite and starts a DOTween chain on one image.
 * Each chain first arcs out while scaling up, then travels to the end point while shrinking, and
 * when it lands it fires the optional finish event and makes its image transparent. After a fixed
 * wait the panel recycles itself. OnClose kills any tweens still running.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Effects
{
    [Asset(Path.EffectUITable + "RawFlyItemMulti.prefab")]
    [UIView(UILayer.Notification)]
    public class RawFlyItemMulti : UIPanel
    {
        
        /// <summary>
        /// Image slots taken from the Component attribute's 1 to 6 range; DoArc animates at most
        /// Images.Count icons.
        /// </summary>
        [Component("Image${range}", 1, 6)] public List<UIImage> Images;
        
        private IEventDispatcher _dispatcher;
        /// <summary>
        /// Event id dispatched each time an icon lands; -1 means no event. One value is shared by
        /// every icon of a DoArc call.
        /// </summary>
        private int _eventId;
        
        protected override bool OnClose()
        {
            foreach (var img in Images)
            {
                if (img == null || img.transform == null)
                {
                    continue;
                }
                img.transform.DOKill();
            }//避免在关闭界面的时候做不完该有的动画效果导致闪屏
            return base.OnClose();
        }

        /// <param name="startPosition">起始点</param>
        /// <param name="endPosition">终点</param>
        public async UniTask DoArc(List<int> goodsIds, Vector3 startPosition, Vector3 endPosition,int finishEventId = -1)
        {
            Transform.localPosition = startPosition;
            _eventId = finishEventId;
            // The end point arrives in world space and is converted into this panel's local space
            // before it becomes the last point of each icon's local path.
            endPosition = Transform.InverseTransformPoint(endPosition);
            _dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // Extra goods ids beyond the number of image slots are dropped; for example, 8 ids
            // with 6 images animate 6 icons.
            var forMax = goodsIds.Count > Images.Count ? Images.Count : goodsIds.Count;
            for (int i = 0; i < forMax; i++)
            {
                UIImage image = Images[i];
                //设置显示图片
                Sprite sprite =
                    await LoadAssetAsync<Sprite>(GoodsUtils.GetGoodsResourcesPath(goodsIds[i]));
                image.sprite = sprite;
                // Restores full opacity, because a previous landing leaves the image with alpha 0.
                ResetImage(i, true);
                // Sprites load one after another inside the loop, so each icon starts flying only
                // after its own sprite has loaded.
                DoArcMove(i, endPosition);
            }

            //飞行表现最长的时间为 0.4+0.8秒
            await UniTask.Delay(1250, cancellationToken: GetDestroyCancellationToken());

            // Skips Recycle when the game object has already been destroyed during the wait.
            if (GameObject == null)
            {
                return;
            }

            Recycle();
        }

        private void DoArcMove(int index, Vector3 endPosition)
        {
            RectTransform trans = Images[index].transform as RectTransform;

            //init not show
            Vector3 startPos = trans.localPosition;
            trans.localScale = new Vector3(0, 0, 0);
            // First stage, 0.4 s CatmullRom: with startPos (100,0) the icon passes (-20,50) and
            // stops at (-100,0), while scaling from 0 to 1.
            Vector3[] path = new Vector3[]
            {
                startPos, new Vector3(startPos.x - 120, startPos.y + 50, 0), new Vector3(startPos.x - 200, startPos.y, 0)
            };
            var localPath = trans
                .DOLocalPath(path, 0.4f, PathType.CatmullRom); 
            var localScale = trans.DOScale(new Vector3(1, 1, 1), 0.4f);

            //second move
            Vector3[] path2 = new Vector3[]
            {
                new Vector3(startPos.x - 200, startPos.y, 0), new Vector3(startPos.x, startPos.y - 50, 0), endPosition
            };
            // The 0.4 s scale-up ends at the same time as the first path, and the 0.8 s shrink to
            // half size then runs alongside the second path.
            localScale.onComplete = () =>
            {
                trans.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.8f);
            };
            localPath.onComplete = () =>
            {
                // Second stage, 0.8 s linear: from the first stage's end, through (startPos.x,
                // startPos.y - 50), to endPosition. Its completion dispatches the event and hides
                // this icon.
                trans.DOLocalPath(path2, 0.8f, PathType.Linear).onComplete = () =>
                {
                    //粒子效果
                    if (_eventId != -1)
                    {
                        _dispatcher.DispatchEvent(_eventId);
                    }

                    ResetImage(index, false);
                };
            };

        }

        void ResetImage(int index, bool isShow)
        {
            // Ignores indices that have no image slot.
            if (index>= Images.Count)
            {
                return;
            }
            Color color = Color.white;
            if (!isShow)
            {
                color.a = 0;
            }

            Images[index].color = color;
        }
    }
}
