/*
 * Tests world objects by booting a test engine and checking their player-facing answers and state.
 * The first class builds a cabinet compartment, a gated clue and a sliding passage by hand. The
 * other classes boot the full game to work the laundry machine puzzle, venue rebuilding, evidence
 * recovery and session changes. Between actions each test advances simulated time with
 * Engine.Step, RunFor or RunUntil, so motion and rebuilds finish before the next assertion.
 * Answers are compared as exact strings, so any change to the game's wording fails these tests.
 */
using System.Linq;
using MurderMystery.Core;
using MurderMystery.Mystery;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace MurderMystery.Tests
{
    public class EnvironmentInteractableRules
    {
        [Fact]
        public void CompartmentsRefuseWhileShutMovingOrBlockedAndPassagesStayOpen()
        {
            // Boot rather than BootGame, so no game scene is loaded and every object below is
            // built by hand.
            FreshEngine.Boot();
            var cabinet = new GameObject("Cabinet").transform;
            var door = new GameObject("Door").transform;
            // The socket placed on this child door is tied to the compartment, and the clue is
            // gated by that socket, so the clue follows the compartment's open state.
            door.SetParent(cabinet, false);
            var compartment = cabinet.gameObject.AddComponent<EnvironmentInteractable>();
            compartment.Configure("test/cabinet", "cabinet", "A drawer of letters.", cabinet, cabinet, door, new Vector3(1, 0, 0));
            var socket = door.gameObject.AddComponent<EnvironmentContentSocket>();
            socket.Configure("test/cabinet/evidence", EnvironmentContentSocket.ContentKind.Evidence, compartment);
            var clue = new GameObject("Clue").AddComponent<EnvironmentInteractable>();
            clue.Configure("test/clue", "letter", "A letter in a careful hand.", clue.transform, clue.transform);
            clue.SetAccessGate(socket);
            var passage = new GameObject("Passage").AddComponent<EnvironmentInteractable>();
            passage.Configure("test/passage", "screen", "A hidden study.", passage.transform, passage.transform,
                new GameObject("Screen").transform, new Vector3(2, 0, 0), "Slide", new GameObject("Inside").transform);
            var detective = new GameObject("Detective").transform;
            // Five units back from the cabinet; the later move to (0.5, 0, -1) is what makes
            // closing refuse.
            detective.position = new Vector3(0, 0, -5);

            Assert.Equal("Open the compartment first.", clue.Activate(detective));
            Assert.Equal("A drawer of letters.", compartment.Activate(detective));
            // A second activation while the compartment is still opening is refused rather than
            // reversing it.
            Assert.Equal("The mechanism is moving.", compartment.Activate(detective));
            // The clue stays gated while the compartment is moving, so the gate needs the
            // compartment fully open, not just started.
            Assert.Equal("Open the compartment first.", clue.Activate(detective));
            passage.Activate(detective);
            // One second of simulated time lets both the compartment and the passage finish
            // moving.
            Engine.RunFor(1f);

            Assert.Equal("A letter in a careful hand.", clue.Activate(detective));
            // Activating an already open passage leaves it open instead of sliding it shut.
            Assert.Equal("The passage is open.", passage.Activate(detective));
            detective.position = new Vector3(.5f, 0, -1);
            Assert.Equal("Step back to close the compartment.", compartment.Activate(detective));
            detective.position = new Vector3(0, 0, -5);
            Assert.Equal("Closed.", compartment.Activate(detective));
        }
    }

    public class LaundryMachineRules
    {
        [Fact]
        public void TheHatchOpensOnlyAfterPowerWaterAndDrumInThatOrder()
        {
            FreshEngine.BootGame();
            var machine = FreshEngine.All<LaundryMachinePuzzle>().Single();
            Assert.False(machine.PullPower());
            machine.ApplyStoryEvent("dinner_served");
            // The first story event alone is not enough to make the machine investigable.
            Assert.Equal("Nothing to investigate here yet.", machine.InterlockHint);

            machine.ApplyStoryEvent("wanda_call_cut_off");
            // The drum turns while the power is on; it is cut where the next stop ahead is the mark.
            Engine.RunFor(1.6f);
            // About a quarter turn or three quarters of a turn from zero, depending on the drum's
            // stops.
            Assert.InRange(machine.DrumAngle, 226f, 314f);
            // Pumping and releasing the hatch are refused while the power is still on.
            Assert.False(machine.PumpStroke());
            Assert.False(machine.ReleaseHatch());
            Assert.True(machine.PullPower());
            // Power can be pulled only once.
            Assert.False(machine.PullPower());
            // One engine step after the cut, the drum is still coasting and refuses a tap.
            Engine.Step();
            Assert.False(machine.StepDrum());
            // Exactly PumpStrokes strokes are accepted; one more is refused.
            for (int stroke = 0; stroke < LaundryMachinePuzzle.PumpStrokes; stroke++) Assert.True(machine.PumpStroke());
            Assert.False(machine.PumpStroke());

            // Cutting the power parks the drum on the next quarter turn past the mark, never on it.
            Assert.True(Engine.RunUntil(() => machine.DrumSpeed <= .1f, 10));
            // The drum has parked one stop past the mark, so the hatch stays locked.
            Assert.False(machine.ReleaseHatch());
            Assert.Equal("Tap the drum until its notch meets the brass mark above.", FreshEngine.Answer(machine.Recover()));
            Assert.True(machine.StepDrum());
            Assert.True(machine.StepDrum());
            // Two taps are accepted back to back; a third is refused before the engine advances.
            Assert.False(machine.StepDrum());
            // Each pass lets the drum settle, then taps again until the notch is aligned or a tap
            // is refused.
            do
            {
                Engine.Step();
                Assert.True(Engine.RunUntil(() => machine.DrumSpeed <= .1f, 5));
            } while (!machine.IsAligned && machine.StepDrum());

            Assert.True(machine.ReleaseHatch());
            // Once the hatch is released, the drum no longer accepts taps.
            Assert.False(machine.StepDrum());
            Assert.Equal("Not connected. Tap the jacket to try again.", FreshEngine.Answer(machine.Recover()));
            // Holding the evidence key is what marks the machine recovered; Recover then has
            // nothing to say.
            EvidenceInventory.Add(new EvidenceEntry { Key = LaundryMachinePuzzle.EvidenceKey, Name = "Stained jacket" });
            Assert.True(machine.Recovered);
            Assert.Null(FreshEngine.Answer(machine.Recover()));
        }
    }

    public class VenueRules
    {
        [Fact]
        public void EveryVenueBindsItsPuzzlesAndDiscoveries()
        {
            var builder = FreshEngine.BootGame();
            // Distinct venues named by puzzles or discoveries; matching the registry count means
            // every registered venue has content.
            var venues = InvestigationCatalog.All.Select(p => p.environment)
                .Concat(CaseDiscoveryCatalog.All.Select(d => d.environment)).Distinct().ToArray();
            Assert.Equal(EpisodeEnvironmentRegistry.All.Count, venues.Length);
            foreach (var venue in venues)
            {
                builder.PrepareEnvironment(venue);
                // The rebuild takes effect only after a step, so ActiveEnvironmentKey is read
                // afterwards.
                Engine.Step();
                Assert.Equal(venue, builder.ActiveEnvironmentKey);

                var puzzles = FreshEngine.All<InvestigationPuzzle>();
                Assert.Equal(InvestigationCatalog.All.Where(p => p.environment == venue).Select(p => p.id).OrderBy(id => id),
                    puzzles.Select(p => p.Definition.id).OrderBy(id => id));
                foreach (var puzzle in puzzles)
                {
                    Assert.Equal(puzzle.Definition.socket, puzzle.name);
                    // "rings" maps to rings, "tiles" to fragments, and any other kind to strips.
                    var kind = puzzle.Definition.kind == "rings" ? InvestigationControlKind.Ring
                        : puzzle.Definition.kind == "tiles" ? InvestigationControlKind.Fragment : InvestigationControlKind.Strip;
                    // One control for each entry in the puzzle's initial values.
                    for (int part = 0; part < puzzle.Definition.initial.Length; part++)
                        Assert.NotNull(puzzle.Mechanism.FindControl(kind, part));
                    Assert.NotNull(puzzle.Mechanism.FindControl(InvestigationControlKind.Discovery));
                }

                var discoveries = FreshEngine.All<CaseDiscovery>();
                Assert.Equal(CaseDiscoveryCatalog.All.Where(d => d.environment == venue).Select(d => d.key).OrderBy(k => k),
                    discoveries.Select(d => d.EvidenceKey).OrderBy(k => k));
                // Each discovery is available and sits under a socket whose name matches its
                // definition.
                Assert.All(discoveries, d => Assert.True(d.Available && d.GetComponentInParent<EnvironmentContentSocket>().name == d.Definition.socket));
            }
        }

        [Fact]
        public void TheSameVenueIsKeptUntilTheRosterNeedsMoreSlots()
        {
            var builder = FreshEngine.BootGame();
            var puzzle = FreshEngine.All<InvestigationPuzzle>().First();
            builder.PrepareEnvironment("Aurelia", null, 35);
            Engine.Step();
            // The comparisons use == on the component, so a destroyed puzzle compares equal to
            // null.
            Assert.True(puzzle != null);

            // A roster member at position index 40 forces a rebuild, destroying the old puzzle.
            builder.PrepareEnvironment("yacht", new[] { new NpcDto { id = 1, position_index = 40 } });
            Engine.Step();
            Assert.True(puzzle == null);
            Assert.Equal("yacht", builder.ActiveEnvironmentKey);
            Assert.NotEmpty(FreshEngine.All<InvestigationPuzzle>());
        }

        [Fact]
        public void HeldEvidenceSolvesPuzzlesAndRetiresDiscoveriesAcrossRebuilds()
        {
            var builder = FreshEngine.BootGame();
            var puzzle = FreshEngine.All<InvestigationPuzzle>().Single(p => p.Definition.id == "chart_bearings");
            var discovery = FreshEngine.All<CaseDiscovery>().Single();
            // Without the evidence, each object answers with what the player must do first.
            Assert.Equal("Finish the reconstruction first.", FreshEngine.Answer(puzzle.Recover()));
            Assert.Equal("Open the compartment first.", FreshEngine.Answer(discovery.Recover()));

            EvidenceInventory.Add(new EvidenceEntry { Key = puzzle.Definition.evidence_key });
            EvidenceInventory.Add(new EvidenceEntry { Key = discovery.EvidenceKey });
            // Adding the evidence key solves the puzzle, snaps its values to the target and
            // disables the discovery's interactable.
            Assert.True(puzzle.Recovered && puzzle.State.Solved);
            Assert.Equal(puzzle.Definition.target, puzzle.State.Values);
            Assert.True(discovery.Recovered);
            Assert.False(discovery.GetComponent<EnvironmentInteractable>().enabled);
            Assert.Null(FreshEngine.Answer(puzzle.Recover()));

            // Rebuilding away and back creates new objects, which still come up solved and
            // recovered.
            builder.PrepareEnvironment(EpisodeEnvironmentRegistry.SleeperTrain);
            Engine.Step();
            builder.PrepareEnvironment(EpisodeEnvironmentRegistry.Yacht);
            Engine.Step();
            Assert.True(FreshEngine.All<InvestigationPuzzle>().Single(p => p.Definition.id == "chart_bearings").State.Solved);
            Assert.True(FreshEngine.All<CaseDiscovery>().Single().Recovered);
        }

        [Fact]
        public void ProgressFromAnotherSessionIsDroppedNotSubmitted()
        {
            FreshEngine.BootGame();
            var gm = GameManager.Instance;
            (gm.SessionId, gm.PlayerId) = ("case-1", "player-1");
            var puzzle = FreshEngine.All<InvestigationPuzzle>().Single(p => p.Definition.id == "chart_bearings");
            // Binds the puzzle's progress to session "case-1".
            puzzle.RefreshSession();
            var state = puzzle.State;
            state.Prepare();
            // Turns each part by the gap to its target; a value of 2 with target 5 is turned by 3.
            for (int i = 0; i < state.Values.Length; i++) state.Turn(i, puzzle.Definition.target[i] - state.Values[i]);
            Assert.True(state.Examine());

            gm.SessionId = "case-2";
            // After the session changes, the solved state is discarded and left unprepared rather
            // than submitted.
            Assert.Equal("The investigation has changed.", FreshEngine.Answer(puzzle.Recover()));
            Assert.False(puzzle.State.Prepared);
        }
    }
}
