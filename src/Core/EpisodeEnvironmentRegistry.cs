/*
 * Maps scenario keys and their aliases to one of six fixed episode definitions, each carrying an
 * episode number, display name and arrival message. A static array lists the definitions in
 * episode order, and a case-insensitive dictionary built from it is the lookup behind both resolve
 * methods. Every key and alias, and every incoming query, passes through the same normalization,
 * so spacing, hyphens and letter case in a payload do not affect the match.
 */
using System;
using System.Collections.Generic;

namespace MurderMystery.Core
{
    /// <summary>
    /// Runtime bridge between server scenario payloads and local episode settings. Keep this as
    /// the single place that translates durable scenario keys into display names and travel
    /// copy; individual episode controllers should not hard-code one another.
    /// </summary>
    public static class EpisodeEnvironmentRegistry
    {
        public const string Yacht = "yacht";
        public const string AlpineObservatory = "alpine_observatory";
        public const string ArtDecoTheatre = "art_deco_theatre";
        public const string DesertExcavation = "desert_excavation";
        public const string SleeperTrain = "sleeper_train";
        public const string VenetianPalazzo = "venetian_palazzo";

        /// <summary>
        /// Immutable record for one episode; Key is the canonical value, and Aliases are extra
        /// spellings that resolve to the same record.
        /// </summary>
        public sealed class Definition
        {
            public Definition(
                int episodeNumber,
                string key,
                string displayName,
                string arrivalMessage,
                params string[] aliases)
            {
                EpisodeNumber = episodeNumber;
                Key = key;
                DisplayName = displayName;
                ArrivalMessage = arrivalMessage;
                // Passing an explicit null for the params array yields null here, so it is
                // replaced with an empty array to keep the lookup loop from throwing.
                Aliases = aliases ?? Array.Empty<string>();
            }

            public int EpisodeNumber { get; }
            public string Key { get; }
            public string DisplayName { get; }
            public string ArrivalMessage { get; }
            public IReadOnlyList<string> Aliases { get; }
        }

        /// <summary>
        /// The order here sets the fallback, since Resolve returns element 0 (the yacht) for any
        /// key it cannot match.
        /// </summary>
        private static readonly Definition[] Definitions =
        {
            new(1, Yacht, "The Aurelia", "Preparing the Aurelia and sealing the exits...",
                "aurelia", "superyacht", "death_on_the_aurelia", "episode_1"),
            new(2, AlpineObservatory, "Caelum Alpine Observatory",
                "Opening the observatory and securing the mountain road...",
                "observatory", "alpine", "caelum", "whiteout_at_caelum", "episode_2"),
            new(3, ArtDecoTheatre, "The Lyric", "Raising the house lights and locking the stage doors...",
                "theatre", "theater", "art_deco_theater", "the_last_curtain", "episode_3"),
            new(4, DesertExcavation, "The Qasr Ilyun Excavation",
                "Lighting the excavation and posting guards at the dig...",
                "excavation", "desert", "archaeological_dig", "the_glass_tomb", "episode_4"),
            new(5, SleeperTrain, "The Nachtstern Express",
                "Checking the passenger cars before the train departs...",
                "train", "luxury_train", "midnight_line", "episode_5"),
            new(6, VenetianPalazzo, "Bellandi Palazzo", "Closing the palazzo gates as the auction begins...",
                "palazzo", "venice", "venetian_auction", "blackglass_auction", "episode_6")
        };

        /// <summary>
        /// Static initializers run in textual order, so Definitions must stay declared above this
        /// field or BuildLookup would iterate a null array.
        /// </summary>
        private static readonly Dictionary<string, Definition> Lookup = BuildLookup();

        /// <summary>
        /// Exposes the backing array typed as a read-only list, in episode order.
        /// </summary>
        public static IReadOnlyList<Definition> All => Definitions;

        /// <summary>
        /// Never returns null: null, blank or unknown keys fall back to the first definition.
        /// Example: "Alpine Observatory" normalizes to "alpine_observatory" and returns episode 2;
        /// "moon_base" returns the Aurelia.
        /// </summary>
        public static Definition Resolve(string key)
        {
            return TryResolve(key, out var definition) ? definition : Definitions[0];
        }

        public static bool TryResolve(string key, out Definition definition)
        {
            return Lookup.TryGetValue(Normalize(key), out definition);
        }

        private static Dictionary<string, Definition> BuildLookup()
        {
            // Stored keys are already lowercased, so the ignore-case comparer only matters for
            // keys added without Normalize.
            var result = new Dictionary<string, Definition>(StringComparer.OrdinalIgnoreCase);
            foreach (var definition in Definitions)
            {
                // Indexer assignment rather than Add means a spelling repeated across definitions
                // would silently resolve to the later one instead of throwing.
                result[Normalize(definition.Key)] = definition;
                foreach (var alias in definition.Aliases)
                    result[Normalize(alias)] = definition;
            }

            return result;
        }

        private static string Normalize(string value)
        {
            // Null or blank input becomes the empty string, which matches no stored entry because
            // every key and alias is non-blank.
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            // Example: " Art-Deco Theatre " becomes "art_deco_theatre". Each space maps to one
            // underscore, so "Art  Deco" gives "art__deco" and does not match.
            return value.Trim().ToLowerInvariant().Replace('-', '_').Replace(' ', '_');
        }
    }
}
