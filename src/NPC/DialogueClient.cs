/*
 * Talks to the dialogue server over HTTP: it posts a player's question to one NPC, fetches that
 * player's message history with an NPC, and lists the player's conversations in the session. Each
 * public method clears LastError and builds its URL from the base URL, session id and player id
 * that TryGetApiContext reads. It sends a UnityWebRequest through PlaytestConnection.Send, polls
 * until the request is done, and parses the body with JsonUtility into the serializable types
 * declared below. Context, network and parse failures are not thrown; they are logged, stored in
 * LastError, and returned as a failed result object or an empty array.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using MurderMystery.Core;

namespace MurderMystery.NPC
{
    /// <summary>
    /// Async HTTP client for the dialogue server using UnityWebRequest.
    /// </summary>
    public class DialogueClient
    {
        /// <summary>
        /// Every public method resets this to null on entry, and only SetError assigns it, so it
        /// holds the text of the latest reported failure.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Sends a player message to the NPC and returns the dialogue response.
        /// </summary>
        public async Task<DialogueResponse> SendMessage(int npcId, string message, Vector3? interviewPosition = null)
        {
            // Consent is checked before the session context, so with consent off the caller gets
            // the consent message even when the session is not ready, and no request is sent.
            LastError = null;
            if (!PlaytestConnection.AiConsent)
                return FailedDialogue("Allow AI interviews before sending a question.");
            if (!TryGetApiContext(out string baseUrl, out string sessionId, out string playerId, out string contextError))
                return FailedDialogue(contextError);
            // npcId is an int and goes into the path as is, while the session id is escaped, e.g.
            // session abc and npc 4 give {base}/sessions/abc/npcs/4/dialogue.
            string url = $"{baseUrl}/sessions/{Escape(sessionId)}/npcs/{npcId}/dialogue";

            DialogueRequest payload = new DialogueRequest
            {
                player_id = playerId,
                message = message,
                interview_position = interviewPosition.HasValue
                    ? new InterviewPosition(interviewPosition.Value)
                    : null
            };

            string jsonPayload = JsonUtility.ToJson(payload);
            // JsonUtility writes a null nested class as a zeroed object, so the field is dropped
            // when no position is given.
            if (!interviewPosition.HasValue)
            {
                // The cut relies on interview_position being the last field of DialogueRequest:
                // everything from its leading comma is dropped and the object closed, so
                // {"player_id":"p","message":"hi","interview_position":{"x":0.0,"y":0.0,"z":0.0}}
                // becomes {"player_id":"p","message":"hi"}. Any field declared after it would be
                // dropped too.
                int fieldStart = jsonPayload.LastIndexOf(",\"interview_position\":", StringComparison.Ordinal);
                if (fieldStart >= 0)
                    jsonPayload = jsonPayload.Substring(0, fieldStart) + "}";
            }
            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonPayload);

            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                request.uploadHandler = new UploadHandlerRaw(bodyBytes);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                // The timeout is in seconds; a request that times out ends with a non-Success
                // result and is reported below like any other failure.
                request.timeout = 15;

                UnityWebRequestAsyncOperation asyncOp = PlaytestConnection.Send(request);

                // Yields between checks instead of blocking. The using block keeps the request
                // alive until its result and body have been read.
                while (!asyncOp.isDone)
                {
                    await Task.Yield();
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    return FailedDialogue($"Dialogue request failed ({request.responseCode}): {request.error}");
                }

                string responseText = request.downloadHandler.text;

                try
                {
                    // JsonUtility fills fields by exact name, so the server's snake_case keys must
                    // match npc_response, conversation_turn and the rest; missing keys leave
                    // default values.
                    DialogueResponse response = JsonUtility.FromJson<DialogueResponse>(responseText);
                    if (response == null)
                    {
                        return FailedDialogue("Dialogue server returned an empty response.");
                    }

                    // RequestSucceeded is NonSerialized, so parsing never sets it; only this line
                    // marks a reply as successful.
                    response.RequestSucceeded = true;
                    return response;
                }
                catch (Exception ex)
                {
                    return FailedDialogue($"Could not read dialogue response: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Reads the stored exchange between this player and the NPC with the given server id,
        /// passing player_id in the query string. Unlike SendMessage, it does not check AI consent.
        /// </summary>
        public async Task<ConversationHistoryResponse> GetHistory(int serverNpcId)
        {
            LastError = null;
            if (!TryGetApiContext(out string baseUrl, out string sessionId, out string playerId, out string contextError))
                return FailedHistory(contextError);
            string url = $"{baseUrl}/sessions/{Escape(sessionId)}/npcs/{serverNpcId}/dialogue" +
                         $"?player_id={Escape(playerId)}";

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.timeout = 15;
                UnityWebRequestAsyncOperation asyncOp = PlaytestConnection.Send(request);

                while (!asyncOp.isDone)
                {
                    await Task.Yield();
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    return FailedHistory($"Conversation history request failed ({request.responseCode}): {request.error}");
                }

                try
                {
                    ConversationHistoryResponse response = JsonUtility.FromJson<ConversationHistoryResponse>(
                        request.downloadHandler.text);
                    if (response == null)
                    {
                        return FailedHistory("Conversation history server returned an empty response.");
                    }

                    // A null messages array is replaced, so callers can read Length without a null
                    // check.
                    response.messages ??= Array.Empty<ConversationMessageDto>();
                    response.RequestSucceeded = true;
                    // Success and found are separate flags: a valid reply with turn_count 0 and no
                    // messages gives RequestSucceeded true but ConversationFound false, while
                    // turn_count 2 with an empty array still counts as found.
                    response.ConversationFound = response.turn_count > 0 || response.messages.Length > 0;
                    return response;
                }
                catch (Exception ex)
                {
                    return FailedHistory($"Could not read conversation history: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Every path returns an array, never null. A blank body also returns an empty array but
        /// leaves LastError null, so LastError is how a caller tells a failure from a player with
        /// no conversations.
        /// </summary>
        public async Task<ConversationSummary[]> GetConversationSummaries()
        {
            LastError = null;
            if (!TryGetApiContext(out string baseUrl, out string sessionId, out string playerId, out string contextError))
            {
                SetError(contextError);
                return Array.Empty<ConversationSummary>();
            }
            string url =
                $"{baseUrl}/sessions/{Escape(sessionId)}/players/{Escape(playerId)}/conversations";
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.timeout = 15;
                UnityWebRequestAsyncOperation asyncOp = PlaytestConnection.Send(request);
                while (!asyncOp.isDone) await Task.Yield();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    SetError($"Conversation summaries request failed ({request.responseCode}): {request.error}");
                    return Array.Empty<ConversationSummary>();
                }
                try
                {
                    string payload = request.downloadHandler.text?.Trim();
                    if (string.IsNullOrEmpty(payload)) return Array.Empty<ConversationSummary>();
                    // JsonUtility cannot parse a top-level array, so a bare
                    // [{"npc_id":3,"turn_count":5}] is wrapped as {"conversations":[...]} to fit
                    // ConversationSummariesResponse; an object body is parsed unchanged.
                    if (payload.StartsWith("[", StringComparison.Ordinal))
                        payload = "{\"conversations\":" + payload + "}";
                    ConversationSummariesResponse response = JsonUtility.FromJson<ConversationSummariesResponse>(payload);
                    return response?.conversations ?? Array.Empty<ConversationSummary>();
                }
                catch (Exception ex)
                {
                    SetError($"Could not read conversation summaries: {ex.Message}");
                    return Array.Empty<ConversationSummary>();
                }
            }
        }

        /// <summary>
        /// All three out values are assigned before any check, so every return path leaves them
        /// set. The checks run as manager, then URL, then session and player, and the first failure
        /// chooses the error text.
        /// </summary>
        private static bool TryGetApiContext(
            out string baseUrl,
            out string sessionId,
            out string playerId,
            out string error)
        {
            GameManager gm = GameManager.Instance;
            baseUrl = gm?.ApiBaseUrl;
            sessionId = gm?.SessionId;
            playerId = gm?.PlayerId;
            if (gm == null)
            {
                error = "Game manager is not available.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                error = "Dialogue API URL is not configured.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(sessionId) || string.IsNullOrWhiteSpace(playerId))
            {
                error = "The game session is not ready yet.";
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Builds the reply returned on every SendMessage failure: text "...", turn -1 and
        /// RequestSucceeded false, with Error matching LastError.
        /// </summary>
        private DialogueResponse FailedDialogue(string error)
        {
            SetError(error);
            return new DialogueResponse
            {
                npc_response = "...",
                conversation_turn = -1,
                RequestSucceeded = false,
                Error = error
            };
        }

        /// <summary>
        /// messages is an empty array here as well, so GetHistory results never carry a null array.
        /// </summary>
        private ConversationHistoryResponse FailedHistory(string error)
        {
            SetError(error);
            return new ConversationHistoryResponse
            {
                messages = Array.Empty<ConversationMessageDto>(),
                RequestSucceeded = false,
                ConversationFound = false,
                Error = error
            };
        }

        private void SetError(string error)
        {
            LastError = error;
            Debug.LogWarning($"[DialogueClient] {error}");
        }

        /// <summary>
        /// Null is turned into an empty string before URL-escaping.
        /// </summary>
        private static string Escape(string value)
            => UnityWebRequest.EscapeURL(value ?? string.Empty);
    }

    /// <summary>
    /// JSON payload sent to POST /sessions/{session}/npcs/{npc}/dialogue.
    /// </summary>
    [Serializable]
    public class DialogueRequest
    {
        public string player_id;
        public string message;
        public InterviewPosition interview_position;
    }

    /// <summary>
    /// The pivot is one unit above the capsule base, so the reported position
    /// is taken at the character's feet rather than at the pivot's height.
    /// </summary>
    [Serializable]
    public class InterviewPosition
    {
        public float x;
        public float y;
        public float z;

        public InterviewPosition(Vector3 actorPosition)
        {
            x = actorPosition.x;
            // Example: an actor at (2, 1, -3) is sent as (2, 0, -3).
            y = actorPosition.y - 1f;
            z = actorPosition.z;
        }
    }

    [Serializable]
    public class DialogueResponse
    {
        public string npc_response;
        public int message_id;
        public int conversation_turn;
        public EvidencePayload[] evidence;
        /// <summary>
        /// These two fields are ignored by JsonUtility and set only by DialogueClient.
        /// </summary>
        [NonSerialized] public bool RequestSucceeded;
        [NonSerialized] public string Error;
    }

    [Serializable]
    public class EvidencePayload
    {
        public string key;
        public string name;
        public string description;
        public string source;
    }

    [Serializable]
    public class ConversationMessageDto
    {
        public int id;
        public string role;
        public string content;
        public string created_at;
    }

    [Serializable]
    public class ConversationHistoryResponse
    {
        public int turn_count;
        public ConversationMessageDto[] messages;
        [NonSerialized] public bool RequestSucceeded;
        [NonSerialized] public bool ConversationFound;
        [NonSerialized] public string Error;
    }

    [Serializable]
    public class ConversationSummary
    {
        public int npc_id;
        public int turn_count;
        public string updated_at;
    }

    /// <summary>
    /// The single field's name matches the key that GetConversationSummaries wraps around a bare
    /// array.
    /// </summary>
    [Serializable]
    public class ConversationSummariesResponse
    {
        public ConversationSummary[] conversations;
    }
}
