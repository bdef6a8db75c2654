// Stand-in for the game server: the HTTP API the game calls (catalog, seasons, sessions, story
// events, evidence, interviews, accusations) plus the account endpoints of PlaytestConnection.
// Everything lives in memory; the cases come from GameServerData.json. Interview replies are built from the
// suspect's role, bio and the question (no AI). Billing answers unpaid: nothing is ever owned.
//
// Settings: --urls / ASPNETCORE_URLS / GAME_SERVER_URLS (default http://127.0.0.1:3999),
//           --data / GAME_SERVER_DATA (default GameServerData.json next to the binary),
//           --clock-scale / GAME_SERVER_CLOCK_SCALE (case seconds per real second, default 1).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GameServer;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
builder.WebHost.UseUrls(config["urls"] ?? config["GAME_SERVER_URLS"] ?? "http://127.0.0.1:3999");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(options =>
{
    options.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower;
    options.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
    options.SerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
});
var app = builder.Build();

var dataPath = config["data"] ?? config["GAME_SERVER_DATA"] ?? Path.Combine(AppContext.BaseDirectory, "GameServerData.json");
var clockScale = double.Parse(config["clock-scale"] ?? config["GAME_SERVER_CLOCK_SCALE"] ?? "1", CultureInfo.InvariantCulture);
var server = new Server(GameData.Load(dataPath), clockScale);
var api = app.MapGroup("/api/v1");
IResult Locked(Func<IResult> handler) { lock (server) return handler(); }

// Accounts (the endpoints PlaytestConnection defines).
api.MapPost("/account/register", (CredentialsBody body) => Locked(() => server.Register(body)));
api.MapPost("/account/login", (CredentialsBody body) => Locked(() => server.Login(body)));
api.MapGet("/account", (HttpContext http) => Locked(() => server.CurrentAccount(http)));
api.MapPost("/account/logout", (HttpContext http) => Locked(() => server.Logout(http)));
api.MapPost("/account/character", (HttpContext http, CharacterBody body) => Locked(() => server.SaveCharacter(http, body)));
api.MapPost("/account/ai-consent", (HttpContext http, ConsentBody body) => Locked(() => server.SetConsent(http, body)));
api.MapPost("/account/delete", (HttpContext http, CredentialsBody body) => Locked(() => server.DeleteAccount(http, body)));
api.MapPost("/dialogue-reports", (HttpContext http, ReportBody body) => Locked(() => server.Report(http, body)));

// Billing stand-in.
api.MapGet("/account/entitlements", (HttpContext http) => Locked(() => server.Entitlements(http)));
api.MapPost("/account/entitlements/refresh", (HttpContext http) => Locked(() => server.Entitlements(http)));
api.MapPost("/account/checkout", (HttpContext http) => Locked(() => server.Checkout(http)));
api.MapPost("/account/apple/context", (HttpContext http, AppleContextBody body) => Locked(() => server.AppleContext(http, body)));
api.MapPost("/account/apple/transactions", (HttpContext http) => Locked(() => server.StoreTransaction(http, null)));
api.MapPost("/account/google-play/transactions", (HttpContext http) => Locked(() => server.StoreTransaction(http, "UNVERIFIED")));

// Catalog and season.
api.MapGet("/scenarios", (HttpContext http) => Locked(() => server.Catalog(http)));
api.MapGet("/seasons/{key}", (HttpContext http, string key) => Locked(() => server.Season(http, key)));
api.MapGet("/seasons/{key}/progress", (HttpContext http, string key) => Locked(() => server.SeasonProgress(http, key)));
api.MapPost("/seasons/{key}/accusation", (HttpContext http, string key, MetaAccusationBody body) => Locked(() => server.MetaAccusation(http, key, body)));

// Sessions.
api.MapPost("/sessions", (HttpContext http, CreateSessionBody body) => Locked(() => server.CreateSession(http, body)));
api.MapPost("/sessions/{sid:int}/start", (HttpContext http, int sid, PlayerBody body) => Locked(() => server.Start(http, sid, body)));
api.MapPost("/sessions/{sid:int}/clock", (HttpContext http, int sid, ClockBody body) => Locked(() => server.Clock(http, sid, body)));
api.MapGet("/sessions/{sid:int}/state", (HttpContext http, int sid, string player_id) => Locked(() => server.State(http, sid, player_id)));
api.MapPost("/sessions/{sid:int}/accusation", (HttpContext http, int sid, AccusationBody body) => Locked(() => server.Accuse(http, sid, body)));
api.MapPost("/sessions/{sid:int}/discoveries/{key}", (HttpContext http, int sid, string key, PlayerBody body) => Locked(() => server.Discover(http, sid, key, body)));
api.MapPost("/sessions/{sid:int}/puzzles/{id}", (HttpContext http, int sid, string id, PuzzleBody body) => Locked(() => server.SolvePuzzle(http, sid, id, body)));
api.MapPost("/sessions/{sid:int}/npcs/{npcId:int}/dialogue", (HttpContext http, int sid, int npcId, DialogueBody body) => Locked(() => server.Ask(http, sid, npcId, body)));
api.MapGet("/sessions/{sid:int}/npcs/{npcId:int}/dialogue", (HttpContext http, int sid, int npcId, string player_id) => Locked(() => server.History(http, sid, npcId, player_id)));
api.MapGet("/sessions/{sid:int}/players/{pid}/conversations", (HttpContext http, int sid, string pid) => Locked(() => server.Conversations(http, sid, pid)));

app.Run();

// ---- request bodies (snake_case on the wire) ----

record CredentialsBody(string Email, string Password, string PasswordConfirmation);
record CharacterBody(bool OnboardingCompleted, string DisplayName, int SilhouetteIndex, int HatIndex,
    int HatColorIndex, int OutfitIndex, int TrouserIndex);
record ConsentBody(bool Allowed);
record ReportBody(int MessageId, string Reason);
record AppleContextBody(string SignedAppTransaction);
record MetaAccusationBody(string DeviceId, int CharacterId);
record CreateSessionBody(string DeviceId, string DisplayName, int ScenarioId);
record PlayerBody(string PlayerId);
record ClockBody(string PlayerId, bool Running);
record AccusationBody(string PlayerId, int NpcId, bool RevealSolution);
record PuzzleBody(string PlayerId, int[] Values, int[] Order, bool Prepared, bool Examined, float Probe,
    string Power, string Water, string Drum);
record DialogueBody(string PlayerId, string Message);

sealed class Server(GameData data, double clockScale)
{
    readonly Dictionary<string, Account> _accounts = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, Account> _tokens = [];
    readonly Dictionary<int, Session> _sessions = [];
    readonly Dictionary<int, Session> _messageSessions = [];
    readonly List<(Account Account, int MessageId, string Reason)> _reports = [];
    int _nextAccount = 1, _nextSession = 1, _nextPlayer = 1, _nextMessage = 1;

    static IResult Fail(int status, string text) => Results.Text(text, "text/plain; charset=utf-8", Encoding.UTF8, status);
    static string Time(DateTimeOffset? at) => at?.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
    static readonly IResult SignedOut = Fail(401, "Your sign-in has expired. Please sign in again.");

    // ---- accounts ----

    Account Auth(HttpContext http)
    {
        var header = http.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) &&
               _tokens.TryGetValue(header["Bearer ".Length..].Trim(), out var account) ? account : null;
    }

    static byte[] Hash(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);

    object AccountView(Account account, string token = null) => new
    {
        token,
        email = account.Email,
        ai_consent = account.AiConsent,
        character = account.Character,
    };

    IResult SignIn(Account account)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        _tokens[token] = account;
        return Results.Json(AccountView(account, token));
    }

    public IResult Register(CredentialsBody body)
    {
        var email = body?.Email?.Trim() ?? "";
        if (email.Length < 3 || !email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
            return Fail(422, "Enter a valid email address.");
        if ((body.Password ?? "").Length < 8) return Fail(422, "Use at least 8 characters for your password.");
        if (body.Password != body.PasswordConfirmation) return Fail(422, "The passwords do not match.");
        if (_accounts.ContainsKey(email)) return Fail(409, "An account with this email already exists. Sign in instead.");
        var salt = RandomNumberGenerator.GetBytes(16);
        var account = new Account
        {
            Id = _nextAccount++, Email = email, Salt = salt, PasswordHash = Hash(body.Password, salt),
            AppleAccountToken = Guid.NewGuid().ToString(),
        };
        _accounts[email] = account;
        return SignIn(account);
    }

    public IResult Login(CredentialsBody body)
    {
        if (string.IsNullOrWhiteSpace(body?.Email) || string.IsNullOrEmpty(body.Password))
            return Fail(422, "Enter your email address and password.");
        if (!_accounts.TryGetValue(body.Email.Trim(), out var account) ||
            !CryptographicOperations.FixedTimeEquals(Hash(body.Password, account.Salt), account.PasswordHash))
            return Fail(401, "The email or password is incorrect.");
        return SignIn(account);
    }

    public IResult CurrentAccount(HttpContext http) =>
        Auth(http) is { } account ? Results.Json(AccountView(account)) : SignedOut;

    public IResult Logout(HttpContext http)
    {
        var header = http.Request.Headers.Authorization.ToString();
        if (header.StartsWith("Bearer ", StringComparison.Ordinal)) _tokens.Remove(header["Bearer ".Length..].Trim());
        return Results.Json(new { signed_out = true });
    }

    public IResult SaveCharacter(HttpContext http, CharacterBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        if (string.IsNullOrWhiteSpace(body?.DisplayName)) return Fail(422, "Give your investigator a name.");
        account.Character = body with { DisplayName = body.DisplayName.Trim() };
        return Results.Json(AccountView(account));
    }

    public IResult SetConsent(HttpContext http, ConsentBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        account.AiConsent = body?.Allowed == true;
        return Results.Json(AccountView(account));
    }

    public IResult DeleteAccount(HttpContext http, CredentialsBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        if (!CryptographicOperations.FixedTimeEquals(Hash(body?.Password, account.Salt), account.PasswordHash))
            return Fail(403, "The password is incorrect. Your account was not deleted.");
        _accounts.Remove(account.Email);
        foreach (var token in _tokens.Where(pair => pair.Value == account).Select(pair => pair.Key).ToList())
            _tokens.Remove(token);
        foreach (var session in _sessions.Values.Where(session => session.Account == account).ToList())
            _sessions.Remove(session.Id);
        foreach (var message in _messageSessions.Where(pair => pair.Value.Account == account).Select(pair => pair.Key).ToList())
            _messageSessions.Remove(message);
        _reports.RemoveAll(report => report.Account == account);
        return Results.Json(new { deleted = true });
    }

    public IResult Report(HttpContext http, ReportBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        if (body?.Reason is not ("offensive" or "unsafe" or "other")) return Fail(422, "Choose a reason for the report.");
        if (!_messageSessions.TryGetValue(body.MessageId, out var session) || session.Account != account)
            return Fail(404, "That reply could not be found.");
        _reports.Add((account, body.MessageId, body.Reason));
        return Results.Json(new { status = "received" }, statusCode: 201);
    }

    // ---- billing stand-in: answers unpaid ----

    static bool Owns(Account account, string entitlement) => false;

    object EntitlementsView(Account account) => new
    {
        season_one = new
        {
            billing_environment = data.Billing.BillingEnvironment,
            entitlement_key = data.Billing.EntitlementKey,
            owned = Owns(account, data.Billing.EntitlementKey),
            title = data.Billing.Title,
            price_label = data.Billing.PriceLabel,
            checkout_available = false,
        },
        apple_app_account_token = account.AppleAccountToken,
        google_play_account_id = "account-" + account.Id,
        google_play_available = true,
        google_play_environment = data.Billing.BillingEnvironment,
        account_email = account.Email,
    };

    public IResult Entitlements(HttpContext http) =>
        Auth(http) is { } account ? Results.Json(EntitlementsView(account)) : SignedOut;

    public IResult Checkout(HttpContext http) =>
        Auth(http) is null ? SignedOut : Fail(503, "Checkout is not available on this server.");

    public IResult AppleContext(HttpContext http, AppleContextBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        if (string.IsNullOrWhiteSpace(body?.SignedAppTransaction))
            return Results.Json(new { error = "Your App Store account could not be verified. Try Restore purchases." }, statusCode: 422);
        return Results.Json(EntitlementsView(account));
    }

    public IResult StoreTransaction(HttpContext http, string purchaseState) =>
        Auth(http) is null ? SignedOut : Results.Json(new
        {
            verified = false,
            error = "This server cannot verify store purchases, so nothing was unlocked.",
            purchase_state = purchaseState,
        }, statusCode: 422);

    // ---- catalog and season ----

    SeasonData SeasonOf(ScenarioData scenario) => data.Seasons.FirstOrDefault(season => season.Key == scenario.SeasonKey);

    bool NeedsUnlock(Account account, ScenarioData scenario) =>
        scenario.RequiredEntitlement != null && !Owns(account, scenario.RequiredEntitlement);

    object Summary(ScenarioData s, Account account) => new
    {
        id = s.Id, title = s.Title, setting = s.Setting, briefing = s.Briefing, victim_name = s.VictimName,
        environment_key = s.EnvironmentKey, duration_seconds = s.DurationSeconds, catalog_position = s.CatalogPosition,
        season_id = SeasonOf(s)?.Id ?? 0, season_key = s.SeasonKey, season_title = SeasonOf(s)?.Title,
        episode_number = s.EpisodeNumber, episode_key = s.EpisodeKey, release_status = s.ReleaseStatus,
        releases_at = s.ReleasesAt, npc_count = s.Npcs.Length,
        purchase_required = NeedsUnlock(account, s), required_entitlement = s.RequiredEntitlement,
    };

    object ScenarioView(ScenarioData s) => new
    {
        id = s.Id, title = s.Title, setting = s.Setting, briefing = s.Briefing, victim_name = s.VictimName,
        environment_key = s.EnvironmentKey, duration_seconds = s.DurationSeconds, catalog_position = s.CatalogPosition,
        season_id = SeasonOf(s)?.Id ?? 0, season_key = s.SeasonKey, season_title = SeasonOf(s)?.Title,
        episode_number = s.EpisodeNumber, episode_key = s.EpisodeKey, release_status = s.ReleaseStatus,
        releases_at = s.ReleasesAt, npc_count = s.Npcs.Length,
        npcs = s.Npcs.Select(npc => new
        {
            id = npc.Id, name = npc.Name, role = npc.Role, public_bio = npc.PublicBio, position_index = npc.PositionIndex,
        }),
    };

    static object CharacterView(CharacterData c) => new
    {
        id = c.Id, key = c.Key, name = c.Name, public_bio = c.PublicBio,
        appearance_count = c.EpisodeNumbers.Length, episode_numbers = c.EpisodeNumbers,
    };

    public IResult Catalog(HttpContext http)
    {
        var account = Auth(http);
        return Results.Json(new { scenarios = data.Scenarios.OrderBy(s => s.CatalogPosition).Select(s => Summary(s, account)) });
    }

    public IResult Season(HttpContext http, string key)
    {
        var season = data.Seasons.FirstOrDefault(s => s.Key == key);
        if (season == null) return Fail(404, "That season does not exist.");
        var account = Auth(http);
        var episodes = data.Scenarios.Where(s => s.SeasonKey == key).OrderBy(s => s.EpisodeNumber).ToList();
        return Results.Json(new
        {
            id = season.Id, key = season.Key, title = season.Title, synopsis = season.Synopsis, status = season.Status,
            catalog_position = season.CatalogPosition, expected_episode_count = season.ExpectedEpisodeCount,
            released_episode_count = episodes.Count(s => s.ReleaseStatus == "released"),
            meta_mystery = new { title = season.MetaMystery.Title, briefing = season.MetaMystery.Briefing },
            episodes = episodes.Select(s => Summary(s, account)),
            recurring_characters = season.Characters.Where(c => c.Recurring).Select(CharacterView),
            meta_suspects = season.Characters.Where(c => c.MetaSuspect).Select(CharacterView),
        });
    }

    object Progress(SeasonData season, Account account)
    {
        var completions = account.Completions.Where(c => data.Scenarios.Any(s => s.Id == c.ScenarioId && s.SeasonKey == season.Key))
            .GroupBy(c => c.ScenarioId).Select(group => group.First()).ToList();
        var clues = account.Clues.Where(c => data.Scenarios.Any(s => s.Id == c.ScenarioId && s.SeasonKey == season.Key)).ToList();
        return new
        {
            season_id = season.Id, season_key = season.Key, player_id = account.Id,
            status = account.MetaAccusation != null ? "completed" : completions.Count == 0 ? "not_started" : "in_progress",
            episodes_completed = completions.Count, episodes_required = season.EpisodesRequired,
            clues_discovered = clues.Count,
            meta_accusation_available = account.MetaAccusation == null && completions.Count >= season.EpisodesRequired,
            meta_accusation = account.MetaAccusation,
            completed_episodes = completions.Select(c => new
            {
                scenario_id = c.ScenarioId, episode_number = c.EpisodeNumber, correct = c.Correct, completed_at = Time(c.At),
            }).ToList(),
            clues = clues.Select(ClueView).ToList(),
        };
    }

    static object ClueView((ClueData Clue, int EpisodeNumber, int ScenarioId, DateTimeOffset At) c) => new
    {
        optional = false, id = c.Clue.Id, key = c.Clue.Key, title = c.Clue.Title, description = c.Clue.Description,
        episode_number = c.EpisodeNumber, scenario_id = c.ScenarioId, discovered_at = Time(c.At),
    };

    public IResult SeasonProgress(HttpContext http, string key)
    {
        if (Auth(http) is not { } account) return SignedOut;
        var season = data.Seasons.FirstOrDefault(s => s.Key == key);
        return season == null ? Fail(404, "That season does not exist.") : Results.Json(Progress(season, account));
    }

    public IResult MetaAccusation(HttpContext http, string key, MetaAccusationBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        var season = data.Seasons.FirstOrDefault(s => s.Key == key);
        if (season == null) return Fail(404, "That season does not exist.");
        if (account.MetaAccusation != null) return Results.Json(account.MetaAccusation);
        var completed = account.Completions.Select(c => c.ScenarioId).Distinct()
            .Count(id => data.Scenarios.Any(s => s.Id == id && s.SeasonKey == key));
        if (completed < season.EpisodesRequired)
            return Fail(409, $"Complete {season.EpisodesRequired - completed} more episode(s) before the final accusation.");
        var accused = season.Characters.FirstOrDefault(c => c.Id == body?.CharacterId && c.MetaSuspect);
        if (accused == null) return Fail(422, "Choose one of the season's suspects.");
        var culprit = season.Characters.First(c => c.Id == season.CulpritCharacterId);
        var correct = accused == culprit;
        account.MetaAccusation = new
        {
            correct, outcome = correct ? "won" : "lost",
            accused = CharacterView(accused), culprit = CharacterView(culprit),
            reveal = RevealView(season.Reveal), submitted_at = Time(DateTimeOffset.UtcNow),
        };
        return Results.Json(account.MetaAccusation);
    }

    static object RevealView(RevealData reveal) => new
    {
        title = reveal.Title, summary = reveal.Summary, murder_method = reveal.MurderMethod, timeline = reveal.Timeline,
    };

    // ---- sessions ----

    public IResult CreateSession(HttpContext http, CreateSessionBody body)
    {
        if (Auth(http) is not { } account) return SignedOut;
        // The lobby sends no scenario: it gets the first free case.
        var scenario = body?.ScenarioId > 0
            ? data.Scenarios.FirstOrDefault(s => s.Id == body.ScenarioId)
            : data.Scenarios.OrderBy(s => s.CatalogPosition).FirstOrDefault(s => s.RequiredEntitlement == null);
        if (scenario == null) return Fail(404, "That case does not exist.");
        if (NeedsUnlock(account, scenario)) return Fail(403, "This case needs the Cases 2–6 unlock.");
        // An unfinished investigation of the same case is resumed.
        var session = _sessions.Values.FirstOrDefault(s => s.Account == account && s.Scenario == scenario && !s.Finished);
        if (session == null)
        {
            session = new Session
            {
                Id = _nextSession++, PlayerId = _nextPlayer++, Account = account, Scenario = scenario,
                RoomCode = new string(Enumerable.Range(0, 6).Select(_ => (char)('A' + RandomNumberGenerator.GetInt32(26))).ToArray()),
            };
            _sessions[session.Id] = session;
        }
        session.DeviceId = body?.DeviceId;
        session.DisplayName = body?.DisplayName;
        return Results.Json(new
        {
            session_id = session.Id, room_code = session.RoomCode, player_id = session.PlayerId,
            scenario = ScenarioView(scenario),
        });
    }

    /// <summary>Finds the caller's session; a player id, when given, must be the session's.</summary>
    IResult Find(HttpContext http, int sid, string playerId, out Session session)
    {
        session = null;
        if (Auth(http) is not { } account) return SignedOut;
        if (!_sessions.TryGetValue(sid, out session) || session.Account != account)
            return Fail(404, "This investigation could not be found.");
        if (playerId != null && playerId != session.PlayerId.ToString(CultureInfo.InvariantCulture))
            return Fail(404, "This player is not part of the investigation.");
        if (NeedsUnlock(account, session.Scenario)) return Fail(403, "This case needs the Cases 2–6 unlock.");
        return null;
    }

    double Elapsed(Session s, DateTimeOffset now)
    {
        var running = s.RunningSince is { } since ? (now - since).TotalSeconds * clockScale : 0;
        return Math.Min(s.Scenario.DurationSeconds, s.ElapsedBeforeRun + running);
    }

    static string Status(Session s, double elapsed) =>
        s.Finished ? "finished" : elapsed >= s.Scenario.DurationSeconds ? "accusation" : "playing";

    /// <summary>The story events released so far, by elapsed case time; their evidence joins the case.</summary>
    List<EventData> Released(Session s, DateTimeOffset now)
    {
        if (s.StartedAt == null) return [];
        var elapsed = Elapsed(s, now);
        var released = s.Scenario.Events.Where(e => e.AtSeconds <= elapsed).OrderBy(e => e.AtSeconds).ToList();
        foreach (var storyEvent in released)
        {
            s.ReleasedAt.TryAdd(storyEvent.Id, now);
            if (storyEvent.GrantEvidenceKey != null) s.Evidence.Add(storyEvent.GrantEvidenceKey);
        }
        return released;
    }

    object EventView(Session s, EventData e)
    {
        var evidence = s.Scenario.Evidence.FirstOrDefault(item => item.Key == e.GrantEvidenceKey);
        return new
        {
            id = e.Id, key = e.Key, kind = e.Kind, title = e.Title, description = e.Description, location = e.Location,
            affected_npc_id = e.AffectedNpcId, occurred_at = Time(s.ReleasedAt[e.Id]),
            effects = new
            {
                npc_state = e.NpcState, visual = e.Visual, grant_evidence_key = e.GrantEvidenceKey,
                evidence_name = evidence?.Name, evidence_description = evidence?.Description,
                evidence_source = evidence?.Source, final_warning = e.FinalWarning,
                npc_states = e.NpcStates.Select(state => new { npc_id = state.NpcId, state = state.State }),
            },
        };
    }

    object StateView(Session s, bool start)
    {
        var now = DateTimeOffset.UtcNow;
        var events = Released(s, now).Select(e => EventView(s, e)).ToList();
        var elapsed = Elapsed(s, now);
        var status = Status(s, elapsed);
        var remaining = (float)Math.Max(0, s.Scenario.DurationSeconds - elapsed);
        var running = s.RunningSince != null && status == "playing";
        if (start)
            return new
            {
                status, started_at = Time(s.StartedAt), duration_seconds = s.Scenario.DurationSeconds,
                remaining_seconds = remaining, clock_running = running, events,
            };
        return new
        {
            status, started_at = Time(s.StartedAt), ended_at = Time(s.EndedAt), elapsed_seconds = (int)elapsed,
            remaining_seconds = remaining, clock_running = running, accusation_available = !s.Finished,
            accusation = s.FinalResult, events,
        };
    }

    public IResult Start(HttpContext http, int sid, PlayerBody body)
    {
        if (Find(http, sid, body?.PlayerId ?? "", out var s) is { } failure) return failure;
        if (s.StartedAt == null)
        {
            s.StartedAt = DateTimeOffset.UtcNow;
            s.RunningSince = s.StartedAt;
        }
        return Results.Json(StateView(s, start: true));
    }

    public IResult Clock(HttpContext http, int sid, ClockBody body)
    {
        if (Find(http, sid, body?.PlayerId ?? "", out var s) is { } failure) return failure;
        var now = DateTimeOffset.UtcNow;
        if (s.StartedAt != null && !s.Finished)
        {
            if (body.Running && s.RunningSince == null) s.RunningSince = now;
            else if (!body.Running && s.RunningSince != null)
            {
                s.ElapsedBeforeRun = Elapsed(s, now);
                s.RunningSince = null;
            }
        }
        return Results.Json(StateView(s, start: false));
    }

    public IResult State(HttpContext http, int sid, string playerId) =>
        Find(http, sid, playerId ?? "", out var s) is { } failure ? failure : Results.Json(StateView(s, start: false));

    static object NpcView(NpcData npc) => new { id = npc.Id, name = npc.Name, role = npc.Role };

    public IResult Accuse(HttpContext http, int sid, AccusationBody body)
    {
        if (Find(http, sid, body?.PlayerId ?? "", out var s) is { } failure) return failure;
        if (s.Finished) return Results.Json(s.FinalResult);
        var accused = s.Scenario.Npcs.FirstOrDefault(npc => npc.Id == body.NpcId);
        if (accused == null) return Fail(422, "Choose one of this case's suspects.");
        var correct = accused.Id == s.Scenario.CulpritNpcId;
        if (!correct && !body.RevealSolution)
            return Results.Json(new
            {
                outcome = "wrong", correct = false, accused = NpcView(accused), can_reveal = true, can_guess_again = true,
                new_season_clues = Array.Empty<object>(),
            });

        var now = DateTimeOffset.UtcNow;
        s.ElapsedBeforeRun = Elapsed(s, now);
        s.RunningSince = null;
        s.Finished = true;
        s.EndedAt = now;
        var account = s.Account;
        if (!account.Completions.Any(c => c.ScenarioId == s.Scenario.Id))
            account.Completions.Add(new Completion(s.Scenario.Id, s.Scenario.EpisodeNumber, correct, now));
        var newClues = new List<object>();
        if (s.Scenario.SeasonClue is { } clue && !account.Clues.Any(c => c.Clue.Key == clue.Key))
        {
            account.Clues.Add((clue, s.Scenario.EpisodeNumber, s.Scenario.Id, now));
            newClues.Add(ClueView(account.Clues[^1]));
        }
        var season = SeasonOf(s.Scenario);
        s.FinalResult = new
        {
            outcome = correct ? "won" : "lost", correct, accused = NpcView(accused),
            killer = NpcView(s.Scenario.Npcs.First(npc => npc.Id == s.Scenario.CulpritNpcId)),
            reveal = RevealView(s.Scenario.Reveal), can_reveal = false, can_guess_again = false,
            season_progress = season == null ? null : Progress(season, account), new_season_clues = newClues,
        };
        return Results.Json(s.FinalResult);
    }

    static object EvidenceView(EvidenceData e) => new { key = e.Key, name = e.Name, description = e.Description, source = e.Source };

    IResult Grant(Session s, string key)
    {
        var evidence = s.Scenario.Evidence.FirstOrDefault(item => item.Key == key);
        if (evidence == null) return Fail(404, "There is no such evidence in this case.");
        s.Evidence.Add(key);
        return Results.Json(new { evidence = EvidenceView(evidence) });
    }

    public IResult Discover(HttpContext http, int sid, string key, PlayerBody body)
    {
        if (Find(http, sid, body?.PlayerId ?? "", out var s) is { } failure) return failure;
        if (s.Finished) return Fail(409, "This investigation has ended.");
        return Grant(s, key == "torn-manifest" ? "torn_cargo_manifest" : key);
    }

    public IResult SolvePuzzle(HttpContext http, int sid, string id, PuzzleBody body)
    {
        if (Find(http, sid, id == "laundry" ? body?.PlayerId ?? "" : null, out var s) is { } failure) return failure;
        if (s.Finished) return Fail(409, "This investigation has ended.");
        var puzzle = s.Scenario.Puzzles.FirstOrDefault(p => p.Id == id);
        if (puzzle == null) return Fail(404, "There is no such puzzle in this case.");
        if (id == "laundry" ? body.Power != "off" || body.Water != "drain" || body.Drum != "park"
                            : !body.Prepared || !body.Examined)
            return Fail(422, id == "laundry" ? "The machine is not safe to open yet." : "The reconstruction is not finished.");
        return Grant(s, puzzle.EvidenceKey);
    }

    string NpcState(Session s, int npcId)
    {
        string state = "Alive";
        foreach (var e in Released(s, DateTimeOffset.UtcNow))
        {
            if (e.AffectedNpcId == npcId && e.NpcState != null) state = e.NpcState;
            foreach (var change in e.NpcStates.Where(change => change.NpcId == npcId)) state = change.State;
        }
        return state;
    }

    public IResult Ask(HttpContext http, int sid, int npcId, DialogueBody body)
    {
        if (Find(http, sid, body?.PlayerId ?? "", out var s) is { } failure) return failure;
        if (s.Finished) return Fail(409, "This investigation has ended.");
        if (!s.Account.AiConsent) return Fail(403, "Allow AI interviews before sending a question.");
        var npc = s.Scenario.Npcs.FirstOrDefault(n => n.Id == npcId);
        if (npc == null) return Fail(404, "That person is not part of this case.");
        if (NpcState(s, npcId) is "Dead" or "Missing")
            return Fail(409, npc.Name + " cannot answer any more questions.");
        var question = body.Message?.Trim() ?? "";
        if (question.Length == 0) return Fail(422, "Ask a question first.");
        if (question.Length > 500) question = question[..500];

        var reply = Replies.Build(s.Scenario, npc, question, out var evidenceKey);
        var granted = new List<object>();
        if (evidenceKey != null && s.Evidence.Add(evidenceKey) &&
            s.Scenario.Evidence.FirstOrDefault(item => item.Key == evidenceKey) is { } evidence)
            granted.Add(EvidenceView(evidence));

        var now = DateTimeOffset.UtcNow;
        if (!s.Conversations.TryGetValue(npcId, out var messages)) s.Conversations[npcId] = messages = [];
        messages.Add(new Message(_nextMessage++, "player", question, now));
        var answer = new Message(_nextMessage++, "npc", reply, now);
        messages.Add(answer);
        _messageSessions[answer.Id] = s;
        return Results.Json(new
        {
            npc_response = reply, message_id = answer.Id,
            conversation_turn = messages.Count(m => m.Role == "player"), evidence = granted,
        });
    }

    public IResult History(HttpContext http, int sid, int npcId, string playerId)
    {
        if (Find(http, sid, playerId ?? "", out var s) is { } failure) return failure;
        var messages = s.Conversations.GetValueOrDefault(npcId) ?? [];
        return Results.Json(new
        {
            turn_count = messages.Count(m => m.Role == "player"),
            messages = messages.Select(m => new { id = m.Id, role = m.Role, content = m.Content, created_at = Time(m.CreatedAt) }).ToList(),
        });
    }

    public IResult Conversations(HttpContext http, int sid, string pid)
    {
        if (Find(http, sid, pid ?? "", out var s) is { } failure) return failure;
        return Results.Json(new
        {
            conversations = s.Conversations.Select(pair => new
            {
                npc_id = pair.Key, turn_count = pair.Value.Count(m => m.Role == "player"),
                updated_at = Time(pair.Value[^1].CreatedAt),
            }).ToList(),
        });
    }
}

/// <summary>Interview replies without AI: chosen from the suspect's role, bio and lines by the question's words.</summary>
static class Replies
{
    static bool Mentions(string question, IEnumerable<string> words) =>
        words.Any(word => question.Contains(word, StringComparison.OrdinalIgnoreCase));

    public static string Build(ScenarioData scenario, NpcData npc, string question, out string evidenceKey)
    {
        evidenceKey = null;
        var q = " " + question + " ";
        var role = npc.Role.ToLowerInvariant();
        var aRole = ("aeiou".Contains(role[0]) ? "an " : "a ") + role;
        var hint = npc.Clue is { Keywords.Length: > 0 } clue ? $" If you want something useful, ask me about the {clue.Keywords[0]}." : "";
        if (npc.Clue != null && Mentions(q, npc.Clue.Keywords))
        {
            evidenceKey = npc.Clue.EvidenceKey;
            return npc.Clue.Line;
        }
        if (Mentions(q, ["where were", "where was", "alibi", "last night", "tonight", "at the time", "when did", "doing", "midnight"]))
            return npc.Alibi ?? $"Where {aRole} ought to be, detective: at my post, all evening.";
        var victimWords = scenario.VictimName.Split(' ').Where(word => word.Length > 2 && char.IsUpper(word[0]));
        if (Mentions(q, victimWords.Concat(["victim", "murder", "kill", "dead", "body", "death"])))
            return $"{scenario.VictimName}? I knew them the way {aRole} knows anyone here: by their habits and their moods. " +
                   "Whoever did this knew this place well, and knew when no one would be watching." + hint;
        if (Mentions(q, ["who are you", "yourself", "your job", "your work", "what do you do", "your role", "how long"]))
            return $"I'm {npc.Name}, the {role}. {npc.PublicBio}";
        if (Mentions(q, ["who did", "who killed", "suspect", "do you think", "anyone", "someone", "trust"]))
            return "I won't point at anyone without proof, detective. Ask me what I saw, and check it against what you find." + hint;
        if (Mentions(q, [" hello ", " hi ", "good evening", "good morning", "greetings", " hey "]))
            return $"Good evening, detective. I'm {npc.Name}. Ask what you must." + hint;
        var quoted = question.Length > 60 ? question[..57].TrimEnd() + "..." : question;
        return $"\"{quoted}\" That is not something {aRole} has much to say about. {npc.PublicBio}" + hint;
    }
}
