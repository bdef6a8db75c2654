// Stand-in for the Unity engine: Renderer and its kinds (mesh, skinned, line), LOD groups and static batching.
// Renderers keep their materials, property blocks and settings, report real world bounds, and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = Array.Empty<Material>();
        MaterialPropertyBlock m_Block;
        Dictionary<int, MaterialPropertyBlock> m_MaterialBlocks;
        bool m_HasBounds, m_HasLocalBounds;
        Bounds m_Bounds, m_LocalBounds;
        internal bool m_StaticBatched;

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool isPartOfStaticBatch => m_StaticBatched;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new[] { value };
                else
                {
                    var copy = (Material[])m_Materials.Clone();
                    copy[0] = value;
                    m_Materials = copy;
                }
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
        }

        /// <summary>World-space bounds: the local bounds through the transform, unless set explicitly.</summary>
        public Bounds bounds
        {
            get
            {
                if (m_HasBounds) return m_Bounds;
                var space = BoundsSpace;
                return space == null ? localBounds : Geometry.TransformBounds(space.localToWorldMatrix, localBounds);
            }
            set { m_Bounds = value; m_HasBounds = true; }
        }

        public Bounds localBounds
        {
            get => m_HasLocalBounds ? m_LocalBounds : DefaultLocalBounds();
            set { m_LocalBounds = value; m_HasLocalBounds = true; }
        }

        /// <summary>The transform local bounds are measured in; null = world space.</summary>
        internal virtual Transform BoundsSpace => transform;

        internal virtual Bounds DefaultLocalBounds() => new Bounds();

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (m_Block != null) properties.CopyFrom(m_Block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            m_MaterialBlocks ??= new Dictionary<int, MaterialPropertyBlock>();
            if (properties == null) { m_MaterialBlocks.Remove(materialIndex); return; }
            var copy = new MaterialPropertyBlock();
            copy.CopyFrom(properties);
            m_MaterialBlocks[materialIndex] = copy;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds DefaultLocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
        }
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        Dictionary<int, float> m_BlendShapeWeights;

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }

        internal override Transform BoundsSpace => rootBone != null ? rootBone : transform;

        internal override Bounds DefaultLocalBounds() => sharedMesh != null ? sharedMesh.bounds : new Bounds();

        /// <summary>Nothing is skinned here, so the bake is the shared mesh's own data.</summary>
        public void BakeMesh(Mesh mesh, bool useScale = false)
        {
            // useScale is ignored: the mesh receives a plain copy of sharedMesh, or is cleared
            // when there is none.
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
            else mesh.Clear();
        }

        public void SetBlendShapeWeight(int index, float value) => (m_BlendShapeWeights ??= new Dictionary<int, float>())[index] = value;
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = { Vector3.zero, Vector3.forward };

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                var resized = new Vector3[Math.Max(value, 0)];
                Array.Copy(m_Positions, resized, Math.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }

        internal override Bounds DefaultLocalBounds()
        {
            if (m_Positions.Length == 0) return new Bounds();
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (var p in m_Positions) b.Encapsulate(p);
            b.Expand(Math.Max(startWidth, endWidth));
            return b;
        }

        internal override Transform BoundsSpace => useWorldSpace ? null : transform;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = Array.Empty<LOD>();

        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;

        public LOD[] GetLODs()
        {
            var copy = (LOD[])m_LODs.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i].renderers = (Renderer[])copy[i].renderers?.Clone();
            return copy;
        }

        public void SetLODs(LOD[] lods)
        {
            m_LODs = lods != null ? (LOD[])lods.Clone() : Array.Empty<LOD>();
            for (int i = 0; i < m_LODs.Length; i++) m_LODs[i].renderers = (Renderer[])m_LODs[i].renderers?.Clone();
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Marks the active, enabled mesh renderers below the root (with a mesh) as statically batched.</summary>
        public static void Combine(GameObject staticBatchRoot)
        {
            // Unlike Unity, which merges the meshes into combined static meshes, this stub only
            // sets the flag that isPartOfStaticBatch reports and leaves every mesh as it is.
            if (staticBatchRoot == null) return;
            foreach (var filter in staticBatchRoot.GetComponentsInChildren<MeshFilter>())
            {
                var renderer = filter.GetComponent<MeshRenderer>();
                if (filter.sharedMesh != null && renderer != null && renderer.enabled) renderer.m_StaticBatched = true;
            }
        }
    }
}
