/*
 * Keeps one persistent session holder across scene loads, storing the session, player and room
 * identifiers and the API base URL. The first instance to wake claims the static slot and survives
 * loads, later copies destroy themselves, and returning to the menu clears and destroys it so a
 * fresh one can claim the slot.
 */
using MurderMystery.Core;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// Process-wide client session holder that survives scene reloads.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private string apiBaseUrl = "http://localhost:3999/api/v1";

        public static GameManager Instance { get; private set; }
        /// <summary>
        /// The PlaytestConnection value wins whenever it is not null; otherwise the
        /// inspector-serialized default is used.
        /// </summary>
        public string ApiBaseUrl => PlaytestConnection.ApiBaseUrl ?? apiBaseUrl;
        public string SessionId { get; set; }
        public string PlayerId { get; set; }
        public string RoomCode { get; set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // A second copy, such as one placed in a reloaded scene, removes itself so the
                // surviving instance keeps its session data.
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            // The identity check stops a destroyed duplicate from clearing the live singleton.
            if (Instance == this) Instance = null;
        }

        /// <summary>Called only after returning to the menu so the next party cannot inherit a previous session.</summary>
        public static void ResetForSceneReload()
        {
            var manager = Instance;
            if (manager == null) return;

            // Destroy is deferred until the end of the frame, so the slot and the IDs are cleared
            // first; code running later in the same frame then sees no manager.
            Instance = null;
            manager.SessionId = null;
            manager.PlayerId = null;
            manager.RoomCode = null;
            Destroy(manager.gameObject);
        }
    }
}
