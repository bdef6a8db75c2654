/*
 * Keeps an in-memory record of conversations for each NPC, keyed by a local NPC id and scoped to
 * one session and player pair. EnsureSession discards every record when either id changes.
 * GetOrCreate makes a record on first use, and ApplySummary, ReplaceFromServer and RecordTurn then
 * update it, raising OnChanged when something changed. ReplaceFromServer overwrites local messages
 * with a server history, mapping its role names onto "player" and "npc".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.NPC
{
    [Serializable]
    public class ConversationState
    {
        public int NpcId;
        public int ServerNpcId;
        public string NpcName;
        public bool HasTalked;
        public int TurnCount;
        public List<ConversationEntry> Messages = new List<ConversationEntry>();
        /// <summary>
        /// Null-safe: yields 0 even if Messages has been set to null.
        /// </summary>
        public int MessageCount => Messages?.Count ?? 0;
    }

    [Serializable]
    public class ConversationEntry
    {
        public int MessageId;
        public string Role;
        public string Content;
        public string Timestamp;

        public ConversationEntry()
        {
        }

        public ConversationEntry(string role, string content, string timestamp = null, int messageId = 0)
        {
            MessageId = messageId;
            Role = role;
            Content = content;
            // A null or blank timestamp is replaced by the current UTC time in round-trip "O"
            // format; any other text is kept as given, unvalidated.
            Timestamp = string.IsNullOrWhiteSpace(timestamp)
                ? DateTimeOffset.UtcNow.ToString("O")
                : timestamp;
        }

        /// <summary>
        /// Parses with the current culture; returns false for null or unparsable text.
        /// </summary>
        public bool TryGetTimestamp(out DateTimeOffset timestamp)
            => DateTimeOffset.TryParse(Timestamp, out timestamp);
    }

    public static class ConversationJournal
    {
        /// <summary>
        /// Keyed by the local NPC id, not ServerNpcId.
        /// </summary>
        private static readonly Dictionary<int, ConversationState> StatesByNpc = new Dictionary<int, ConversationState>();
        private static string _sessionId = string.Empty;
        private static string _playerId = string.Empty;
        /// <summary>
        /// Needed because the ids start empty: without it, a first EnsureSession(null) would match
        /// the empty defaults and return early.
        /// </summary>
        private static bool _sessionInitialized;

        public static event Action OnChanged;

        public static string SessionId => _sessionId;
        public static string PlayerId => _playerId;
        public static IEnumerable<ConversationState> Entries => StatesByNpc.Values;
        /// <summary>
        /// Recomputed on every read by counting the records whose HasTalked is set.
        /// </summary>
        public static int InterviewedCount
        {
            get
            {
                int count = 0;
                foreach (var state in StatesByNpc.Values)
                    if (state.HasTalked)
                        count++;
                return count;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            StatesByNpc.Clear();
            _sessionId = string.Empty;
            _playerId = string.Empty;
            _sessionInitialized = false;
            OnChanged = null;
        }

        public static void EnsureSession(string sessionId, string playerId = null)
        {
            string normalizedSessionId = sessionId ?? string.Empty;
            string normalizedPlayerId = playerId ?? string.Empty;

            // Ordinal comparison, so ids differing only in case count as a new session and wipe
            // the journal.
            if (_sessionInitialized
                && string.Equals(_sessionId, normalizedSessionId, StringComparison.Ordinal)
                && string.Equals(_playerId, normalizedPlayerId, StringComparison.Ordinal))
            {
                return;
            }

            bool hadData = StatesByNpc.Count > 0;
            StatesByNpc.Clear();
            _sessionId = normalizedSessionId;
            _playerId = normalizedPlayerId;
            _sessionInitialized = true;
            // Subscribers are told only when records were actually discarded; moving from an empty
            // journal raises nothing.
            if (hadData) OnChanged?.Invoke();
        }

        public static bool TryGet(int localNpcId, out ConversationState state)
            => StatesByNpc.TryGetValue(localNpcId, out state);

        /// <summary>
        /// Creation raises no OnChanged. On an existing record, ServerNpcId is overwritten only by
        /// a positive value and NpcName only by non-blank text, so callers passing the defaults 0
        /// and null never erase known values.
        /// </summary>
        public static ConversationState GetOrCreate(int localNpcId, int serverNpcId = 0, string npcName = null)
        {
            if (!StatesByNpc.TryGetValue(localNpcId, out var state))
            {
                state = new ConversationState
                {
                    NpcId = localNpcId,
                    ServerNpcId = serverNpcId,
                    NpcName = npcName
                };
                StatesByNpc.Add(localNpcId, state);
            }
            else
            {
                if (serverNpcId > 0) state.ServerNpcId = serverNpcId;
                if (!string.IsNullOrWhiteSpace(npcName)) state.NpcName = npcName;
            }

            return state;
        }

        /// <summary>
        /// TurnCount only grows here: a summary of 3 after a local count of 5 leaves 5. Negative
        /// counts clamp to 0, and HasTalked is set but never cleared.
        /// </summary>
        public static void ApplySummary(int localNpcId, int serverNpcId, int turnCount)
        {
            var state = GetOrCreate(localNpcId, serverNpcId);
            int normalizedTurns = Math.Max(0, turnCount);
            bool changed = false;

            if (normalizedTurns > state.TurnCount)
            {
                state.TurnCount = normalizedTurns;
                changed = true;
            }

            if (normalizedTurns > 0 && !state.HasTalked)
            {
                state.HasTalked = true;
                changed = true;
            }

            if (changed) OnChanged?.Invoke();
        }

        public static void ReplaceFromServer(int localNpcId, int serverNpcId, ConversationHistoryResponse history)
        {
            // Returns without touching the record when history is null or either flag is false.
            if (history == null || !history.RequestSucceeded || !history.ConversationFound)
                return;

            var state = GetOrCreate(localNpcId, serverNpcId);
            // Local messages are dropped before the rebuild. Entries that are null, have blank
            // content or carry an unknown role are skipped.
            state.Messages.Clear();
            if (history.messages != null)
            {
                foreach (var message in history.messages)
                {
                    if (message == null || string.IsNullOrWhiteSpace(message.content)) continue;
                    string role = NormalizeRole(message.role);
                    if (role == null) continue;
                    state.Messages.Add(new ConversationEntry(role, message.content, message.created_at, message.id));
                }
            }

            // Unlike ApplySummary, this can lower TurnCount. HasTalked is recomputed, so
            // turn_count 0 with two kept messages still gives true.
            state.TurnCount = Math.Max(0, history.turn_count);
            state.HasTalked = state.TurnCount > 0 || state.Messages.Count > 0;
            OnChanged?.Invoke();
        }

        /// <summary>
        /// Nothing is recorded unless both messages are non-blank. Both entries share one
        /// timestamp, and messageId goes only on the npc entry; the player entry gets 0.
        /// </summary>
        public static void RecordTurn(int localNpcId, int serverNpcId, string npcName,
            string playerMessage, string npcMessage, int reportedTurnCount = -1, int messageId = 0)
        {
            if (string.IsNullOrWhiteSpace(playerMessage) || string.IsNullOrWhiteSpace(npcMessage))
                return;

            var state = GetOrCreate(localNpcId, serverNpcId, npcName);
            string timestamp = DateTimeOffset.UtcNow.ToString("O");
            state.Messages.Add(new ConversationEntry("player", playerMessage, timestamp));
            state.Messages.Add(new ConversationEntry("npc", npcMessage, timestamp, messageId));
            state.HasTalked = true;
            // With the default -1 the count increments (4 becomes 5); a reported value of 0 or
            // more is merged with max, so it never lowers the count.
            state.TurnCount = reportedTurnCount >= 0
                ? Math.Max(state.TurnCount, reportedTurnCount)
                : state.TurnCount + 1;

            OnChanged?.Invoke();
        }

        /// <summary>
        /// Case-insensitive: "User" maps to "player" and "Assistant" to "npc". Any other value,
        /// null included, returns null, and the caller drops that message.
        /// </summary>
        private static string NormalizeRole(string role)
        {
            if (string.Equals(role, "player", StringComparison.OrdinalIgnoreCase)
                || string.Equals(role, "user", StringComparison.OrdinalIgnoreCase))
            {
                return "player";
            }
            if (string.Equals(role, "npc", StringComparison.OrdinalIgnoreCase)
                || string.Equals(role, "assistant", StringComparison.OrdinalIgnoreCase))
            {
                return "npc";
            }
            return null;
        }
    }
}
