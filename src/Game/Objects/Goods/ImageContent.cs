/*
 * Renders goods content as a sprite. It loads the icon sprite and a per-type material, plays named
 * Animation states, and runs a looping DOTween nudge of the icon toward a target tile to preview a
 * merge. The play and stop methods return quietly when their game object or Icon is null.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Core.Base.Sprite;
using Game.Scenes.Tiles;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using Animation = UnityEngine.Animation;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.Objects.Goods
{
    public class ImageContent : GoodsContent
    {
        /// <summary>
        /// The preview moves the icon 0.3 local units toward the target, after a 0.1 delay, over
        /// 0.3 per leg.
        /// </summary>
        private const float MergePreviewAnimOffset = 0.3f;
        private const float MergePreviewAnimDelay = 0.1f;
        private const float MergePreviewAnimDuration = 0.3f;

        [Component("/")] public Animation Animation;
        [GameObject("/")] public GameObject Icon;
        [Component("/")] public SpriteRenderer IconRenderer;
        [Component("/")] public SpriteController IconController;
        
        public override async UniTask UpdateIcon(string path)
        {
            var sprite = await LoadAssetAsync<Sprite>(path);
            // The sprite is assigned only after the asynchronous load finishes.
            IconRenderer.sprite = sprite;
        }

        public override void SetColor(Color color)
        {
            IconRenderer.color = color;
        }

        public override void SetMaterial(GoodsMaterialType type)
        {
            base.SetMaterial(type);
            var materialName = GoodsDef.GoodsMaterials[type];
            // The per-type material file name is joined onto the goods material folder before
            // loading.
            materialName = PathUtils.Combine("Assets/Bundles/Objects/Goods/Materials/", materialName);
            var material = LoadAsset<Material>(materialName);
            IconRenderer.sharedMaterial = material;
            // Runs after sharedMaterial is assigned, so the controller sees the new material.
            IconController.LoadMaterialInfo();
        }

        public override void PlayAnimation(string stateName)
        {
            if (GameObject == null)
            {
                return;
            }
            
            Animation.Play(stateName);
        }

        public override void StopAnimation()
        {
            if (GameObject == null)
            {
                return;
            }

            Animation.Reset();
        }

        public override void PlayIconAnim(Vector2Int targetLocation)
        {
            if (Icon == null)
            {
                return;
            }

            var originLocation = TilesUtils.GetTileCenter(Entity.Location);
            var targetLocationWorld = TilesUtils.GetTileCenter(targetLocation);
            var direction = targetLocationWorld - originLocation;
            // Only the direction between tile centres is used, scaled to 0.3. A target to the
            // right gives roughly (0.3, 0, 0), whatever the distance.
            var targetPosition = (Vector3)direction.normalized * MergePreviewAnimOffset;
            
            // Rewinding clears a previous preview first. SetRelative makes the move an offset from
            // the current local position, and SetLoops(-1, Yoyo) swings back and forth until
            // stopped.
            Icon.transform.DORewind();
            Icon.transform.DOLocalMove(targetPosition, MergePreviewAnimDuration).SetEase(Ease.InCubic).SetDelay(MergePreviewAnimDelay).SetRelative().SetLoops(-1, LoopType.Yoyo);
        }

        public override void StopIconAnim(bool immediately)
        {
            if (Icon == null)
            {
                return;
            }
            
            if (immediately)
            {
                // Killing leaves the icon wherever the tween stopped, while the smooth rewind
                // eases it back to its start.
                Icon.transform.DOKill();
            }
            else
            {
                Icon.transform.DOSmoothRewind();
            }
        }

        public override void SetAlpha(float value)
        {
            // Passing true includes inactive children. Each child renderer is given IconRenderer's
            // colour with its alpha replaced by value.
            var spriteRenderers = Transform.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var iconRenderer in spriteRenderers)
            {
                var color = IconRenderer.color;
                color.a = value;
                iconRenderer.color = color;
            }
        }
    }
}
