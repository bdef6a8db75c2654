/*
 * Holds one recovered evidence item's key, display name, description and source for the inventory.
 */
using System;

namespace MurderMystery.Mystery
{
    /// <summary>Recovered in-world evidence.</summary>
    [Serializable]
    public struct EvidenceEntry
    {
        public string Key;
        public string Name;
        public string Description;
        public string Source;
    }
}
