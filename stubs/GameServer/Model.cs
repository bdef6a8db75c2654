// Stand-in for the game server: the shape of its data file (GameServerData.json) and its in-memory state.
using System.Text.Json;

namespace GameServer;

// ---- GameServerData.json (snake_case keys) ----

sealed class GameData
{
    public BillingData Billing { get; set; }
    public SeasonData[] Seasons { get; set; } = [];
    public ScenarioData[] Scenarios { get; set; } = [];

    public static GameData Load(string path)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            ReadCommentHandling = JsonCommentHandling.Skip,
        };
        return JsonSerializer.Deserialize<GameData>(File.ReadAllText(path), options);
    }
}

sealed class BillingData
{
    public string EntitlementKey { get; set; }
    public string Title { get; set; }
    public string PriceLabel { get; set; }
    public string BillingEnvironment { get; set; }
}

sealed class SeasonData
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string Title { get; set; }
    public string Synopsis { get; set; }
    public string Status { get; set; }
    public int CatalogPosition { get; set; }
    public int ExpectedEpisodeCount { get; set; }
    public int EpisodesRequired { get; set; }
    public MetaMysteryData MetaMystery { get; set; }
    public CharacterData[] Characters { get; set; } = [];
    public int CulpritCharacterId { get; set; }
    public RevealData Reveal { get; set; }
}

sealed class MetaMysteryData
{
    public string Title { get; set; }
    public string Briefing { get; set; }
}

sealed class CharacterData
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string Name { get; set; }
    public string PublicBio { get; set; }
    public int[] EpisodeNumbers { get; set; } = [];
    public bool Recurring { get; set; }
    public bool MetaSuspect { get; set; }
}

sealed class ScenarioData
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Setting { get; set; }
    public string Briefing { get; set; }
    public string VictimName { get; set; }
    public string EnvironmentKey { get; set; }
    public int DurationSeconds { get; set; }
    public int CatalogPosition { get; set; }
    public string SeasonKey { get; set; }
    public int EpisodeNumber { get; set; }
    public string EpisodeKey { get; set; }
    public string ReleaseStatus { get; set; }
    public string ReleasesAt { get; set; }
    /// <summary>Null for a free case; otherwise the entitlement the account must own.</summary>
    public string RequiredEntitlement { get; set; }
    public NpcData[] Npcs { get; set; } = [];
    public int CulpritNpcId { get; set; }
    public RevealData Reveal { get; set; }
    public EventData[] Events { get; set; } = [];
    public EvidenceData[] Evidence { get; set; } = [];
    public PuzzleData[] Puzzles { get; set; } = [];
    public ClueData SeasonClue { get; set; }
}

sealed class NpcData
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Role { get; set; }
    public string PublicBio { get; set; }
    public int PositionIndex { get; set; }
    public string Alibi { get; set; }
    public NpcClueData Clue { get; set; }
}

sealed class NpcClueData
{
    public string[] Keywords { get; set; } = [];
    public string EvidenceKey { get; set; }
    public string Line { get; set; }
}

sealed class EventData
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string Kind { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Location { get; set; }
    public int AtSeconds { get; set; }
    public int AffectedNpcId { get; set; }
    public string NpcState { get; set; }
    public string Visual { get; set; }
    public string GrantEvidenceKey { get; set; }
    public bool FinalWarning { get; set; }
    public NpcStateData[] NpcStates { get; set; } = [];
}

sealed class NpcStateData
{
    public int NpcId { get; set; }
    public string State { get; set; }
}

sealed class EvidenceData
{
    public string Key { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Source { get; set; }
}

sealed class PuzzleData
{
    public string Id { get; set; }
    public string EvidenceKey { get; set; }
}

sealed class ClueData
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
}

sealed class RevealData
{
    public string Title { get; set; }
    public string Summary { get; set; }
    public string MurderMethod { get; set; }
    public string[] Timeline { get; set; } = [];
}

// ---- in-memory state ----

sealed class Account
{
    public int Id;
    public string Email;
    public byte[] Salt;
    public byte[] PasswordHash;
    public bool AiConsent;
    public string AppleAccountToken;
    public CharacterBody Character;
    public readonly List<Completion> Completions = [];
    public readonly List<(ClueData Clue, int EpisodeNumber, int ScenarioId, DateTimeOffset At)> Clues = [];
    public object MetaAccusation;
}

sealed record Completion(int ScenarioId, int EpisodeNumber, bool Correct, DateTimeOffset At);

sealed class Session
{
    public int Id;
    public int PlayerId;
    public string RoomCode;
    public Account Account;
    public ScenarioData Scenario;
    public string DeviceId;
    public string DisplayName;
    public DateTimeOffset? StartedAt;
    public DateTimeOffset? EndedAt;
    public double ElapsedBeforeRun;
    public DateTimeOffset? RunningSince;
    public bool Finished;
    public object FinalResult;
    public readonly HashSet<string> Evidence = [];
    public readonly Dictionary<int, DateTimeOffset> ReleasedAt = [];
    public readonly Dictionary<int, List<Message>> Conversations = [];
}

sealed record Message(int Id, string Role, string Content, DateTimeOffset CreatedAt);
