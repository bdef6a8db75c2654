using System;
using System.IO;
using System.Linq;
using System.Threading;
using MurderMystery.Core;
using MurderMystery.Mystery;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace MurderMystery.Tests
{
    /// <summary>
    /// The game as the host starts it: the game server stand-in (started once per test run, in this
    /// process, on a free loopback port, its case clock running ClockScale times real time), the scene's
    /// one PrototypeSceneBuilder object, and the player's hands on the UI. Each Start is a fresh launch
    /// of the game; Restart launches it again on the same data folder.
    /// </summary>
    public static class GameSession
    {
        public const double ClockScale = 20;
        public const string Password = "correct-horse-7";

        static readonly Lazy<string> s_Api = new Lazy<string>(() =>
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK_SCALE", ClockScale.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var url = GameServerStandIn.Start();
            Environment.SetEnvironmentVariable(GameServerStandIn.ApiUrlVariable, url);
            return url;
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        static int s_Accounts;

        /// <summary>The server's API base URL (http://127.0.0.1:PORT/api/v1).</summary>
        public static string ApiUrl => s_Api.Value;

        /// <summary>The scene's builder of the current launch.</summary>
        public static PrototypeSceneBuilder Scene { get; private set; }

        /// <summary>The current launch's persistent data folder (PlayerPrefs, saved sign-in).</summary>
        public static string DataPath => Engine.Settings.PersistentDataPath;

        /// <summary>Launches the game on a new, empty data folder and waits for its first screen.</summary>
        public static void Start(RuntimePlatform platform = RuntimePlatform.LinuxPlayer) =>
            Launch(platform, Directory.CreateTempSubdirectory("murder-mystery-").FullName);

        /// <summary>Quits and launches the game again on the same platform and data folder.</summary>
        public static void Restart() => Launch(Engine.Settings.Platform, DataPath);

        static void Launch(RuntimePlatform platform, string dataPath)
        {
            _ = ApiUrl;
            Engine.Reset();
            InputHost.Reset();
            ForgetProcessState();
            Engine.Settings.Platform = platform;
            Engine.Settings.PersistentDataPath = dataPath;
            Engine.Boot(() => Scene = new GameObject("PrototypeSceneBuilder").AddComponent<PrototypeSceneBuilder>());
            WaitUntil(() => Shows("[Sign In]") || Shows("[CASE 01"), "the sign-in screen or the catalog");
        }

        /// <summary>What a new process starts without: PlaytestConnection's token, store and consent, the case notes.</summary>
        static void ForgetProcessState()
        {
            foreach (var field in typeof(PlaytestConnection).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, null);
            EvidenceInventory.Clear();
        }

        // ---- the player's eyes and hands ----

        /// <summary>Every line of the UI, one a line.</summary>
        public static string Screen => string.Join("\n", UIDriver.Screen());

        /// <summary>Whether some line of the UI holds the text (ignoring case).</summary>
        public static bool Shows(string text) =>
            UIDriver.Screen().Any(line => line.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Runs frames until the condition holds; fails with the screen when it does not within that many
        /// real seconds (the server's case clock runs in real time, frames may run faster).
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, float seconds = 60)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            if (!Engine.RunUntil(() => condition() || clock.Elapsed.TotalSeconds >= seconds, float.MaxValue) || !condition())
                Assert.Fail($"Waited {seconds} s for {what}. The screen:\n{Screen}");
        }

        /// <summary>Runs frames until a line of the UI holds the text.</summary>
        public static void WaitFor(string text, float seconds = 60) => WaitUntil(() => Shows(text), $"'{text}'", seconds);

        /// <summary>Clicks the button whose label holds the text, then runs a frame.</summary>
        public static void Click(string label)
        {
            Assert.True(UIDriver.Click(label), $"No button '{label}' on the screen:\n{Screen}");
            Engine.Step();
        }

        /// <summary>Types into the input field named or placeheld by <paramref name="field"/>.</summary>
        public static void Type(string field, string text) =>
            Assert.True(UIDriver.Type(field, text), $"No input field '{field}' on the screen:\n{Screen}");

        // ---- the usual ways in ----

        /// <summary>An email no other test has used.</summary>
        public static string NewEmail() =>
            $"investigator{Interlocked.Increment(ref s_Accounts)}-{Guid.NewGuid():N}@example.com";

        /// <summary>From the sign-in or create-account screen: fills in the create-account form and sends it (no wait).</summary>
        public static void SubmitNewAccount(string email, string password = Password, string confirmation = Password)
        {
            if (Shows("[New here? Create an account]")) Click("New here? Create an account");
            Type("Email", email);
            Type("Password", password);
            Type("ConfirmPassword", confirmation);
            Click("Create Account");
        }

        /// <summary>From the sign-in screen: fills in the sign-in form and sends it (no wait).</summary>
        public static void SubmitSignIn(string email, string password = Password)
        {
            Type("Email", email);
            Type("Password", password);
            Click("Sign In");
        }

        /// <summary>From the sign-in screen: creates a new account and waits for the investigator setup. Returns its email.</summary>
        public static string Register()
        {
            var email = NewEmail();
            SubmitNewAccount(email);
            WaitFor("Continue to Cases");
            return email;
        }

        /// <summary>A fresh launch, a new account, the default investigator kept: waits for the catalog. Returns the email.</summary>
        public static string ToCatalog(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            Start(platform);
            var email = Register();
            Click("Continue to Cases");
            WaitFor("[CASE 01");
            return email;
        }

        /// <summary>From the catalog: opens case 1's briefing, begins it and waits for the HUD's clock.</summary>
        public static void BeginCase1()
        {
            Click("CASE 01");
            WaitFor("Begin Investigation");
            Click("Begin Investigation");
            WaitFor("TIME REMAINING");
        }

        /// <summary>A fresh launch and account, inside case 1 with the HUD up. Returns the email.</summary>
        public static string IntoCase1()
        {
            var email = ToCatalog();
            BeginCase1();
            return email;
        }
    }
}
