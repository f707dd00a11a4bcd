/*
 * Loads an effect prefab the first time it is shown, places it at the local origin under this
 * item's transform, and after that only switches the same instance on and off. SetEffectPath must
 * be called before ShowEffect, or ShowEffect returns without doing anything. OnClose destroys the
 * instance and clears the reference, so a later ShowEffect loads and creates a new one.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Effects
{
    [Asset(Path.EffectUITable + "GoodsEffectHandPoint.prefab")]
    public class GoodsEffectHandPoint : UIItem
    {
        private string _effectPath;
        /// <summary>
        /// Cached effect instance; null until the first ShowEffect finishes loading, and null again
        /// after OnClose.
        /// </summary>
        private GameObject _effectGameObject;
        
        /// <summary>
        /// 设置特效的路径
        /// </summary>
        /// <param name="path">UI路径</param>
        public void SetEffectPath(string path)
        {
            _effectPath = path;
        }

        public async UniTask ShowEffect()
        {
            if (string.IsNullOrEmpty(_effectPath))
            {
                return;
            }

            // Only the first call loads and instantiates; later calls reuse the instance, so a
            // path set after that point does not change what is shown.
            if (_effectGameObject == null)
            {
                var prefab = await LoadAssetAsync<GameObject>(_effectPath);
                // Instantiated with worldPositionStays false and then moved to local (0,0,0), so
                // the effect sits on this item's pivot whatever the prefab's saved position was.
                _effectGameObject = Object.Instantiate(prefab, Transform,false);
                _effectGameObject.transform.SetParent(Transform);
                _effectGameObject.transform.localPosition = new Vector3(0, 0, 0);
            }
            
            _effectGameObject.gameObject.SetActive(true);
        }

        public void HideEffect()
        {
            if (_effectGameObject == null)
            {
                return;
            }
            _effectGameObject.gameObject.SetActive(false);
        }

        protected override bool OnClose()
        {
            base.OnClose();
            if (_effectGameObject!=null)
            {
                Object.Destroy(_effectGameObject);
            }

            // Cleared even when nothing was ever created, so a reopened item starts from the
            // not-yet-loaded state.
            _effectGameObject = null;
            return true;
        }
    }
}
