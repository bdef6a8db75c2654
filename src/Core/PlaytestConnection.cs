using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace MurderMystery.Core
{
    /// <summary>
    /// The signed-in account and the transport of every server call. The account token is kept
    /// per API origin by an IAccountSessionStore, so a restart restores the sign-in. Each task
    /// returns null on success, else the text the player reads.
    /// </summary>
    public static class PlaytestConnection
    {
        /// <summary>The settings that point the game at a server: argument first, then variable.</summary>
        const string ApiUrlArgument = "--api-url";
        const string ApiUrlVariable = "MURDER_MYSTERY_API_URL";
        const string Unreachable = "The game server could not be reached. Please try again.";

        static string _token;
        static IAccountSessionStore _store;

        /// <summary>The API base URL from the settings, or null so GameManager's serialised URL stands.</summary>
        public static string ApiBaseUrl
        {
            get
            {
                string url = null;
                var args = Environment.GetCommandLineArgs();
                for (int i = 0; i + 1 < args.Length; i++)
                    if (args[i] == ApiUrlArgument) url = args[i + 1];
                url ??= Environment.GetEnvironmentVariable(ApiUrlVariable);
                return string.IsNullOrWhiteSpace(url) ? null : url.Trim().TrimEnd('/');
            }
        }

        /// <summary>This build is not a numbered release, so the macOS release updater stays off.</summary>
        public static int ReleaseBuildNumber => 0;

        public static bool IsAuthenticated => _token != null;

        /// <summary>The account's consent to AI interviews, as the server last reported it.</summary>
        public static bool AiConsent { get; private set; }

        static string Api => GameManager.Instance != null ? GameManager.Instance.ApiBaseUrl : ApiBaseUrl;

        /// <summary>The keychain on macOS; PlayerPrefs everywhere else.</summary>
        static IAccountSessionStore Store => _store ??=
            Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor
                ? new MacAccountSessionStore()
                : new PlayerPrefsAccountSessionStore();

        [Serializable] sealed class AccountResponse
        {
            public string token;
            public bool ai_consent;
            public CharacterProfileDto character;
        }
        [Serializable] sealed class CredentialsRequest { public string email, password, password_confirmation; }
        [Serializable] sealed class ConsentRequest { public bool allowed; }
        [Serializable] sealed class ReportRequest { public int message_id; public string reason; }

        /// <summary>Attaches the account token and starts the request; callers poll isDone.</summary>
        public static UnityWebRequestAsyncOperation Send(UnityWebRequest request)
        {
            if (_token != null) request.SetRequestHeader("Authorization", "Bearer " + _token);
            return request.SendWebRequest();
        }

        /// <summary>
        /// Checks a saved token with the server. No saved token, or one the server refuses, leaves
        /// the player signed out without an error; only an unreachable server reports one.
        /// </summary>
        public static async Task<string> RestoreSession()
        {
            var api = Api;
            var token = api == null ? null : Store.Read(api);
            if (string.IsNullOrEmpty(token)) return null;
            _token = token;
            using var request = await Call("GET", "/account", null);
            if (request.result == UnityWebRequest.Result.Success)
            {
                Apply(request.downloadHandler.text);
                return null;
            }
            _token = null;
            if (request.responseCode != 401)
                return "Your saved sign-in could not be checked. " + Unreachable;
            ClearSession();
            return null;
        }

        public static Task<string> Authenticate(string email, string password, string confirmation, bool register)
        {
            var body = JsonUtility.ToJson(new CredentialsRequest
            {
                email = email?.Trim(),
                password = password,
                password_confirmation = register ? confirmation : null,
            });
            return Post(register ? "/account/register" : "/account/login", body,
                register ? "Your account could not be created. Please try again." : "Unable to sign in. Please try again.",
                Apply);
        }

        /// <summary>Ends the sign-in on the server when it can be reached, and here in any case.</summary>
        public static async Task Logout()
        {
            if (_token != null) await Post("/account/logout", "{}", null, null);
            ClearSession();
        }

        /// <summary>Forgets the token, the consent and the local investigator.</summary>
        public static void ClearSession()
        {
            var api = Api;
            _token = null;
            AiConsent = false;
            if (api != null) Store.Delete(api);
            PlayerCharacterProfile.CreateDefault().Save();
        }

        public static Task<string> SetAiConsent(bool allowed) =>
            Post("/account/ai-consent", JsonUtility.ToJson(new ConsentRequest { allowed = allowed }),
                "Your choice could not be saved. Please try again.", Apply);

        public static Task<string> SaveCharacter(PlayerCharacterProfile profile) =>
            Post("/account/character", JsonUtility.ToJson(CharacterProfileDto.FromProfile(profile)),
                "Your character could not be saved. Please try again.", _ => profile.Save());

        public static Task<string> DeleteAccount(string password) =>
            Post("/account/delete", JsonUtility.ToJson(new CredentialsRequest { password = password }),
                "Your account could not be deleted. Please try again.", _ => ClearSession());

        public static Task<string> ReportDialogue(int messageId, string reason)
        {
            if (messageId <= 0) return Task.FromResult("This reply cannot be reported.");
            return Post("/dialogue-reports", JsonUtility.ToJson(new ReportRequest { message_id = messageId, reason = reason }),
                "The report could not be sent. Please try again.", null);
        }

        /// <summary>Keeps what an account response carries: the token (on sign-in), the consent and the investigator.</summary>
        static void Apply(string json)
        {
            var account = JsonUtility.FromJson<AccountResponse>(json);
            if (account == null) throw new InvalidOperationException("The account response was empty.");
            if (!string.IsNullOrEmpty(account.token))
            {
                _token = account.token;
                Store.Save(Api, _token);
            }
            if (_token == null) throw new InvalidOperationException("The account response carried no sign-in.");
            AiConsent = account.ai_consent;
            (account.character ?? new CharacterProfileDto()).ToProfile().Save();
        }

        static async Task<string> Post(string path, string json, string fallback, Action<string> succeeded)
        {
            try
            {
                using var request = await Call("POST", path, json);
                if (request.result != UnityWebRequest.Result.Success) return Failure(request, fallback);
                succeeded?.Invoke(request.downloadHandler.text);
                return null;
            }
            catch (Exception error)
            {
                Debug.LogWarning("[PlaytestConnection] " + error.Message);
                return fallback;
            }
        }

        static async Task<UnityWebRequest> Call(string method, string path, string json)
        {
            var api = Api;
            if (api == null) throw new InvalidOperationException("No game server address is configured.");
            var request = new UnityWebRequest(api + path, method)
            {
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 15,
            };
            if (json != null)
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                request.SetRequestHeader("Content-Type", "application/json");
            }
            var operation = Send(request);
            while (!operation.isDone) await Task.Yield();
            return request;
        }

        /// <summary>The server's own short text when it sent one; a refused token also ends the sign-in here.</summary>
        static string Failure(UnityWebRequest request, string fallback)
        {
            if (request.result == UnityWebRequest.Result.ConnectionError) return Unreachable;
            if (request.responseCode == 401 && IsAuthenticated) ClearSession();
            var text = request.downloadHandler?.text;
            return !string.IsNullOrWhiteSpace(text) && text.Length < 300 ? text.Trim() : fallback;
        }
    }
}
