using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MurderMystery.Core
{
    // Destroys the generated mesh it owns together with its game object.
    sealed class GeneratedEpisodeMesh : MonoBehaviour
    {
        /// <summary>
        /// The mesh assigned here is destroyed with this component.
        /// </summary>
        public Mesh OwnedMesh { get; set; }

        void OnDestroy()
        {
            if (OwnedMesh == null)
                return;
            // Destroy is deferred and only valid in play mode; in the editor the mesh must be
            // removed immediately.
            if (Application.isPlaying)
                Object.Destroy(OwnedMesh);
            else
                Object.DestroyImmediate(OwnedMesh);
        }
    }
}
