/*
 * Marks a spot where evidence or a puzzle can be placed, optionally gated behind a revealing
 * interactable.
 */
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>A prop volume in which evidence or a puzzle may live.</summary>
    public sealed class EnvironmentContentSocket : MonoBehaviour
    {
        public enum ContentKind { Evidence, Puzzle }
        public string SocketId { get; private set; }
        public ContentKind Kind { get; private set; }
        public EnvironmentInteractable Reveal { get; private set; }
        /// <summary>
        /// Accessible with no reveal attached, or once that reveal is fully open and has stopped
        /// moving.
        /// </summary>
        public bool IsAccessible => Reveal == null || (Reveal.IsOpen && !Reveal.IsMoving);

        public void Configure(string id, ContentKind kind, EnvironmentInteractable reveal = null)
        {
            // Reconfiguring replaces all three values; omitting reveal clears any previous gate.
            SocketId = id; Kind = kind; Reveal = reveal;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Kind == ContentKind.Evidence
                ? new Color(0.8f, 0.65f, 0.3f) : Color.cyan;
            Gizmos.DrawWireCube(transform.position, new Vector3(0.55f, 0.12f, 0.4f));
        }
    }
}
