/*
 * Drives case 1 of the game end to end, the way a player would: boot into the case, walk, press
 * keys, click buttons, then check the screen text, the evidence inventory and the scene objects.
 * OnDeck holds the shared moves: placing the player, aiming the camera, tapping keys and opening
 * interviews, each followed by a wait on the prompt it should produce. Most tests start from
 * GameSession.IntoCase1 and run the engine frame by frame between inputs. StoryEventJobs points
 * the session at a second server with a faster case clock and restores the shared URL afterwards.
 * LobbyJobs builds its lobby canvas by hand before clicking through it.
 */
using System;
using System.Linq;
using System.Reflection;
using MurderMystery.Core;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using MurderMystery.Network;
using MurderMystery.Player;
using MurderMystery.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace MurderMystery.Tests
{
    /// <summary>The player's body in case 1: where it stands, what it looks at, the keys it presses.</summary>
    static class OnDeck
    {
        /// <summary>
        /// Looked up on every access, so each call reads the player's current transform rather than
        /// one from an earlier scene.
        /// </summary>
        public static Transform Player => UnityEngine.Object.FindFirstObjectByType<PlayerController>().transform;
        public static Transform Camera => UnityEngine.Camera.main.transform;

        /// <summary>
        /// Single throws if no active item, or more than one, has this id, so a test fails at once
        /// on a wrong id or on an item that has already left the scene.
        /// </summary>
        public static EnvironmentInteractable Item(string id) =>
            EnvironmentInteractable.Active.Single(item => item.InteractionId == id);

        /// <summary>
        /// Matched on the server's NPC id, not on the name; Single throws unless exactly one
        /// controller carries the id.
        /// </summary>
        public static NPCController Npc(int serverId) =>
            UnityEngine.Object.FindObjectsByType<NPCController>(FindObjectsSortMode.None).Single(npc => npc.ServerNpcId == serverId);

        /// <summary>Taps a key: down for one frame, up the next.</summary>
        public static void Tap(Key key)
        {
            // The release comes a frame after the press so the key reads as held for exactly one
            // frame, and the second step lets the release register before the next tap.
            InputHost.Press(key);
            Engine.Step();
            InputHost.Release(key);
            Engine.Step();
        }

        /// <summary>Puts the player at a spot (at standing height) and turns the view towards a point.</summary>
        public static void StandAt(Vector3 spot, Vector3 lookAt)
        {
            // Lifted 0.05 above the spot so the character controller does not start inside the
            // floor.
            Player.position = spot + Vector3.up * 0.05f;
            var toward = lookAt - spot;
            // The yaw comes from Atan2(x, z), measured from +z towards +x; for example, a target 7
            // units along -z gives Atan2(0, -7) = 180 degrees.
            UnityEngine.Camera.main.GetComponent<ThirdPersonCamera>().ResetOrbit(Mathf.Atan2(toward.x, toward.z) * Mathf.Rad2Deg);
            // Three frames let the camera and the interaction prompt catch up with the teleport.
            Engine.Run(3);
        }

        /// <summary>Stands at the item's approach point facing it and waits for the prompt to offer it.</summary>
        public static void Approach(EnvironmentInteractable item)
        {
            // Standing on the approach point and facing the focus point is what makes the prompt
            // offer this item.
            StandAt(item.ApproachPoint.position, item.FocusPoint.position);
            // The prompt reads "E | " followed by the item's label, and the wait fails if it has
            // not appeared within the limit of 5.
            GameSession.WaitFor("E | " + item.PromptLabel, 5);
        }

        /// <summary>Steps up to the suspect from the middle of their room, presses E and waits for the interview panel.</summary>
        public static void TalkTo(NPCController npc)
        {
            Vector3 at = npc.transform.position;
            // Probes 0.7 below the NPC's position and, when several rooms contain that point,
            // keeps the one with the smallest floor area, which is the innermost. First throws if
            // no room contains the point.
            var room = EnvironmentRoomCatalog.ForEnvironment("yacht").Where(r => r.Bounds.Contains(at + Vector3.down * 0.7f))
                .OrderBy(r => r.Bounds.size.x * r.Bounds.size.z).First();
            var inward = room.Bounds.center - at;
            // The height is dropped so the step towards the room's centre stays on the NPC's
            // floor.
            inward.y = 0;
            // 1.8 units from the NPC, on the side facing the room's middle, then facing the NPC.
            StandAt(at + inward.normalized * 1.8f, at);
            GameSession.WaitFor("E | Speak with " + npc.NpcName, 5);
            Tap(Key.E);
            // Passing the screen text as the message puts what was on screen into the failure
            // report.
            Assert.True(NPCDialogueUI.IsOpen, GameSession.Screen);
        }

        /// <summary>The account's consent to AI interviews, given the way the consent screen gives it.</summary>
        public static void AllowAiInterviews()
        {
            var saved = PlaytestConnection.SetAiConsent(true);
            // A limit of 30 for the consent save, then a null result, which the test takes to mean
            // no error came back.
            Assert.True(Engine.RunUntil(() => saved.IsCompleted, 30));
            Assert.Null(saved.Result);
        }

        /// <summary>Types a question to the open interview, sends it and waits for the reply to be shown.</summary>
        public static void Ask(string question, string replyStart)
        {
            // "Question" is the name of the input field the text goes into; the wait then matches
            // only the start of the reply.
            GameSession.Type("Question", question);
            GameSession.Click("Ask");
            GameSession.WaitFor(replyStart);
        }
    }

    public class WalkJobs
    {
        [Fact]
        public void HoldingWWalksThePlayerAlongTheDeckAndTheCameraFollows()
        {
            // The walk tests below reuse OnDeck against the same case 1 session.
            GameSession.IntoCase1();
            var player = OnDeck.Player;
            Vector3 start = player.position, cameraStart = OnDeck.Camera.position;

            InputHost.Press(Key.W);
            // One second with W held; the ten frames after the release let movement and camera
            // settle before measuring.
            Engine.RunFor(1f);
            InputHost.Release(Key.W);
            Engine.Run(10);

            Vector3 walked = player.position - start, followed = OnDeck.Camera.position - cameraStart;
            // Only the horizontal distance is counted; more than 3 units in one second.
            Assert.True(new Vector2(walked.x, walked.z).magnitude > 3f, $"walked {walked}");
            Assert.True(Mathf.Abs(walked.y) < 0.5f, $"left the deck: {walked}");
            Assert.True(player.GetComponent<CharacterController>().isGrounded);
            // The camera must have moved with the player, within 1 unit of the player's own
            // displacement.
            Assert.True(Vector3.Distance(walked, followed) < 1f, $"player {walked}, camera {followed}");

            // The mouse turns the view as the host's `mouse 300 0` does (right button held for that frame),
            // and W then walks the new heading: 300 * 0.22 degrees to the right.
            InputHost.HoldRightButton(true);
            // 300 horizontal mouse units at 0.22 degrees each is 66 degrees.
            InputHost.SetMouseDelta(new Vector2(300f, 0f));
            Engine.Step();
            InputHost.HoldRightButton(false);
            start = player.position;
            InputHost.Press(Key.W);
            Engine.RunFor(0.5f);
            InputHost.Release(Key.W);
            Vector3 turned = player.position - start;
            // DeltaAngle gives the signed turn between the two walk headings; a first heading of 0
            // and a second of 66 gives 66, and anything from 56 to 76 passes.
            float heading = Mathf.DeltaAngle(Mathf.Atan2(walked.x, walked.z) * Mathf.Rad2Deg, Mathf.Atan2(turned.x, turned.z) * Mathf.Rad2Deg);
            Assert.True(Mathf.Abs(heading - 66f) < 10f, $"first walk {walked}, after the mouse {turned}: {heading} degrees");
        }

        [Fact]
        public void AWalkerWithoutSomeLimbsStillSwingsTheOthers()
        {
            // Starts a fresh engine so this walker is tested alone, without the case scene.
            FreshEngine.Boot();
            var walker = new GameObject("Walker");
            var visual = new GameObject("Visual").transform;
            visual.SetParent(walker.transform, false);
            var leg = new GameObject("LegPivot_R").transform;
            leg.SetParent(visual, false);
            // Only a right leg pivot is given; the three null slots test that the missing limbs do
            // not stop the motion.
            walker.AddComponent<ProceduralCharacterMotion>().Configure(visual, null, null, null, leg, true, 0);

            float swing = 0f;
            for (int frame = 0; frame < 30; frame++)
            {
                // 0.05 per frame over 30 frames moves the walker 1.5 units in total.
                walker.transform.position += Vector3.forward * 0.05f;
                Engine.Step();
                // Keeps the largest angle the leg reached away from its rest rotation over the 30
                // frames.
                swing = Mathf.Max(swing, Quaternion.Angle(Quaternion.identity, leg.localRotation));
            }
            Assert.True(swing > 5f, $"the leg swung {swing} degrees");
        }
    }

    public class InspectJobs
    {
        [Fact]
        public void EOpensTheSalonDrawerShowsWhatIsInsideAndRefusesWhileItSlides()
        {
            // Inspection uses the salon drawer, whose prompt is checked before and after it
            // slides.
            GameSession.IntoCase1();
            var drawer = OnDeck.Item("yacht/salon-drawer");
            OnDeck.Approach(drawer);
            // The leading "[" matches how the prompt is shown on screen.
            Assert.True(GameSession.Shows("[E | Open salon drawer"), GameSession.Screen);

            OnDeck.Tap(Key.E);
            Assert.True(GameSession.Shows(drawer.Observation), GameSession.Screen);
            // A second press while the drawer is still sliding must be refused with the mechanism
            // message, not start another move.
            OnDeck.Tap(Key.E);
            Assert.True(GameSession.Shows("The mechanism is moving."), GameSession.Screen);

            // The prompt turning to "Close" marks the end of the slide; IsOpen then confirms the
            // state.
            GameSession.WaitFor("[E | Close salon drawer", 5);
            Assert.True(drawer.IsOpen);
        }
    }

    public class FieldEvidenceJobs
    {
        [Fact]
        public void ThePassageLogBehindTheChartCabinetGoesIntoTheCaseNotesAndLeavesTheRoom()
        {
            // Field evidence is found by opening a cabinet and picking up what it reveals.
            GameSession.IntoCase1();
            var cabinet = OnDeck.Item("yacht/chart-room");
            OnDeck.Approach(cabinet);
            OnDeck.Tap(Key.E);
            // Gives the cabinet time to open before the passage log is looked up; Item throws if
            // it is not active yet.
            Engine.RunFor(1.5f);
            var log = OnDeck.Item("yacht/discovery/chart_room_passage_log");
            OnDeck.Approach(log);

            OnDeck.Tap(Key.E);
            GameSession.WaitFor("Saved in Case Notes.");
            Assert.True(GameSession.Shows("PHYSICAL EVIDENCE") && GameSession.Shows("Passage Log"), GameSession.Screen);
            Assert.Contains(EvidenceInventory.Entries, entry => entry.Key == "chart_room_passage_log");
            // Once taken, the log is no longer among the active interactables.
            Assert.DoesNotContain(log, EnvironmentInteractable.Active);

            GameSession.Click("Back to investigation");
            // The case-notes counter on the screen shows exactly one clue.
            Assert.True(GameSession.Shows("[CASE NOTES  [ I ] | 1 clue"), GameSession.Screen);
        }
    }

    public class InvestigationPuzzleJobs
    {
        [Fact]
        public void TheChartPlotterSolvedWithTheKeysGivesThePlottedCourse()
        {
            // The puzzle is solved purely from the keyboard, as the comment below describes.
            GameSession.IntoCase1();
            OnDeck.Approach(OnDeck.Item("yacht/navigation-table"));
            OnDeck.Tap(Key.E);
            GameSession.WaitFor("Chart Plotter", 5);

            // Each arm sits three bearings clockwise of its landmark: Q turns it back, Tab moves to the next arm.
            for (int arm = 0; arm < 3; arm++)
            {
                // Three Q presses per arm, so nine presses and three Tab presses in all.
                for (int turn = 0; turn < 3; turn++) OnDeck.Tap(Key.Q);
                OnDeck.Tap(Key.Tab);
            }

            // The puzzle saves its evidence by itself once the last arm is right; there is no
            // submit key.
            GameSession.WaitFor("Saved in Case Notes.");
            Assert.True(GameSession.Shows("Plotted Night Course"), GameSession.Screen);
            Assert.Contains(EvidenceInventory.Entries, entry => entry.Key == "plotted_night_course");
        }
    }

    public class LaundryJobs
    {
        [Fact]
        public void TheMachineRefusesTheWrongOrderThenGivesUpTheJacket()
        {
            // The laundry machine is opened only after the laundry story event.
            GameSession.IntoCase1();
            // Waits up to 60 for the laundry story event, which has to come before the machine can
            // be used.
            GameSession.WaitFor("A call from the laundry", 60);
            GameSession.Click("Continue Investigation");
            OnDeck.Approach(OnDeck.Item("yacht/laundry-machine"));
            OnDeck.Tap(Key.E);
            GameSession.WaitFor("The jammed hatch", 5);

            // A tap on the pump before the power is cut.
            UnityEngine.Object.FindFirstObjectByType<LaundryMinigameView>().TapPump();
            // The pump is refused while the power is on, which is the wrong order this test
            // checks.
            Assert.True(GameSession.Shows("Cut the power first."), GameSession.Screen);

            // At most 40 Space presses, half a second apart, stopping early once the evidence has
            // been saved.
            for (int press = 0; press < 40 && !GameSession.Shows("Saved in Case Notes."); press++)
            {
                OnDeck.Tap(Key.Space);
                Engine.RunFor(0.5f);
            }
            // Fails here if 40 presses were not enough.
            GameSession.WaitFor("Saved in Case Notes.");
            Assert.True(GameSession.Shows("Stained Officer's Jacket"), GameSession.Screen);
            Assert.Contains(EvidenceInventory.Entries, entry => entry.Key == "stained_jacket");
        }
    }

    public class StoryEventJobs
    {
        /// <summary>A second server stand-in whose case clock runs 100 times real time: the half hour of case 1 takes 18 s.</summary>
        static readonly Lazy<string> s_FastServer = new Lazy<string>(() =>
        {
            // Reading ApiUrl first makes its getter run while the clock variable still holds the
            // normal scale.
            _ = GameSession.ApiUrl;
            // Set only around the start of this server; the finally puts back the session's usual
            // scale even if Start throws.
            Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK_SCALE", "100");
            try { return GameServerStandIn.Start(); }
            finally { Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK_SCALE", GameSession.ClockScale.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        });

        /// <summary>
        /// Runs engine frames until this much wall-clock time has passed, so the server's real-time
        /// clock moves by a known amount.
        /// </summary>
        static void RunRealSeconds(double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The large limit only stops an endless loop; the stopwatch ends the wait.
            Engine.RunUntil(() => clock.Elapsed.TotalSeconds >= seconds, 100000);
        }

        [Fact]
        public void PanelsPauseTheClockEventsChangeTheShipAndTheTimeOutForcesTheAccusation()
        {
            // Lazy starts the fast server once, on first use, and later uses share it.
            string fast = s_FastServer.Value, shared = GameSession.ApiUrl;
            // The session reads its server URL from this variable; the finally puts back the
            // shared one so other tests are not sent to the fast clock.
            Environment.SetEnvironmentVariable(GameServerStandIn.ApiUrlVariable, fast);
            try
            {
                GameSession.IntoCase1();
                var state = UnityEngine.Object.FindFirstObjectByType<GameState>();

                // Three real seconds with the case notes open would be five case minutes on this clock.
                OnDeck.Tap(Key.I);
                Assert.True(InventoryUI.IsOpen);
                RunRealSeconds(3);
                OnDeck.Tap(Key.I);
                Engine.RunFor(5);
                // At 100 times speed the 3 s panel would have cost 300 case seconds if the clock
                // had run on; keeping more than 1650 of the 1800 shows it paused.
                Assert.True(state.TimeRemaining > 1800 - 150, $"{state.TimeRemaining} s left");

                GameSession.WaitFor("A call from the laundry", 60);
                var wanda = OnDeck.Npc(108);
                // The laundry event marks the NPC with server id 108 as missing, opens the machine
                // and logs the intercom call.
                Assert.Equal(NPCController.NpcStoryState.Missing, wanda.StoryState);
                Assert.True(UnityEngine.Object.FindFirstObjectByType<LaundryMachinePuzzle>().Available);
                Assert.Contains(EvidenceInventory.Entries, entry => entry.Key == "laundry_intercom_log");
                Vector3 wandaLastSeen = wanda.transform.position;

                // The rest of the night plays out; each event waits until the previous one is read.
                GameSession.WaitUntil(() =>
                {
                    // Each event panel offers either "Continue Investigation" or, at the end,
                    // "Make Your Decision"; the loop clicks whichever is there until the
                    // accusation screen appears, with a limit of 120.
                    if (!UIDriver.Click("Continue Investigation")) UIDriver.Click("Make Your Decision");
                    return GameSession.Shows("NAME YOUR SUSPECT");
                }, "the forced accusation", 120);
                Assert.Equal(NPCController.NpcStoryState.Dead, OnDeck.Npc(107).StoryState);
                Assert.Equal(NPCController.NpcStoryState.Injured, wanda.StoryState);
                // Moving more than 1 unit from where she was last seen shows the events placed the
                // injured NPC somewhere else.
                Assert.True(Vector3.Distance(wandaLastSeen, wanda.transform.position) > 1f);
                // Once time runs out, only the accusation is offered.
                Assert.True(GameSession.Shows("[Keep Investigating] (disabled)"), GameSession.Screen);
            }
            finally
            {
                // Put back even if an assertion fails, so later tests reach the shared server.
                Environment.SetEnvironmentVariable(GameServerStandIn.ApiUrlVariable, shared);
            }
        }
    }

    public class InterviewJobs
    {
        [Fact]
        public void TheBartenderAnswersKeepsTheTurnAndHandsOverTheBarChit()
        {
            // Consent is given first, so the question goes through to the bartender.
            GameSession.IntoCase1();
            // Consent is given through the account, as the consent screen would, before any
            // question is asked.
            OnDeck.AllowAiInterviews();
            var marco = OnDeck.Npc(102);
            OnDeck.TalkTo(marco);
            // The status line before any question has been asked.
            Assert.True(GameSession.Shows("NOT YET INTERVIEWED"), GameSession.Screen);

            OnDeck.Ask("Did the officer order a drink?", "The second officer came by at half eleven");
            // The reply carries a piece of evidence, announced on screen and added to the
            // inventory.
            Assert.True(GameSession.Shows("New evidence in your case notes: Bar Chit"), GameSession.Screen);
            Assert.Contains(EvidenceInventory.Entries, entry => entry.Key == "bellamy_bar_chit");

            GameSession.Click("Leave");
            OnDeck.TalkTo(marco);
            // Reopening shows the saved turn count and the earlier exchange, so the history
            // survives leaving.
            GameSession.WaitFor("1 TURN");
            Assert.True(GameSession.Shows("Did the officer order a drink?") && GameSession.Shows("The second officer came by"), GameSession.Screen);
        }
    }

    public class AiConsentJobs
    {
        [Fact]
        public void WithdrawnConsentSendsNoQuestionAndGivingItLetsTheQuestionThrough()
        {
            GameSession.ToCatalog();
            // Consent is first given and then withdrawn from the account menu, so the case starts
            // without it.
            GameSession.Click("InvestigatorMenu");
            GameSession.Click("Account & privacy");
            // Two clicks are needed before the confirmation text appears.
            GameSession.Click("Allow AI interviews");
            GameSession.Click("Allow AI interviews");
            GameSession.WaitFor("AI interviews are on.");
            GameSession.Click("Turn off AI interviews");
            GameSession.WaitFor("AI interviews are off.");
            GameSession.Click("Back to cases");
            GameSession.BeginCase1();

            OnDeck.TalkTo(OnDeck.Npc(102));
            GameSession.Type("Question", "Where were you tonight?");
            // Refused on the spot: a question on its way would read "… is thinking…".
            Assert.True(UIDriver.Click("Ask"));
            Assert.True(GameSession.Shows("Allow AI interviews before sending a question."), GameSession.Screen);
            // One frame so the refusal is processed before consent is given from the interview.
            Engine.Step();

            GameSession.Click("Allow AI interviews");
            GameSession.WaitFor("Before your first interview");
            GameSession.Click("Allow AI interviews");
            GameSession.WaitUntil(() => NPCDialogueUI.IsOpen, "the interview back");
            // The typed question is still in the field after the consent screen closes.
            Assert.True(GameSession.Shows("{Question: Where were you tonight?}"), GameSession.Screen);
            GameSession.Click("Ask");
            GameSession.WaitFor("Behind my bar all night");
        }
    }

    public class DialogueReportJobs
    {
        [Fact]
        public void AReportedReplyIsTakenAndTheInterviewComesBack()
        {
            // A report is sent on a real reply, then the interview must reopen.
            GameSession.IntoCase1();
            OnDeck.AllowAiInterviews();
            OnDeck.TalkTo(OnDeck.Npc(102));
            OnDeck.Ask("Who are you?", "I'm Marco the Bartender");

            GameSession.Click("Report reply");
            GameSession.WaitFor("Report this reply");
            // Picking a reason sends the report; the interview panel must then come back with the
            // report panel gone.
            GameSession.Click("Offensive or hateful");
            GameSession.WaitUntil(() => NPCDialogueUI.IsOpen, "the interview back");
            Assert.False(GameSession.Shows("Report this reply"), GameSession.Screen);
        }
    }

    public class VenueLifeJobs
    {
        [Fact]
        public void SuspectsWalkTheirFloorButStandStillWhenDeadOrInterviewed()
        {
            GameSession.IntoCase1();
            NPCController butler = OnDeck.Npc(101), oiler = OnDeck.Npc(107), bartender = OnDeck.Npc(102);
            Vector3 butlerFrom = butler.transform.position;
            // The oiler is set dead and the bartender is held in an interview, so both must stay
            // put.
            oiler.ApplyStoryState("Dead");
            Vector3 oilerAt = oiler.transform.position;
            OnDeck.TalkTo(bartender);
            Vector3 bartenderAt = bartender.transform.position;

            // Every suspect of case 1 sets off within ten seconds when left alone.
            Engine.RunFor(15);
            Assert.True(Vector3.Distance(butler.transform.position, butlerFrom) > 1f, $"{butlerFrom} -> {butler.transform.position}");
            // The butler stays on the same floor, within 0.7 vertically.
            Assert.True(Mathf.Abs(butler.transform.position.y - butlerFrom.y) < 0.7f, $"{butlerFrom} -> {butler.transform.position}");
            // Same 0.7-below probe as TalkTo: the butler must still stand inside some room of the
            // yacht.
            Assert.Contains(EnvironmentRoomCatalog.ForEnvironment("yacht"), room => room.Bounds.Contains(butler.transform.position + Vector3.down * 0.7f));
            // Exact equality: a dead or interviewed suspect must not move at all.
            Assert.Equal(oilerAt, oiler.transform.position);
            Assert.Equal(bartenderAt, bartender.transform.position);
        }

        [Fact]
        public void TheWayfindingCardNamesTheRoomThePlayerStandsIn()
        {
            // The card is checked first in the salon, then in the library.
            GameSession.IntoCase1();
            GameSession.WaitFor("Grand salon", 5);
            Assert.True(GameSession.Shows("Nearby: salon drawer"), GameSession.Screen);

            // Looking from z -33 towards z -40, which is a yaw of 180 degrees.
            OnDeck.StandAt(new Vector3(-9.25f, 1.2f, -33f), new Vector3(-9.25f, 1.2f, -40f));
            GameSession.WaitFor("Library", 5);
            // The card shows only the current room, so the salon name must be gone.
            Assert.False(GameSession.Shows("Grand salon"), GameSession.Screen);
        }
    }

    public class LobbyJobs
    {
        /// <summary>
        /// Creates a named child holding a RectTransform; SetParent with false keeps local values,
        /// not the world position.
        /// </summary>
        static T Field<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The GameObject name is what GameSession.Type looks up, so the name given here is how a
        /// test reaches the field.
        /// </summary>
        static TMP_InputField Input(Transform parent, string name, string placeholder)
        {
            // Builds an input field with its own text and placeholder children, so LobbyUI can
            // read and show it.
            var surface = Field<Image>(parent, name);
            var input = surface.gameObject.AddComponent<TMP_InputField>();
            input.targetGraphic = surface;
            input.textComponent = Field<TextMeshProUGUI>(surface.transform, "Text");
            var hint = Field<TextMeshProUGUI>(surface.transform, "Placeholder");
            hint.text = placeholder;
            input.placeholder = hint;
            return input;
        }

        /// <summary>
        /// The GameObject is named after the label, which is how GameSession.Click finds it.
        /// </summary>
        static Button Button(Transform parent, string label)
        {
            var surface = Field<Image>(parent, label);
            var button = surface.gameObject.AddComponent<Button>();
            button.targetGraphic = surface;
            Field<TextMeshProUGUI>(surface.transform, "Label").text = label;
            return button;
        }

        /// <summary>The lobby as a scene holds it: a canvas with its fields, buttons and status line wired into LobbyUI.</summary>
        static void WireLobby()
        {
            var canvas = new GameObject("LobbyCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorted above other canvases so clicks reach the lobby first.
            canvas.sortingOrder = 1000;
            var lobby = canvas.gameObject.AddComponent<LobbyUI>();
            void Set(string field, object value) =>
                typeof(LobbyUI).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lobby, value);
            Set("displayNameInput", Input(canvas.transform, "DisplayName", "Your name"));
            Set("roomCodeInput", Input(canvas.transform, "RoomCode", "Room code"));
            Set("createButton", Button(canvas.transform, "Create room"));
            Set("joinButton", Button(canvas.transform, "Join room"));
            Set("statusText", Field<TextMeshProUGUI>(canvas.transform, "Status"));
            // AddComponent runs Awake at once, but Start waits for a frame, so LobbyUI starts with
            // every field already set.
            Engine.Step();
        }

        [Fact]
        public void CreatingARoomShowsItsCodeAndJoiningByCodeEntersAnotherPlayersRoom()
        {
            // Each player's room is opened by code through the lobby built below.
            GameSession.ToCatalog();
            WireLobby();

            GameSession.Type("DisplayName", "Ada");
            GameSession.Click("Create room");
            GameSession.WaitFor("Room created: ");
            // The code shown on screen, the game manager's code and the network bootstrap's code
            // must all agree.
            string code = GameManager.Instance.RoomCode;
            Assert.True(GameSession.Shows("Room created: " + code), GameSession.Screen);
            Assert.Equal(code, NetworkBootstrap.Instance.RoomCode);

            // Another player's room, opened on the transport under a code of its own.
            string theirs = "J" + Guid.NewGuid().ToString("N").Substring(0, 5).ToUpperInvariant();
            // A room id such as "J3F9A0": "J" plus five uppercase hex characters from a new GUID,
            // so it is unlikely to match any other room.
            Assert.True(Native.MultiplayerTransport.Host(theirs) > 0);
            // Typed in lower case with spaces around it; the final assertion expects the lobby to
            // trim and uppercase it into the hosted code.
            GameSession.Type("RoomCode", " " + theirs.ToLowerInvariant() + " ");
            GameSession.Click("Join room");
            Assert.Equal(theirs, NetworkBootstrap.Instance.RoomCode);
        }
    }
}
