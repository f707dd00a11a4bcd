/*
 * Base UI view that reads the type's SoundAttribute once at construction and plays the open and
 * close sounds, optionally delayed, without waiting for them. It also caches the type's
 * UIViewAttribute on first request and drops that cache in Clear. Its parenting and
 * anchored-position helpers do nothing until the view has a transform.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Engine.UI
{
    public abstract class UIView : ObjectView, IUIView
    {
        private UIViewAttribute _uiViewAttribute;
        private readonly int _soundOnOpenCfgId; // read from GetCustomAttribute
        private readonly int _soundOnCloseCfgId; // read from GetCustomAttribute
        private readonly float _soundOnOpenDelay;
        private readonly float _soundOnCloseDelay;

        protected UIView()
        {
            var soundAttribute = GetType().GetCustomAttributeEx<SoundAttribute>(false);
            // Without the attribute, every id and delay stays 0, so no sound plays.
            if (soundAttribute == null)
            {
                return;
            }

            _soundOnOpenCfgId = soundAttribute.GetSoundConfigIdOnOpen();
            _soundOnCloseCfgId = soundAttribute.GetSoundConfigIdOnClose();
            _soundOnOpenDelay = soundAttribute.GetDelayTimeOnOpen();
            _soundOnCloseDelay = soundAttribute.GetDelayTimeOnClose();
        }

        public UIViewAttribute GetViewAttribute()
        {
            // A missing attribute is not cached, so for such types the lookup repeats on every
            // call.
            if (_uiViewAttribute != null)
            {
                return _uiViewAttribute;
            }
            
            _uiViewAttribute = GetType().GetCustomAttributeEx<UIViewAttribute>(false);
            return _uiViewAttribute;
        }
        protected override UniTask<bool> OnOpen(object context)
        {
            // Started without awaiting, so opening does not wait for the delay.
            PlaySoundOnOpenInternal(_soundOnOpenCfgId, _soundOnOpenDelay).Forget();
            
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            // The close sound and delay go through the same helper as the open sound.
            PlaySoundOnOpenInternal(_soundOnCloseCfgId, _soundOnCloseDelay).Forget();
            return base.OnClose();
        }

        protected override void Clear()
        {
            base.Clear();
            // Reset so the attribute is read again on next use.
            _uiViewAttribute = null;
        }

        #region SetParent

        protected void SetParent(Transform parent)
        {
            if (Transform == null)
            {
                return;
            }
            // Passing false for worldPositionStays keeps the local position, rotation and scale
            // values under the new parent.
            Transform.SetParent(parent, false);
        }

        public void SetAnchoredPosition(Vector2 position)
        {
            if (Transform == null)
            {
                return;
            }

            // Views whose transform is not a RectTransform are left unchanged.
            if (Transform is RectTransform rectTransform)
            {
                rectTransform.anchoredPosition = position;
            }
        }
        #endregion
        
        private async UniTaskVoid PlaySoundOnOpenInternal(int cfgId, float delay)
        {
            if (cfgId <= 0)
            {
                return;
            }
            if (delay > 0)
            {
                // Example: a delay of 0.5 waits 500 ms; if the view is destroyed meanwhile, the
                // wait is cancelled and the sound never plays.
                await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: GetDestroyCancellationToken());
            }
            PlaySoundById(cfgId);
        }
    }
}
