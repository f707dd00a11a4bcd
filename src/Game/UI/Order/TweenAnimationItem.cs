/*
 * A goods icon that flies to a target point and then hides itself. Refresh takes a goods id,
 * activates the object and loads the icon sprite. DoAnimation tweens the local position with
 * DOTween and deactivates the object when the tween completes.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Order
{
    [Asset(Path = "Assets/Bundles/UI/UIView/Order/Prefabs/TweenAnimationItem.prefab")]
    public class TweenAnimationItem:UIItem
    {
        private int _goodsId;
        
        [Component(Path = "ImageIcon")]
        public UIImage ImageIcon;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            
            // The context must be a boxed int goods id, and the object is made active on every
            // refresh.
            _goodsId = (int) context;
            
            Transform.gameObject.SetActive(true);
            
            UpdateView();
            
            return true;
        }

        private void UpdateView()
        {
            // An id of zero or less keeps the previous sprite.
            if (_goodsId <= 0)
            {
                return;
            }
            
            var texturePath = GoodsUtils.GetGoodsResourcesPath(_goodsId);
            
            var iconSprite = this.LoadAsset<Sprite>(texturePath);
            ImageIcon.sprite = iconSprite;
        }
        
        /// <summary>
        /// 动画
        /// </summary>
        /// <param name="endPosition"></param>
        /// <param name="time"></param>
        public void DoAnimation(Vector3 endPosition, float time)
        {
            SetGameObjectVisible(true);
            
            // Moves in the parent's local space over the given number of seconds. Calling this
            // again before completion starts a second tween on the same transform.
            Transform.DOLocalMove(endPosition, time).onComplete = () =>
            {
                Transform.gameObject.SetActive(false);
            };
        }

        /// <summary>
        /// 设置动画对象显示隐藏
        /// </summary>
        /// <param name="visible"></param>
        public void SetGameObjectVisible(bool visible)
        {
            Transform.gameObject.SetActive(visible);
        }
    }
}
