/*
 * Shows an inspectable page only after the story makes it available and until its evidence is
 * recovered, and records that recovery with the server. Configure wires the page to the
 * interaction's activation and to inventory additions. Inspecting the page runs Recover, which
 * posts the player id to the session's torn-manifest endpoint and adds the returned evidence to
 * EvidenceInventory. Recovered can also be set by an inventory entry with the matching key.
 * OnDestroy removes both handlers.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using MurderMystery.Player;
using UnityEngine;
using UnityEngine.Networking;

namespace MurderMystery.Core
{
    /// <summary>Records the torn cargo manifest discovery with the server when the page is inspected.</summary>
    public sealed class TornManifestDiscovery : MonoBehaviour
    {
        /// <summary>
        /// The server's response must carry this key or it is rejected, and any inventory entry
        /// with this key marks the page recovered.
        /// </summary>
        public const string EvidenceKey = "torn_cargo_manifest";

        /// <summary>
        /// JsonUtility writes field names as they are declared, so player_id is the JSON property
        /// name the request sends.
        /// </summary>
        [Serializable]
        private class DiscoveryRequest
        {
            public string player_id;
        }

        [Serializable]
        private class DiscoveryResponse
        {
            public EvidencePayload evidence;
        }

        private EnvironmentInteractable _interaction;
        private GameObject _page;

        public bool Available { get; private set; }
        public bool Recovered { get; private set; }
        public bool Busy { get; private set; }

        public void Configure(EnvironmentInteractable interaction, GameObject page)
        {
            _interaction = interaction;
            _page = page;
            interaction.Activated += Inspect;
            EvidenceInventory.OnAdded += OnEvidence;
            // Replays entries that were added before Configure ran, so a page that was already
            // recovered stays hidden.
            foreach (EvidenceEntry entry in EvidenceInventory.Entries) OnEvidence(entry);
            UpdateAppearance();
        }

        /// <summary>Makes the page available once the "yuri_murdered" story event arrives.</summary>
        public void ApplyStoryEvent(string key)
        {
            if (key != "yuri_murdered") return;
            Available = true;
            UpdateAppearance();
        }

        private async void Inspect(EnvironmentInteractable _)
        {
            PlayerInteraction player = FindFirstObjectByType<PlayerInteraction>();
            await Task.Yield();
            // A destroyed Unity object compares equal to null, so this check stops the work if the
            // component was torn down during the yield.
            if (this == null) return;
            string feedback = await Recover();
            // Recover returns null on success, so the default text is the success message.
            if (this != null && player != null)
                player.ShowObservation(feedback ?? "Torn Cargo Manifest added to Case Notes.");
        }

        public async Task<string> Recover()
        {
            // Busy is checked first, so a second inspection during a request never sends a
            // duplicate POST.
            if (Busy) return "The discovery is being recorded…";
            if (Recovered) return null;
            if (!Available) return "There is nothing to collect here yet.";
            GameManager gm = GameManager.Instance;
            if (gm == null || string.IsNullOrWhiteSpace(gm.SessionId)) return "Reconnect to your investigation, then inspect the page again.";
            Busy = true;
            // These values are captured here so that, after the await, the code can detect whether
            // the session or player changed mid-request.
            string sessionId = gm.SessionId, playerId = gm.PlayerId;
            try
            {
                string json = JsonUtility.ToJson(new DiscoveryRequest { player_id = playerId });
                using UnityWebRequest request = new UnityWebRequest(
                    gm.ApiBaseUrl + "/sessions/" + UnityWebRequest.EscapeURL(sessionId) + "/discoveries/torn-manifest", "POST");
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                // Unity's timeout is in seconds.
                request.timeout = 12;
                var operation = PlaytestConnection.Send(request);
                while (!operation.isDone) await Task.Yield();
                // A result that arrives after the investigation has changed is discarded rather
                // than being added to the wrong session's inventory.
                if (this == null || gm == null || gm.SessionId != sessionId || gm.PlayerId != playerId)
                    return "The investigation has changed.";
                if (request.result != UnityWebRequest.Result.Success)
                    return "Couldn't save the discovery. Inspect the page again to retry.";
                DiscoveryResponse response = JsonUtility.FromJson<DiscoveryResponse>(request.downloadHandler.text);
                if (response?.evidence == null || response.evidence.key != EvidenceKey)
                    return "The discovery could not be confirmed. Inspect the page again.";
                EvidencePayload evidence = response.evidence;
                EvidenceInventory.Add(new EvidenceEntry
                {
                    Key = evidence.key, Name = evidence.name,
                    Description = evidence.description, Source = evidence.source
                });
                Recovered = true;
                UpdateAppearance();
                return null;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[TornManifestDiscovery] " + ex.Message);
                return "The connection was interrupted. Inspect the page again to retry.";
            }
            finally { Busy = false; }
        }

        private void OnEvidence(EvidenceEntry entry)
        {
            if (entry.Key != EvidenceKey) return;
            Recovered = true;
            UpdateAppearance();
        }

        private void UpdateAppearance()
        {
            // The page is active only in the window between the story event and recovery; before
            // the event and after recovery it is hidden and cannot be used.
            bool active = Available && !Recovered;
            if (_page != null) _page.SetActive(active);
            if (_interaction != null) _interaction.enabled = active;
        }

        private void OnDestroy()
        {
            if (_interaction != null) _interaction.Activated -= Inspect;
            EvidenceInventory.OnAdded -= OnEvidence;
        }
    }
}
