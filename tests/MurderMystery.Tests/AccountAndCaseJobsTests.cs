using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using MurderMystery.Core;
using MurderMystery.Mystery;
using MurderMystery.UI;
using Camera = UnityEngine.Camera;
using FindObjectsSortMode = UnityEngine.FindObjectsSortMode;
using RuntimePlatform = UnityEngine.RuntimePlatform;
using Transform = UnityEngine.Transform;
using UnityStandIn;
using Xunit;
using static MurderMystery.Tests.GameSession;

namespace MurderMystery.Tests
{
    /// <summary>Start, accounts, investigator, catalog, the way into a case.</summary>
    public class AccountJobs
    {
        [Fact]
        public void TheSceneBuildsTheVenueAndOpensOnTheSignInScreen()
        {
            // Start returns once either the sign-in screen or the catalog shows; a new, empty data
            // folder has no saved sign-in, so it must be the sign-in screen.
            Start();
            Assert.True(Shows("[Sign In]"), Screen);
            // The main camera and the player exist only once the scene builder has built the
            // venue.
            Assert.NotNull(Camera.main);
            Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<MurderMystery.Player.PlayerController>());
        }

        [Fact]
        public void CreateAnAccountSignOutAndSignInAgain()
        {
            // The email of the account ToCatalog created is kept so the same account can sign in
            // again after signing out.
            var email = ToCatalog();
            Click("InvestigatorMenu");
            Click("Sign out");
            WaitFor("[Sign In]");
            Assert.False(PlaytestConnection.IsAuthenticated);
            // SubmitSignIn does not wait, so the catalog card appearing is what shows the server
            // accepted the password.
            SubmitSignIn(email);
            WaitFor("[CASE 01");
        }

        [Fact]
        public void RefusalsShowTheServersTextOnTheForm()
        {
            var email = ToCatalog();
            Click("InvestigatorMenu");
            Click("Sign out");
            WaitFor("[Sign In]");

            // Each refusal must appear as the server's own wording on the form, not as a generic
            // error.
            SubmitSignIn(email, "not-the-password");
            WaitFor("The email or password is incorrect.");
            // SubmitNewAccount follows the create-account link only when it is shown, so it works
            // from the sign-in screen the failed attempt left up.
            SubmitNewAccount(email);
            WaitFor("An account with this email already exists. Sign in instead.");
            // The confirmation differs from the password by one character, which is enough to be
            // refused.
            SubmitNewAccount(NewEmail(), Password, Password + "!");
            WaitFor("The passwords do not match.");
            // None of the three refused attempts may leave the game signed in.
            Assert.False(PlaytestConnection.IsAuthenticated);
        }

        [Fact]
        public void TheSavedSignInIsRestoredAtTheNextStartUntilSignOut()
        {
            ToCatalog();
            // Restart reuses the data folder, so the sign-in saved there skips the sign-in screen.
            Restart();
            WaitFor("[CASE 01");
            Assert.False(Shows("[Sign In]"), Screen);

            Click("InvestigatorMenu");
            Click("Sign out");
            WaitFor("[Sign In]");
            // After signing out, the same data folder no longer restores a sign-in.
            Restart();
            Assert.True(Shows("[Sign In]"), Screen);
        }

        [Fact]
        public void ABlankNameIsRefusedAndTheSavedLookIsThePlayersInTheWorld()
        {
            Start();
            var email = Register();
            // Type runs no frame, so Engine.Step lets the setup screen react to the
            // whitespace-only name.
            Type("DetectiveName", "   ");
            Engine.Step();
            Assert.True(Shows("Enter a name to begin your investigation."), Screen);
            // UIDriver.Click is called directly because GameSession.Click would fail the test;
            // here the click is expected to be refused.
            Assert.False(UIDriver.Click("Continue to Cases"));

            Type("DetectiveName", "Ada Vale");
            Click("Top Hat");
            Click("Continue to Cases");
            WaitFor("[CASE 01");
            // One more frame lets the saved look reach the player in the world before its
            // hierarchy is searched.
            Engine.Step();
            var player = UnityEngine.Object.FindFirstObjectByType<MurderMystery.Player.PlayerController>().transform;
            Assert.True(Wears(player, "TopHatCrown"));
            Assert.False(Wears(player, "FedoraCrown"));

            // Signing in on a new install brings the look back from the server.
            Start();
            // Start used a new, empty data folder, so the name and hat can only have come back
            // from the server.
            SubmitSignIn(email);
            WaitFor("[CASE 01");
            var profile = PlayerCharacterProfile.Load();
            // The test expects Top Hat to be stored as hat index 4.
            Assert.Equal(("Ada Vale", 4), (profile.DisplayName, profile.HatIndex));
        }

        [Fact]
        public void TheAvatarMenuEditsTheLookAndCancelKeepsIt()
        {
            ToCatalog();
            Click("InvestigatorMenu");
            Click("Edit investigator");
            Click("Bowler");
            Click("Cancel");
            WaitFor("[CASE 01");
            // Cancel leaves the default hat index 1 that the new account started with.
            Assert.Equal(1, PlayerCharacterProfile.Load().HatIndex);

            Click("InvestigatorMenu");
            Click("Edit investigator");
            Click("Bowler");
            Click("Save Character");
            WaitFor("[CASE 01");
            Engine.Step();
            // Saving stores Bowler as hat index 5.
            Assert.Equal(5, PlayerCharacterProfile.Load().HatIndex);
            Assert.True(Wears(UnityEngine.Object.FindFirstObjectByType<MurderMystery.Player.PlayerController>().transform, "BowlerCrown"));
        }

        /// <summary>
        /// Depth-first search of the transform tree: a node matches when it has the part's name and
        /// is active in the hierarchy (the &amp;&amp; binds before the ||), otherwise any child's
        /// subtree may match.
        /// </summary>
        static bool Wears(Transform t, string part) =>
            t.name == part && t.gameObject.activeInHierarchy || t.Cast<Transform>().Any(child => Wears(child, part));

        [Fact]
        public void TheCatalogShowsEveryCaseWithTheUnpaidOnesLocked()
        {
            ToCatalog();
            // Catalog cards are the screen lines starting "[CASE 0"; there must be six, with only
            // the first free.
            var cards = UIDriver.Screen().Where(line => line.StartsWith("[CASE 0")).ToList();
            Assert.Equal(6, cards.Count);
            Assert.DoesNotContain("LOCKED", cards[0]);
            Assert.All(cards.Skip(1), card => Assert.Contains("LOCKED", card));
            Assert.True(Shows("The Meridian Mark"), Screen);
        }

        [Fact]
        public void BeginningCase1BuildsTheVenueWithTheServersSuspectsAndTheClock()
        {
            IntoCase1();
            // Pairs of server id and name are sorted by id, so the first and last entries are the
            // lowest and highest ids, 101 and 109.
            var cast = UnityEngine.Object.FindObjectsByType<MurderMystery.NPC.NPCController>(FindObjectsSortMode.None)
                .Select(npc => (npc.ServerNpcId, npc.NpcName)).OrderBy(npc => npc.ServerNpcId).ToList();
            Assert.Equal(9, cast.Count);
            Assert.Equal((101, "Reginald the Butler"), cast[0]);
            Assert.Equal((109, "Noah Bellamy"), cast[8]);
            Assert.True(Shows("Death on the Aurelia"), Screen);
            // The clock is the line right after the "TIME REMAINING" label and must read as two
            // digits, a colon, two digits.
            Assert.Matches(@"^\d\d:\d\d$", UIDriver.Screen().SkipWhile(line => line != "TIME REMAINING").Skip(1).First());
        }

        [Fact]
        public void AWrongPasswordIsRefusedThenTheAccountIsDeleted()
        {
            var email = ToCatalog();
            Click("InvestigatorMenu");
            Click("Account & privacy");
            Click("Delete account");
            Type("DeletionPassword", "not-the-password");
            Click("Permanently delete account");
            // The wrong password leaves the account in place and the form still open.
            WaitFor("The password is incorrect. Your account was not deleted.");

            Type("DeletionPassword", Password);
            Click("Permanently delete account");
            WaitFor("Your account has been deleted.");
            Assert.True(Shows("[Sign In]"), Screen);
            // A deleted account signs in the same way a wrong password does: it is refused.
            SubmitSignIn(email);
            WaitFor("The email or password is incorrect.");
        }
    }

    /// <summary>The error paths of the sign-in the jobs above rest on.</summary>
    public class SignInFailures
    {
        /// <summary>Another device signs in and deletes the account, which ends every sign-in it had.</summary>
        static void DeleteAccountElsewhere(string email)
        {
            // Signs in over HTTP with its own client, separately from the game, reads the token
            // from the JSON reply's "token" property, and deletes the account with that bearer
            // token.
            using var http = new HttpClient();
            var login = http.PostAsync(ApiUrl + "/account/login", Json(new { email, password = Password })).GetAwaiter().GetResult();
            var token = JsonDocument.Parse(login.Content.ReadAsStringAsync().GetAwaiter().GetResult()).RootElement.GetProperty("token").GetString();
            using var delete = new HttpRequestMessage(HttpMethod.Post, ApiUrl + "/account/delete") { Content = Json(new { password = Password }) };
            delete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // A failed deletion stops here, so a later failure cannot be put down to the account
            // still existing.
            Assert.True(http.Send(delete).IsSuccessStatusCode);
        }

        /// <summary>
        /// Serializes the anonymous object to a UTF-8 JSON request body.
        /// </summary>
        static StringContent Json(object body) => new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        [Fact]
        public void ASavedSignInTheServerRefusesOpensTheSignInScreenWithoutAnError()
        {
            var email = ToCatalog();
            // The game's saved sign-in now belongs to an account that no longer exists.
            DeleteAccountElsewhere(email);
            Restart();
            Assert.True(Shows("[Sign In]"), Screen);
            // The refused saved sign-in must lead to a plain sign-in screen, with no "could not"
            // message.
            Assert.False(Shows("could not"), Screen);
        }

        [Fact]
        public void ASignInThatEndsDuringPlayIsReportedAndForgotten()
        {
            var email = ToCatalog();
            DeleteAccountElsewhere(email);
            // Beginning the case is the first request after deletion, and it is refused during
            // play.
            Click("CASE 01");
            Click("Begin Investigation");
            WaitFor("Your sign-in session expired. Restart Mystery to sign in again.");
            // The relaunch shows the sign-in screen, so the expired sign-in was also removed from
            // the data folder.
            Restart();
            Assert.True(Shows("[Sign In]"), Screen);
        }

        [Fact]
        public void AnUnreachableServerIsNamedAtSignIn()
        {
            // Port 0 makes the OS pick a free loopback port; once the listener stops, nothing in
            // this test listens there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var deadApi = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/v1";
            probe.Stop();
            var api = ApiUrl;
            try
            {
                // Start's own read of ApiUrl finds the Lazy already run, so it does not put the
                // live URL back before launching.
                Environment.SetEnvironmentVariable(GameServerStandIn.ApiUrlVariable, deadApi);
                Start();
                SubmitSignIn(NewEmail());
                WaitFor("The game server could not be reached. Please try again.");
            }
            finally { Environment.SetEnvironmentVariable(GameServerStandIn.ApiUrlVariable, api); }
        }
    }

    /// <summary>Inside a case and back out, the season, the paywall.</summary>
    public class CaseJobs
    {
        /// <summary>
        /// Waits for the suspect picker, selects the suspect, then confirms with the button
        /// labelled with that name.
        /// </summary>
        static void Accuse(string suspect)
        {
            WaitFor("NAME YOUR SUSPECT");
            Click(suspect);
            Click("Accuse " + suspect);
        }

        [Fact]
        public void CaseNotesListTheEvidenceHeld()
        {
            IntoCase1();
            Click("CASE NOTES");
            // A new case starts with empty notes.
            WaitFor("Nothing recorded yet.");
            Click("Close");
            // Evidence is added straight to the static inventory; the HUD count and the notes must
            // pick it up.
            EvidenceInventory.Add(new EvidenceEntry { Key = "torn_cargo_manifest", Name = "Torn cargo manifest", Source = "Lower-deck stores" });
            WaitFor("1 clue");
            Click("CASE NOTES");
            WaitFor("Torn cargo manifest");
            Assert.True(Shows("1 piece of evidence"), Screen);
        }

        [Fact]
        public void AWrongGuessKeepsTheSecretAndTheRightOneSolvesTheCase()
        {
            IntoCase1();
            Click("Make an accusation");
            Accuse("Captain Sterling");
            WaitFor("WRONG ACCUSATION");
            // A wrong guess must not show the real killer's name.
            Assert.False(Shows("Noah Bellamy"), Screen);
            Click("Keep Secret & Guess Again");
            Accuse("Noah Bellamy");
            WaitFor("CASE SOLVED");
            Assert.True(Shows("You accused Noah Bellamy — and you were right."), Screen);

            // A clock reply sent before the verdict and read after it does not reopen the accusation.
            var state = UnityEngine.Object.FindFirstObjectByType<GameState>();
            // Replays a late "accusation" phase with zero time left, as a clock reply read after
            // the verdict would; the phase must stay Reveal.
            state.SyncFromServer("accusation", 0f);
            Assert.Equal(GameState.GamePhase.Reveal, state.CurrentPhase);
        }

        [Fact]
        public void RevealingAfterAWrongGuessShowsTheKillerAndEndsTheCase()
        {
            IntoCase1();
            Click("Make an accusation");
            Accuse("Captain Sterling");
            WaitFor("WRONG ACCUSATION");
            Click("Reveal Killer & Storyline");
            WaitFor("The officer of the watch");
            Assert.True(Shows("Noah Bellamy"), Screen);
            Assert.False(Shows("CASE SOLVED"), Screen);
        }

        [Fact]
        public void LeavingACaseSavesItsTimeAndReturnsToTheCatalog()
        {
            IntoCase1();
            // The server clock runs 20 times real time, so at most 1740 seconds left (29 × 60)
            // means at least one case minute has passed; the wait allows 60 real seconds.
            WaitUntil(() => Clock() is > 0 and <= 29 * 60, "a minute off the case clock", 60);
            int left = Clock();
            // The session id is kept to check that coming back resumes the same server session.
            var session = GameManager.Instance.SessionId;

            // The case actions menu (the HUD's Menu button on phones) holds Exit to Main Menu.
            typeof(CaseFlowUI).GetMethod("ShowIosCaseActions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(UnityEngine.Object.FindFirstObjectByType<CaseFlowUI>(), null);
            // The reflected call above opened the case actions menu, which holds this button.
            Click("Exit to Main Menu");
            WaitFor("[CASE 01");

            BeginCase1();
            Assert.Equal(session, GameManager.Instance.SessionId);
            // Clock returns int.MaxValue while the clock line is missing or unreadable, so this
            // waits for a real reading.
            WaitUntil(() => Clock() is > 0 and < int.MaxValue, "the case clock");
            // The resumed clock may not be above the saved value plus five seconds, nor below one
            // minute; with 1700 saved it must be 60 to 1705.
            Assert.InRange(Clock(), 60, left + 5);
        }

        /// <summary>
        /// Parses the "mm:ss" line under "TIME REMAINING" into seconds, for example "28:45" gives
        /// 28 × 60 + 45 = 1725; a missing or malformed line gives int.MaxValue.
        /// </summary>
        static int Clock()
        {
            var text = UIDriver.Screen().SkipWhile(line => line != "TIME REMAINING").Skip(1).FirstOrDefault() ?? "";
            var parts = text.Split(':');
            return parts.Length == 2 && int.TryParse(parts[0], out var m) && int.TryParse(parts[1], out var s) ? m * 60 + s : int.MaxValue;
        }

        [Fact]
        public void TheSeasonsFinalAccusationGivesTheSeasonVerdict()
        {
            IntoCase1();
            Click("Make an accusation");
            Accuse("Noah Bellamy");
            WaitFor("CASE SOLVED");
            // The season question is offered once case 1's verdict is shown.
            Click("Solve the Season Mystery");
            WaitFor("Who is behind The Meridian Mark?");
            Click("Hugo Lindqvist");
            Click("Submit Season Accusation");
            WaitFor("SEASON MYSTERY SOLVED");
            Assert.True(Shows("You named Hugo Lindqvist"), Screen);
        }

        [Theory]
        [InlineData(RuntimePlatform.IPhonePlayer)]
        [InlineData(RuntimePlatform.Android)]
        public void AStorePurchaseThatEndsUnpaidLeavesTheCasesLocked(RuntimePlatform platform)
        {
            // The phone platforms use the store path, and the purchase attempt ends without
            // payment.
            ToCatalog(platform);
            Click("CASE 02");
            WaitFor("Five more mysteries await.");
            Click("Unlock Cases 2–6");
            // The paywall stays up after the unpaid attempt.
            WaitFor("Five more mysteries await.");
            Click("Back to cases");
            // Back in the catalog, case 2's card still reads LOCKED.
            WaitFor("[CASE 02 | LOCKED");
        }

        [Fact]
        public void OnDesktopThePaywallSaysPurchasesAreUnavailable()
        {
            // ToCatalog defaults to the Linux player, which counts as desktop here.
            ToCatalog();
            Click("CASE 02");
            WaitFor("Purchases are not available in this build yet.");
            // Desktop shows only the notice, without an unlock button.
            Assert.False(Shows("[Unlock Cases 2–6"), Screen);
        }
    }
}
