using System;
using System.Collections.Generic;

namespace MurderMystery.Mystery
{
    /// <summary>The case notes: evidence recovered during the current session.</summary>
    public static class EvidenceInventory
    {
        static readonly List<EvidenceEntry> _entries = new List<EvidenceEntry>();

        /// <summary>Raised once for each newly recorded entry.</summary>
        public static event Action<EvidenceEntry> OnAdded;

        public static IReadOnlyList<EvidenceEntry> Entries => _entries;
        public static int Count => _entries.Count;

        /// <summary>
        /// Records an entry and returns true, or false when it has no key or the key is held. Each
        /// key is held once, so evidence granted again (by a replayed story event or a retried
        /// request) neither duplicates the note nor raises OnAdded again.
        /// </summary>
        public static bool Add(EvidenceEntry entry)
        {
            if (string.IsNullOrEmpty(entry.Key)) return false;
            foreach (var held in _entries)
                if (held.Key == entry.Key) return false;
            _entries.Add(entry);
            OnAdded?.Invoke(entry);
            return true;
        }

        public static void Clear() => _entries.Clear();
    }
}
