// Stand-in for UnityEngine.Renderer (Unity is not available here).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materials = Array.Empty<Material>();
        private List<MaterialPropertyBlock> blocks = new List<MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                else materials = (Material[])materials.Clone();
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public bool allowOcclusionWhenDynamic { get; set; } = true;

        /// <summary>
        /// Only a stored value here, empty until set; Unity works it out from the rendered mesh
        /// unless overridden.
        /// </summary>
        public Bounds localBounds { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.CopyFrom(materialIndex >= 0 && materialIndex < blocks.Count ? blocks[materialIndex] : null);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (materialIndex < 0) return;
            while (blocks.Count <= materialIndex) blocks.Add(null);
            var copy = new MaterialPropertyBlock();
            copy.CopyFrom(properties);
            blocks[materialIndex] = copy;
        }

        /// <summary>The property block set for a material slot, or null.</summary>
        internal MaterialPropertyBlock BlockAt(int materialIndex) =>
            materialIndex >= 0 && materialIndex < blocks.Count ? blocks[materialIndex] : null;

        internal override void AfterClone()
        {
            materials = (Material[])materials.Clone();
            blocks = new List<MaterialPropertyBlock>(blocks);
        }
    }
}
