/*
 * Wraps the base prefab under a goods item: an Animator on the root and a glow object whose
 * visibility follows the glow animation. It also has a helper that moves every child sprite onto
 * one sorting layer.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.UI;
using GameObject = Hotfix.Engine.UI.Attributes.GameObjectAttribute;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsBase.prefab")]
    public class GoodsBaseView:GameObjectView
    {
        [Component("/")]
        public Animator Animator;
        
        [GameObject("ImageBaseGlow")]
        public UnityEngine.GameObject ImageBaseGlow;
        
        private void PlayAnimation(string stateName)
        {
            // Each method returns early when the GameObject is already gone, so the Animator and
            // glow object are never touched after it is destroyed.
            if (GameObject == null)
            {
                return;
            }
            Animator.enabled = true;
            // Enables the Animator and restarts the named state on layer 0 from normalized time 0.
            Animator.Play(stateName,0,0);
        }

        private void StopAnimation()
        {
            if (GameObject == null)
            {
                return;
            }
            // Disabling the Animator freezes the current pose rather than resetting it.
            Animator.enabled = false;
        }

        public void PlayGlowAnim(string glowName)
        {
            if (GameObject == null)
            {
                return;
            }
            ImageBaseGlow.SetActive(true);
            PlayAnimation(glowName);
        }

        public void StopGlowAnim()
        {
            if (GameObject == null)
            {
                return;
            }
            StopAnimation();
            ImageBaseGlow.SetActive(false);
        }
        
        /// <summary>
        /// 设置SortingLayer递归方法
        /// </summary>
        /// <param name="sortingLayerName"></param>
        public void SetSortingLayerRecursive(string sortingLayerName)
        {
            // Passing true includes inactive children, so hidden sprites keep the same layer when
            // they are shown later.
            foreach (var spriteRenderer in Transform.GetComponentsInChildren<SpriteRenderer>(true))
            {
                spriteRenderer.sortingLayerName = sortingLayerName;
            }
        }
    }
}
