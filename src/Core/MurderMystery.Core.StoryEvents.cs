/*
 * Keeps the client's story timeline in step with the server for one session. Begin resets
 * per-session state, silently reapplies restored events, then either sends the wanted clock state
 * or polls. After that, Update drives both on unscaled time. The clock is asked to run only while
 * exploration is active. Fetched events queue as overlays that play one at a time during free
 * roaming, and a server-started accusation waits until that queue drains. Both request paths pass
 * 403 replies to SessionBootstrap and ignore responses after StopPolling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using MurderMystery.Mobile;
using MurderMystery.NPC;
using MurderMystery.UI;

namespace MurderMystery.Core
{
    public class StoryEventController : MonoBehaviour
    {
        /// <summary>
        /// Seconds between state polls, and the wait before retrying a failed clock sync.
        /// </summary>
        private const float PollInterval = 2f;
        /// <summary>
        /// Event ids already seen; Add returning false drops repeats, so each event is applied or
        /// queued once per Begin.
        /// </summary>
        private readonly HashSet<int> _knownEventIds = new();
        private readonly Queue<StoryEventDto> _pendingOverlays = new();
        /// <summary>
        /// Last clock state the server confirmed, compared with _desiredClockRunning each frame.
        /// </summary>
        private bool _serverClockRunning = true;
        private bool _polling;
        /// <summary>
        /// Either in-flight flag makes Update skip polling, and StopAndDrain waits until both are
        /// clear.
        /// </summary>
        private bool _requestInFlight;
        private bool _clockRequestInFlight;
        private bool _showingOverlay;
        /// <summary>
        /// Set when an accusation arrives, or a final_warning overlay closes, while overlays
        /// remain; ShowNextOverlay consumes it once the queue is empty.
        /// </summary>
        private bool _mandatoryAccusationPending;
        private float _pollTimer;
        private float _clockSyncRetryAt;
        private bool _desiredClockRunning;
        private GameState _gameState;
        private CaseFlowUI _flow;
        private SessionBootstrap _bootstrap;

        /// <summary>
        /// Both components are looked up on this GameObject; if GameState is missing, the timeline
        /// never advances and no events are presented.
        /// </summary>
        private void Awake()
        {
            _gameState = GetComponent<GameState>();
            _bootstrap = GetComponent<SessionBootstrap>();
        }

        /// <summary>
        /// _polling starts false, so Update does nothing until this runs.
        /// </summary>
        public void Begin(StartSessionResponse restored = null)
        {
            _flow ??= FindFirstObjectByType<CaseFlowUI>();
            _knownEventIds.Clear();
            _pendingOverlays.Clear();
            _showingOverlay = false;
            _mandatoryAccusationPending = false;
            _polling = true;
            _pollTimer = 0f;
            _clockSyncRetryAt = 0f;
            // With no restored session the server clock is assumed running, so a non-exploring
            // state triggers an immediate pause request.
            _serverClockRunning = restored == null || restored.clock_running;
            foreach (var storyEvent in restored?.events ?? Array.Empty<StoryEventDto>())
                if (storyEvent != null && _knownEventIds.Add(storyEvent.id))
                    // Restored evidence must be available before the first ACT II prompt,
                    // but historic event dialogue should not interrupt a fresh login.
                    ApplyEvent(storyEvent, false);
            _desiredClockRunning = CanAdvanceTimeline;
            // On a mismatch the clock sync goes first; its success zeroes _pollTimer so a poll
            // follows on the next frame.
            if (_serverClockRunning != _desiredClockRunning)
                SyncClockState();
            else
                PollState();
        }

        public void StopPolling()
        {
            _polling = false;
            _pendingOverlays.Clear();
            _showingOverlay = false;
            _mandatoryAccusationPending = false;
        }

        /// <summary>
        /// Yields each frame until neither request is pending, so both UnityWebRequests are
        /// disposed before the caller continues.
        /// </summary>
        public async Task StopAndDrain()
        {
            StopPolling();
            while (_clockRequestInFlight || _requestInFlight) await Task.Yield();
        }

        private void Update()
        {
            if (!_polling) return;
            var canAdvance = CanAdvanceTimeline;
            if (_desiredClockRunning != canAdvance) _desiredClockRunning = canAdvance;
            // After a failure this waits until _clockSyncRetryAt, PollInterval seconds later.
            if (_serverClockRunning != _desiredClockRunning && !_clockRequestInFlight && Time.unscaledTime >= _clockSyncRetryAt)
                SyncClockState();
            if (CanPresentEvents) ShowNextOverlay();

            // The timer counts down only while the timeline can advance, no request is pending and
            // a session id exists.
            if (!canAdvance || _clockRequestInFlight || _requestInFlight || GameManager.Instance == null ||
                string.IsNullOrWhiteSpace(GameManager.Instance.SessionId)) return;

            _pollTimer -= Time.unscaledDeltaTime;
            if (_pollTimer <= 0f) PollState();
        }

        /// <summary>
        /// Resends the clock state at once, clearing the retry delay and the poll timer; it does
        /// nothing off iOS mode, and SyncClockState returns early if a clock request is already
        /// pending.
        /// </summary>
        public void RefreshMobileClock()
        {
            if (!IosExperience.Enabled || !_polling) return;
            _desiredClockRunning = CanAdvanceTimeline;
            _clockSyncRetryAt = 0f;
            _pollTimer = 0f;
            SyncClockState();
        }

        private bool CanAdvanceTimeline => _gameState != null && _gameState.IsExplorationActive;
        private bool CanPresentEvents => _gameState != null && _gameState.IsFreeRoaming;

        private async void SyncClockState()
        {
            if (_clockRequestInFlight || !_polling || GameManager.Instance == null ||
                string.IsNullOrWhiteSpace(GameManager.Instance.SessionId)) return;

            _clockRequestInFlight = true;
            // The requested value is captured, so if the wanted state flips during the request,
            // the success branch sees the mismatch and sends again.
            var requestedRunning = _desiredClockRunning;
            var manager = GameManager.Instance;
            var payload = JsonUtility.ToJson(new ClockStateRequest
            {
                player_id = manager.PlayerId,
                running = requestedRunning
            });
            var url = $"{manager.ApiBaseUrl}/sessions/{UnityWebRequest.EscapeURL(manager.SessionId)}/clock";

            using var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.timeout = 10;
            request.SetRequestHeader("Content-Type", "application/json");

            var operation = PlaytestConnection.Send(request);
            while (!operation.isDone) await Task.Yield();

            // Cleared before the _polling check so StopAndDrain can finish after a stop.
            _clockRequestInFlight = false;
            if (!_polling) return;
            if (request.result != UnityWebRequest.Result.Success)
            {
                if (request.responseCode == 403)
                {
                    _bootstrap?.HandleCaseAccessLost();
                    return;
                }

                _clockSyncRetryAt = Time.unscaledTime + PollInterval;
                Debug.LogWarning("[StoryEventController] Clock sync failed: " + request.error);
                return;
            }

            _serverClockRunning = requestedRunning;
            _pollTimer = 0f;
            if (_serverClockRunning != _desiredClockRunning) SyncClockState();
        }

        private async void PollState()
        {
            if (_requestInFlight || !_polling) return;
            _requestInFlight = true;
            // Set before sending, so the next poll is due PollInterval after this one started, and
            // repeat calls from Update are blocked meanwhile.
            _pollTimer = PollInterval;
            var manager = GameManager.Instance;
            var url = $"{manager.ApiBaseUrl}/sessions/{UnityWebRequest.EscapeURL(manager.SessionId)}/state?player_id={UnityWebRequest.EscapeURL(manager.PlayerId)}";

            using var request = UnityWebRequest.Get(url);
            request.timeout = 10;
            var operation = PlaytestConnection.Send(request);
            while (!operation.isDone) await Task.Yield();

            _requestInFlight = false;
            if (!_polling) return;
            if (request.result != UnityWebRequest.Result.Success)
            {
                if (request.responseCode == 403)
                {
                    _bootstrap?.HandleCaseAccessLost();
                    return;
                }
                Debug.LogWarning("[StoryEventController] State poll failed: " + request.error);
                return;
            }

            SessionStateResponse state;
            try { state = JsonUtility.FromJson<SessionStateResponse>(request.downloadHandler.text); }
            catch (Exception error)
            {
                Debug.LogWarning("[StoryEventController] Invalid state response: " + error.Message);
                return;
            }
            if (state == null) return;
            // When the bootstrap reports the state handled, this poll's events and status are
            // ignored.
            if (_bootstrap != null && _bootstrap.HandleSessionState(state)) return;

            foreach (var storyEvent in state.events ?? Array.Empty<StoryEventDto>())
            {
                if (storyEvent != null && _knownEventIds.Add(storyEvent.id))
                    _pendingOverlays.Enqueue(storyEvent);
            }

            var accusationStarted = string.Equals(state.status, "accusation", StringComparison.OrdinalIgnoreCase);
            // An accusation arriving while an overlay is open or queued sets
            // _mandatoryAccusationPending instead of opening at once; GameState is told about the
            // deferral too.
            var deferAccusation = accusationStarted && (_showingOverlay || _pendingOverlays.Count > 0);
            _gameState?.SyncFromServer(state.status, state.remaining_seconds, deferAccusation);
            if (accusationStarted)
            {
                if (deferAccusation) _mandatoryAccusationPending = true;
                else _bootstrap?.RequestAccusation(true);
            }
            ShowNextOverlay();
        }

        /// <summary>
        /// Callers pass non-null events. The lighting effect runs only when animate is true, and
        /// effect names are matched case-insensitively; unknown names do nothing.
        /// </summary>
        private void ApplyEvent(StoryEventDto storyEvent, bool animate = true)
        {
            var layout = FindFirstObjectByType<PrototypeSceneBuilder>();
            layout?.ApplyStoryEventPlacement(storyEvent?.key);
            var effects = storyEvent.effects;
            if (effects != null)
            {
                foreach (var transition in effects.npc_states ?? Array.Empty<NpcStateEffectDto>())
                    ApplyNpcState(transition.npc_id, transition.state, storyEvent.title);
            }
            if (storyEvent.affected_npc_id > 0 && effects != null && !string.IsNullOrWhiteSpace(effects.npc_state))
                ApplyNpcState(storyEvent.affected_npc_id, effects.npc_state, storyEvent.title);

            if (effects != null && !string.IsNullOrWhiteSpace(effects.grant_evidence_key))
                MurderMystery.Mystery.EvidenceInventory.Add(new MurderMystery.Mystery.EvidenceEntry
                {
                    Key = effects.grant_evidence_key,
                    Name = effects.evidence_name,
                    Description = effects.evidence_description,
                    Source = string.IsNullOrWhiteSpace(effects.evidence_source) ? storyEvent.location : effects.evidence_source
                });

            if (!animate || effects == null || string.IsNullOrWhiteSpace(effects.visual)) return;
            if (string.Equals(effects.visual, "blackout", StringComparison.OrdinalIgnoreCase))
                StartCoroutine(BlackoutPulse());
            else if (string.Equals(effects.visual, "alarm", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(effects.visual, "murder", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(effects.visual, "attempted_murder", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(effects.visual, "final_warning", StringComparison.OrdinalIgnoreCase))
                StartCoroutine(EmergencyPulse());
        }

        /// <summary>
        /// Only the first NPCController whose ServerNpcId matches receives the state.
        /// </summary>
        private static void ApplyNpcState(int serverNpcId, string state, string eventTitle)
        {
            if (serverNpcId <= 0 || string.IsNullOrWhiteSpace(state)) return;
            foreach (var npc in FindObjectsByType<NPCController>(FindObjectsSortMode.None))
                if (npc.ServerNpcId == serverNpcId) { npc.ApplyStoryState(state, eventTitle); return; }
        }

        /// <summary>
        /// The overlay's close callback re-enters this method, so queued events play one after
        /// another and take effect when shown, not when fetched.
        /// </summary>
        private void ShowNextOverlay()
        {
            if (_showingOverlay || _flow == null || !CanPresentEvents) return;
            if (_pendingOverlays.Count == 0)
            {
                if (_mandatoryAccusationPending)
                {
                    _mandatoryAccusationPending = false;
                    _bootstrap?.RequestAccusation(true);
                }
                return;
            }
            // Set before the overlay opens so Update cannot start a second one while it is
            // showing.
            _showingOverlay = true;
            var next = _pendingOverlays.Dequeue();
            ApplyEvent(next);
            _flow.ShowStoryEvent(next, () =>
            {
                _showingOverlay = false;
                if (next.effects != null && next.effects.final_warning)
                    _mandatoryAccusationPending = true;
                ShowNextOverlay();
            });
        }

        private static Light[] SceneLights()
        {
            // Inactive lights are included so they are dimmed and restored too.
            return FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        /// <summary>
        /// Directional lights drop to 8% and others to 2%, so 1.0 becomes 0.08 and a point light at
        /// 2.0 becomes 0.04; the saved values return after four real-time seconds, skipping lights
        /// destroyed meanwhile.
        /// </summary>
        private IEnumerator BlackoutPulse()
        {
            var lights = SceneLights();
            var intensities = new float[lights.Length];
            var ambientSky = RenderSettings.ambientSkyColor;
            var ambientEquator = RenderSettings.ambientEquatorColor;
            var ambientGround = RenderSettings.ambientGroundColor;
            for (var i = 0; i < lights.Length; i++)
            {
                intensities[i] = lights[i].intensity;
                lights[i].intensity *= lights[i].type == LightType.Directional ? 0.08f : 0.02f;
            }
            RenderSettings.ambientSkyColor *= 0.08f;
            RenderSettings.ambientEquatorColor *= 0.08f;
            RenderSettings.ambientGroundColor *= 0.08f;

            yield return new WaitForSecondsRealtime(4f);

            for (var i = 0; i < lights.Length; i++)
                if (lights[i] != null) lights[i].intensity = intensities[i];
            RenderSettings.ambientSkyColor = ambientSky;
            RenderSettings.ambientEquatorColor = ambientEquator;
            RenderSettings.ambientGroundColor = ambientGround;
        }

        /// <summary>
        /// Six 0.45-second steps alternating 1.5 and 0 give three red flashes over 2.7 real
        /// seconds, then the temporary light is destroyed.
        /// </summary>
        private IEnumerator EmergencyPulse()
        {
            var alarm = new GameObject("StoryEventAlarmLight").AddComponent<Light>();
            alarm.type = LightType.Directional;
            alarm.color = new Color(1f, 0.08f, 0.04f);
            // Layers 29 and 30 are removed from the culling mask, so objects on them are not lit
            // by the alarm.
            alarm.cullingMask &= ~((1 << 29) | (1 << 30));
            alarm.transform.rotation = Quaternion.Euler(50f, -25f, 0f);
            for (var i = 0; i < 6; i++)
            {
                alarm.intensity = i % 2 == 0 ? 1.5f : 0f;
                yield return new WaitForSecondsRealtime(0.45f);
            }
            Destroy(alarm.gameObject);
        }
    }
}
