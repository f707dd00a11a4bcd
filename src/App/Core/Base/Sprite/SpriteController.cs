using System.Collections.Generic;
using UnityEngine;

namespace Game.Core.Base.Sprite
{
    /// <summary>
    /// Shades the renderers of its object and children (saturation, brightness, contrast of the
    /// sprite shader), e.g. to grey out a locked goods.
    /// </summary>
    public class SpriteController : MonoBehaviour
    {
        private const string SaturationProperty = "_Saturation";
        private const string BrightnessProperty = "_Brightness";
        private const string ContrastProperty = "_Contrast";

        private readonly List<Material> _materials = new List<Material>();

        /// <summary>
        /// Collects the materials of the renderers below, giving each renderer its own copy so the
        /// shading does not spill onto others that share the material.
        /// </summary>
        public void LoadMaterialInfo()
        {
            _materials.Clear();
            foreach (var renderer in GetComponentsInChildren<Renderer>(true))
            {
                var material = renderer.material;
                if (material != null)
                {
                    _materials.Add(material);
                }
            }
        }

        public void SetPropertyBlock(float saturation, float brightness, float contrast)
        {
            if (_materials.Count == 0)
            {
                LoadMaterialInfo();
            }

            foreach (var material in _materials)
            {
                material.SetFloat(SaturationProperty, saturation);
                material.SetFloat(BrightnessProperty, brightness);
                material.SetFloat(ContrastProperty, contrast);
            }
        }
    }
}
