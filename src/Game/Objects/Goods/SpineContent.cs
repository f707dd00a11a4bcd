/*
 * Goods content backed by a Spine skeleton, a legacy Animation and an optional SpriteController.
 * OnOpen stores the entity and the skeleton's animation count and hooks the Complete event, so
 * each time a looping animation finishes a cycle, a new idle animation is picked at random.
 * SetMaterial maps the material type to saturation, brightness and contrast on the
 * SpriteController. Colour and alpha go straight to the skeleton, and the icon methods do nothing.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Spine;
using Spine.Unity;
using Game.Core.Base.Sprite;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Hotfix.Game.Objects.Goods
{
    public class SpineContent : GoodsContent
    {
        private const string AnimNameIdle = "Idle";
        /// <summary>
        /// Only these four material types have entries; SetMaterial with any other type throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<GoodsMaterialType, SpineProperty> _spineProperties = new()
        {
            {GoodsMaterialType.Normal, new SpineProperty(1f, 1f, 1f)},
            {GoodsMaterialType.Locked, new SpineProperty(0f, 1.1f, 1.25f)},
            {GoodsMaterialType.NotBuilt, new SpineProperty(0.2f, 1f, 1f)},
            {GoodsMaterialType.Unactivated, new SpineProperty(0f, 0.95f, 1.68f)}
        };

        private int _idleCount;

        [Component("/")] public UnityEngine.Animation Animation;
        [Component("/")] public SkeletonAnimation Spine;

        [Component("/")] public SpriteController SpriteController;
        private GoodsEntity _goodsEntity;

        protected override async UniTask<bool> OnOpen(object context)
        {
            GoodsEntity goodsEntity = context as GoodsEntity;
            _goodsEntity = goodsEntity;
           
            _idleCount = Spine.skeleton.Data.Animations.Count;

            Spine.AnimationState.Complete += AnimationStateOnComplete;
            return await base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            Spine.AnimationState.Complete -= AnimationStateOnComplete;
            return base.OnClose();
        }

        private string GetRandomIdleAnim()
        {
            // Integer Range excludes its upper bound, so values run from -5 to count-1, and any
            // negative value picks the plain idle name. With 3 animations there are 8 outcomes and
            // 5 of them give Idle, so Idle comes up at least 5/8 of the time.
            int randomValue = Random.Range(-5, _idleCount);
            if (randomValue < 0) return AnimNameIdle;
            return Spine.skeleton.Data.Animations.Items[randomValue].Name;
        }

        private void AnimationStateOnComplete(TrackEntry trackentry)
        {
            // Fires at the end of each loop cycle, because every animation here is set to loop.
            Spine.AnimationState.SetAnimation(0, GetRandomIdleAnim(), true);
        }

        public override UniTask UpdateIcon(string path)
        {
            return UniTask.CompletedTask;
        }

        public override void SetColor(Color color)
        {
            Spine.skeleton.SetColor(color);
        }

        public override void SetMaterial(GoodsMaterialType type)
        {
            base.SetMaterial(type);
            
            // The base material is applied first; content without a SpriteController skips the
            // tint.
            if (SpriteController == null) return;
            var property = _spineProperties[type];
            SpriteController.SetPropertyBlock(property.Saturation, property.Brightness, property.Contrast);
        }

        public override void PlayAnimation(string stateName)
        {
            // Guarded so that calls made after the game object is gone do nothing.
            if (GameObject == null) return;
            Animation.Play(stateName);
        }

        public override void StopAnimation()
        {
            if (GameObject == null) return;
            Animation.Stop();
        }

        public override void PlayIconAnim(Vector2Int targetLocation)
        {
        }

        public override void StopIconAnim(bool immediately)
        {
        }

        public override void SetAlpha(float value)
        {
            Spine.skeleton.A = value;
        }

        public override void PlayCreateEffect()
        {
            // The effect is toggled only when the entity's update-notice property equals 20; a
            // missing property reads as 0 and skips it.
            if(_goodsEntity.GetIntProperty(GoodsProperty.GtUpdateNotice, 0) != 20)
                return;
            TransformFind("EFF_RenWuChuXian").gameObject.SetActive(true);
        }
        
        public override void StopCreateEffect()
        {
            if(_goodsEntity.GetIntProperty(GoodsProperty.GtUpdateNotice, 0) != 20)
                return;
            TransformFind("EFF_RenWuChuXian").gameObject.SetActive(false);
        }
        
        private struct SpineProperty
        {
            public readonly float Saturation;
            public readonly float Brightness;
            public readonly float Contrast;

            public SpineProperty(float saturation, float brightness, float contrast)
            {
                Saturation = saturation;
                Brightness = brightness;
                Contrast = contrast;
            }
        }
    }
}
