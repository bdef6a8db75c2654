/*
 * Checks single game rules in isolation, with no server: episode key lookup, release updates,
 * investigation puzzles, deck visibility, the conversation journal, cast dress, profile validation
 * and the evidence inventory. Most tests call static methods with inline data and compare the
 * result. Classes that touch static stores (ConversationJournal, EvidenceInventory) call
 * FreshEngine.Boot in their constructors. xUnit builds a new instance for each test, so each test
 * there starts from a reset engine and an empty inventory. FreshEngine.BootGame is for tests that
 * need the game's own scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MurderMystery.Core;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace MurderMystery.Tests
{
    /// <summary>Puts the engine and the game's static state back to a fresh start, then boots a scene.</summary>
    static class FreshEngine
    {
        /// <summary>
        /// With no loadScene, an empty scene is booted.
        /// </summary>
        public static void Boot(Action loadScene = null)
        {
            Engine.Reset();
            InputHost.Reset();
            EvidenceInventory.Clear();
            // Each boot gets its own new temp folder, so nothing saved by another test is seen.
            Engine.Settings.PersistentDataPath = Directory.CreateTempSubdirectory("rules-tests-").FullName;
            Engine.Boot(loadScene ?? (() => { }));
        }

        /// <summary>The game's own scene: one object holding PrototypeSceneBuilder, which builds the yacht.</summary>
        public static PrototypeSceneBuilder BootGame()
        {
            PrototypeSceneBuilder builder = null;
            // The builder reference is captured inside the scene callback, then one frame runs
            // before it is returned.
            Boot(() => builder = new GameObject("PrototypeSceneBuilder").AddComponent<PrototypeSceneBuilder>());
            Engine.Step();
            return builder;
        }

        /// <summary>A local refusal answers at once, without a request to the server.</summary>
        public static string Answer(Task<string> reply)
        {
            // A reply still waiting on a request fails here instead of blocking on Result.
            Assert.True(reply.IsCompleted);
            return reply.Result;
        }

        /// <summary>
        /// Finds objects of the type including inactive ones, in no particular order.
        /// </summary>
        public static T[] All<T>() where T : UnityEngine.Object =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
    }

    public class EpisodeEnvironmentRegistryRules
    {
        [Theory]
        [InlineData(" The-Glass Tomb ", "desert_excavation", true)]
        [InlineData("   ", "yacht", false)]
        [InlineData("atlantis", "yacht", false)]
        public void KeysFoldCaseHyphensAndSpacesAndUnknownFallsBackToTheYacht(string key, string expected, bool known)
        {
            // TryResolve tells whether the key is known, while Resolve always returns an episode.
            // The padded, mixed-case, hyphenated key still finds desert_excavation; blank or
            // unknown keys fall back to the yacht.
            Assert.Equal(known, EpisodeEnvironmentRegistry.TryResolve(key, out _));
            Assert.Equal(expected, EpisodeEnvironmentRegistry.Resolve(key).Key);
        }

        /// <summary>
        /// Every alias and every key must resolve to the very definition that lists it.
        /// </summary>
        [Fact]
        public void EveryKeyAndAliasResolvesToItsOwnEpisode()
        {
            // An alias repeating another episode's key or alias would silently repoint it.
            foreach (var definition in EpisodeEnvironmentRegistry.All)
                foreach (var name in definition.Aliases.Append(definition.Key))
                    Assert.Same(definition, EpisodeEnvironmentRegistry.Resolve(name));
        }
    }

    public class ReleaseUpdateRules
    {
        [Theory]
        [InlineData(RuntimePlatform.OSXPlayer, "https://game.example/api/v1", 7, true)]
        [InlineData(RuntimePlatform.WindowsPlayer, "https://game.example/api/v1", 7, false)]
        [InlineData(RuntimePlatform.OSXPlayer, "https://game.example/api/v1", 0, false)]
        [InlineData(RuntimePlatform.OSXPlayer, "http://127.0.0.1:3999/api/v1", 7, false)]
        public void OnlyAReleaseMacBuildOnTheReleaseApiUpdates(RuntimePlatform platform, string api, int build, bool supported)
        {
            // Only the first row is supported: OSX, the https release API and a non-zero build; a
            // Windows build, build 0 or a loopback API each turn it off.
            Assert.Equal(supported, ReleaseUpdate.IsSupported(platform, api, build));
        }
    }

    public class InvestigationStateRules
    {
        /// <summary>
        /// Builds a puzzle definition; the order defaults to the identity 0..n-1, the steps default
        /// to 12 and probe_target is 1.
        /// </summary>
        static InvestigationDefinition Puzzle(string kind, int[] initial, int[] target, int[] order = null, int steps = 12) => new InvestigationDefinition
        {
            id = "test_" + kind, kind = kind, initial = initial, target = target, steps = steps, probe_target = 1,
            initial_order = order ?? Enumerable.Range(0, initial.Length).ToArray()
        };

        [Fact]
        public void RingsTurnWrappingBothWaysOnlyBetweenPreparingAndExamining()
        {
            var ready = new InvestigationState(Puzzle("rings", new[] { 3 }, new[] { 3 }));
            // Even a puzzle whose values already equal its target cannot be examined before
            // Prepare.
            Assert.False(ready.Examine());
            var state = new InvestigationState(Puzzle("rings", new[] { 0, 11 }, new[] { 11, 0 }));
            // A turn before Prepare is ignored.
            state.Turn(0, -1);
            Assert.Equal(new[] { 0, 11 }, state.Values);

            Assert.True(state.Prepare());
            // Prepare succeeds only once.
            Assert.False(state.Prepare());
            // With 12 steps, ring 0 turned down wraps from 0 to 11 and ring 1 turned up wraps from
            // 11 to 0. Ring 2 does not exist, and swapping and selecting change nothing on rings.
            state.Turn(0, -1);
            state.Turn(1, 1);
            state.Turn(2, 1);
            state.Swap(0, 1);
            state.Select(0);
            Assert.Equal(new[] { 11, 0 }, state.Values);
            Assert.Equal(-1, state.Selected);

            // A correct Examine solves the puzzle and locks it: later turns are ignored and
            // Examine answers false.
            Assert.True(state.Examine());
            Assert.True(state.Solved);
            state.Turn(0, 1);
            Assert.Equal(new[] { 11, 0 }, state.Values);
            Assert.False(state.Examine());
        }

        [Fact]
        public void SequenceStripsSwapByTappingTwoSlotsAndDoNotTurn()
        {
            var state = new InvestigationState(Puzzle("sequence", new[] { 2, 0, 1 }, new[] { 0, 1, 2 }, steps: 3));
            state.Prepare();
            // Sequence strips ignore turns.
            state.Turn(0, 1);
            Assert.Equal(new[] { 2, 0, 1 }, state.Values);

            // Tapping the same slot twice clears the selection.
            state.Select(1);
            state.Select(1);
            Assert.Equal(-1, state.Selected);
            // Tapping slot 0 then slot 1 swaps them, so [2,0,1] becomes [0,2,1], and the selection
            // clears.
            state.Select(0);
            state.Select(1);
            Assert.Equal(new[] { 0, 2, 1 }, state.Values);
            Assert.Equal(-1, state.Selected);
            Assert.False(state.Examine());
            // Swapping slots 1 and 2 gives [0,1,2], the target.
            state.Swap(1, 2);
            Assert.True(state.Examine());
        }

        [Fact]
        public void TilesSwapPlacesNotTurnsAndSolveOnlyInOrder()
        {
            var state = new InvestigationState(Puzzle("tiles", new[] { 1, 0 }, new[] { 0, 0 }, new[] { 1, 0 }, steps: 4));
            state.Prepare();
            // The turn leaves the values at [0,0], equal to the target, yet the puzzle is not
            // solved while the order is still [1,0].
            state.Turn(0, -1);
            Assert.False(state.ArrangementSolved);
            // A swap exchanges the places, so the order becomes [0,1] and the puzzle can now be
            // examined.
            state.Swap(0, 1);
            Assert.Equal(new[] { 0, 0 }, state.Values);
            Assert.Equal(new[] { 0, 1 }, state.Order);
            Assert.True(state.Examine());
        }
    }

    public class DeckSurfaceVisibilityRules
    {
        /// <summary>
        /// The deck slab spans y 13.75 to 14.25 and x and z from -5 to 5.
        /// </summary>
        static readonly Bounds Deck = new Bounds(new Vector3(0, 14, 0), new Vector3(10, .5f, 10));

        /// <summary>
        /// Covered only in the first row. An eye at 14.3 is barely above the deck's top, a target
        /// at y 13.5 reaches into the slab, and a target at x 20 lies beyond its edge.
        /// </summary>
        [Theory]
        [InlineData(20f, 2f, 0f, true)]
        [InlineData(14.3f, 2f, 0f, false)]
        [InlineData(20f, 13.5f, 0f, false)]
        [InlineData(20f, 2f, 20f, false)]
        public void OnlySurfacesWhollyUnderTheDeckSeenFromAboveAreCovered(float eyeY, float targetY, float targetX, bool covered)
        {
            var target = new Bounds(new Vector3(targetX, targetY, 0), Vector3.one);
            Assert.Equal(covered, DeckSurfaceVisibility.IsCovered(new Vector3(0, eyeY, 0), .3f, target, Deck));
        }
    }

    public class ConversationJournalRules
    {
        /// <summary>
        /// Each test gets a freshly booted engine.
        /// </summary>
        public ConversationJournalRules() => FreshEngine.Boot();

        [Fact]
        public void ASessionKeepsItsLogAndAnotherSessionDropsIt()
        {
            int changes = 0;
            ConversationJournal.OnChanged += () => changes++;
            // Opening the first session does not count as a change.
            ConversationJournal.EnsureSession("s1", "p1");
            Assert.Equal(0, changes);
            ConversationJournal.RecordTurn(1, 10, "Wanda", "Where were you?", "Below deck.");
            // Repeating the same session and player keeps the recorded turn.
            ConversationJournal.EnsureSession("s1", "p1");
            Assert.Equal(1, ConversationJournal.InterviewedCount);

            // A different player in the same session drops the log; the two changes are the
            // recorded turn and the drop.
            ConversationJournal.EnsureSession("s1", "p2");
            Assert.Empty(ConversationJournal.Entries);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void TurnsNeedBothLinesAndReportedCountsNeverLowerTheTally()
        {
            ConversationJournal.EnsureSession("s", "p");
            // A turn with a blank reply is not recorded at all.
            ConversationJournal.RecordTurn(1, 10, "Wanda", "Hello?", " ");
            Assert.False(ConversationJournal.TryGet(1, out _));

            // Later reported counts of 2 and the summary's 3 must not pull the tally below what it
            // already holds. It ends at 6, and the message count is two lines for each of the
            // three turns.
            ConversationJournal.RecordTurn(1, 10, "Wanda", "Hello?", "Good evening.", reportedTurnCount: 5);
            ConversationJournal.RecordTurn(1, 10, "Wanda", "And then?", "Nothing.", reportedTurnCount: 2);
            ConversationJournal.RecordTurn(1, 10, "Wanda", "Really?", "Really.");
            ConversationJournal.ApplySummary(1, 10, 3);
            ConversationJournal.TryGet(1, out var state);
            Assert.Equal(6, state.TurnCount);
            Assert.Equal(6, state.MessageCount);
        }

        [Fact]
        public void ServerHistoryReplacesTheLogOnlyWhenFoundAndKeepsKnownRoles()
        {
            ConversationJournal.EnsureSession("s", "p");
            ConversationJournal.RecordTurn(1, 10, "Wanda", "Hello?", "Good evening.");
            // A successful request that found no conversation leaves the local log's two messages
            // as they are.
            ConversationJournal.ReplaceFromServer(1, 10, new ConversationHistoryResponse { RequestSucceeded = true, ConversationFound = false });
            ConversationJournal.TryGet(1, out var state);
            Assert.Equal(2, state.MessageCount);

            // When found, the server log replaces the local one. Roles are read without regard to
            // case ("USER" becomes player), the system line and the blank reply are dropped, and
            // turn_count 0 is taken as given.
            ConversationJournal.ReplaceFromServer(1, 10, new ConversationHistoryResponse
            {
                RequestSucceeded = true, ConversationFound = true, turn_count = 0,
                messages = new[]
                {
                    new ConversationMessageDto { role = "USER", content = "Who are you?" },
                    new ConversationMessageDto { role = "system", content = "hidden prompt" },
                    new ConversationMessageDto { role = "assistant", content = "  " },
                    new ConversationMessageDto { role = "assistant", content = "The purser.", id = 4 },
                }
            });
            Assert.Equal(new[] { "player", "npc" }, state.Messages.Select(m => m.Role));
            Assert.Equal(0, state.TurnCount);
            Assert.True(state.HasTalked);
        }
    }

    public class CastWardrobeRules
    {
        [Fact]
        public void FixedDressOverridesTheHashAndChefsGoBareHeaded()
        {
            // The "NPC_" prefix is ignored, and the role decides fixed dress: the captain gets
            // (2,1,1), while the chef keeps the same colour and silhouette but no hat.
            var captain = CastWardrobe.ForCharacter("NPC_Aurelia Voss", "Captain");
            var chef = CastWardrobe.ForCharacter("Aurelia Voss", "Head Chef");
            Assert.Equal((2, 1, 1), (captain.HatIndex, captain.HatColorIndex, captain.SilhouetteIndex));
            Assert.Equal((0, 1, 1), (chef.HatIndex, chef.HatColorIndex, chef.SilhouetteIndex));
        }

        [Fact]
        public void SceneAndDisplayNamesDressAlikeWithinTheOptionTables()
        {
            // Across 200 guest names, the scene and display forms must give the same hat, and the
            // indices must stay inside the profile's option tables.
            for (int i = 0; i < 200; i++)
            {
                var byScene = CastWardrobe.ForCharacter("NPC_Guest " + i, "Guest");
                var byName = CastWardrobe.ForCharacter("Guest " + i, "Guest");
                Assert.Equal((byName.HatIndex, byName.HatColorIndex), (byScene.HatIndex, byScene.HatColorIndex));
                Assert.InRange(byName.HatIndex, 0, PlayerCharacterProfile.HatNames.Length - 1);
                Assert.InRange(byName.HatColorIndex, 0, PlayerCharacterProfile.HatColorNames.Length - 1);
            }
        }
    }

    public class PlayerCharacterProfileRules
    {
        [Theory]
        [InlineData(99, 1, 5, 5, 3, 5)]
        [InlineData(-4, 0, 0, 0, 0, 0)]
        public void ValidateClampsEveryIndexIntoItsTable(int raw, int silhouette, int hat, int table6, int body, int style)
        {
            // Every index starts at the same raw value, so each clamp can be checked against its
            // own table.
            var profile = new PlayerCharacterProfile
            {
                SilhouetteIndex = raw, HatIndex = raw, HatColorIndex = raw, OutfitIndex = raw, TrouserIndex = raw,
                BodyTypeIndex = raw, FaceIndex = raw, HairStyleIndex = raw, HairColorIndex = raw, SkinToneIndex = raw,
                AccessoryIndex = raw, JacketStyleIndex = raw
            };
            profile.Validate();
            // 99 clamps to each table's top index the test expects and -4 clamps to 0.
            Assert.Equal((silhouette, hat, body), (profile.SilhouetteIndex, profile.HatIndex, profile.BodyTypeIndex));
            Assert.All(new[] { profile.HatColorIndex, profile.OutfitIndex, profile.TrouserIndex, profile.HairColorIndex, profile.SkinToneIndex }, i => Assert.Equal(table6, i));
            Assert.All(new[] { profile.FaceIndex, profile.HairStyleIndex, profile.AccessoryIndex, profile.JacketStyleIndex }, i => Assert.Equal(style, i));
        }

        [Theory]
        [InlineData(null, "")]
        [InlineData("  Ada \t\n Lovelace ", "Ada Lovelace")]
        [InlineData("Detective Inspector Ada Lovelace", "Detective Inspector Ada")]
        public void DisplayNamesAreFoldedAndCut(string raw, string expected)
        {
            // Null gives an empty name, and whitespace runs fold to single spaces with the ends
            // trimmed. The long name is cut to "Detective Inspector Ada", with no trailing space.
            Assert.Equal(expected, PlayerCharacterProfile.NormalizeDisplayName(raw));
        }
    }

    public class EvidenceInventoryRules
    {
        /// <summary>
        /// Each test starts with an empty inventory.
        /// </summary>
        public EvidenceInventoryRules() => FreshEngine.Boot();

        [Fact]
        public void EachKeyIsHeldAndAnnouncedOnce()
        {
            var announced = new List<string>();
            Action<EvidenceEntry> listener = e => announced.Add(e.Name);
            // The event is static, so the listener is removed in finally to keep it from hearing
            // other tests' additions.
            EvidenceInventory.OnAdded += listener;
            try
            {
                EvidenceInventory.Add(new EvidenceEntry { Key = "stained_jacket", Name = "Stained jacket" });
                // A repeated key is neither held nor announced again; the first name stays.
                EvidenceInventory.Add(new EvidenceEntry { Key = "stained_jacket", Name = "Replayed jacket" });
                // An empty key is neither held nor announced.
                EvidenceInventory.Add(new EvidenceEntry { Key = "", Name = "Nameless" });
                Assert.Equal(new[] { "Stained jacket" }, announced);
                Assert.Equal(new[] { "Stained jacket" }, EvidenceInventory.Entries.Select(e => e.Name));
            }
            finally { EvidenceInventory.OnAdded -= listener; }
        }
    }
}
