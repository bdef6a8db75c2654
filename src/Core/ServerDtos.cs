/*
 * Plain serializable types whose public snake_case fields carry the server's request and response
 * payloads for catalog, purchases, sessions, story events, accusations and season progress. They
 * hold no logic; array fields with initializers start empty rather than null.
 */
using System;
using UnityEngine;

namespace MurderMystery.Core
{
    [Serializable] public class ScenarioCatalogResponse
    {
        public ScenarioSummaryDto[] scenarios = Array.Empty<ScenarioSummaryDto>();
    }

    /// <summary>
    /// Catalog entry; it alone carries the purchase flags, which ScenarioDto omits.
    /// </summary>
    [Serializable] public class ScenarioSummaryDto
    {
        public int id;
        public string title;
        public string setting;
        public string briefing;
        public string victim_name;
        /// <summary>
        /// A value that EpisodeEnvironmentRegistry can resolve, with alias spellings, case and
        /// hyphens accepted.
        /// </summary>
        public string environment_key;
        public int duration_seconds;
        public int catalog_position;
        public int season_id;
        public string season_key;
        public string season_title;
        public int episode_number;
        public string episode_key;
        public string release_status;
        /// <summary>
        /// Timestamps are kept as raw strings and are not parsed by these types.
        /// </summary>
        public string releases_at;
        public int npc_count;
        public bool purchase_required;
        public string required_entitlement;
    }

    [Serializable] public class AccountEntitlementsDto
    {
        public SeasonUnlockDto season_one;
        public string apple_app_account_token;
        public string google_play_account_id;
        public bool google_play_available;
        public string google_play_environment;
        public string account_email;
    }

    [Serializable] public class SeasonUnlockDto
    {
        public string billing_environment;
        public string entitlement_key;
        public bool owned;
        public string title;
        public string price_label;
        public bool checkout_available;
    }

    /// <summary>
    /// owned and pending are separate flags, and checkout_url is a separate string.
    /// </summary>
    [Serializable] public class CheckoutResponse
    {
        public string checkout_url;
        public bool owned;
        public bool pending;
    }

    [Serializable] public class CreateSessionRequest
    {
        public string device_id;
        public string display_name;
        /// <summary>
        /// Takes a catalog scenario's id.
        /// </summary>
        public int scenario_id;
    }

    [Serializable] public class CreateSessionResponse
    {
        /// <summary>
        /// The session and player IDs arrive as ints, while GameManager and the follow-up requests
        /// hold the player ID as a string.
        /// </summary>
        public int session_id;
        public string room_code;
        public int player_id;
        public ScenarioDto scenario;
    }

    [Serializable] public class StartSessionRequest
    {
        /// <summary>
        /// Sent as a string, unlike the int player_id returned when a session is created.
        /// </summary>
        public string player_id;
    }

    [Serializable] public class StartSessionResponse
    {
        public string status;
        public string started_at;
        public int duration_seconds;
        /// <summary>
        /// A float, while duration_seconds is a whole number of seconds; GameState.SyncFromServer
        /// ignores negative values.
        /// </summary>
        public float remaining_seconds;
        public bool clock_running;
        /// <summary>
        /// Has no initializer, so this field can be null, unlike SessionStateResponse.events.
        /// </summary>
        public StoryEventDto[] events;
    }

    /// <summary>
    /// Repeats the summary fields and adds the NPC roster.
    /// </summary>
    [Serializable] public class ScenarioDto
    {
        public int id;
        public string title;
        public string setting;
        public string briefing;
        public string victim_name;
        public string environment_key;
        public int duration_seconds;
        public int catalog_position;
        public int season_id;
        public string season_key;
        public string season_title;
        public int episode_number;
        public string episode_key;
        public string release_status;
        public string releases_at;
        public int npc_count;
        public NpcDto[] npcs = Array.Empty<NpcDto>();
    }

    [Serializable] public class NpcDto
    {
        public int id;
        public string name;
        public string role;
        public string public_bio;
        public int position_index;
    }

    [Serializable] public class SessionStateResponse
    {
        /// <summary>
        /// GameState.SyncFromServer compares ordinally against "playing", "accusation" and
        /// "finished"; any other value only updates the clock.
        /// </summary>
        public string status;
        public string started_at;
        public string ended_at;
        public int elapsed_seconds;
        public float remaining_seconds;
        public bool clock_running;
        public bool accusation_available;
        public AccusationResultDto accusation;
        public StoryEventDto[] events = Array.Empty<StoryEventDto>();
    }

    [Serializable] public class ClockStateRequest
    {
        public string player_id;
        public bool running;
    }

    [Serializable] public class StoryEventDto
    {
        public int id;
        public string key;
        public string kind;
        public string title;
        public string description;
        public string location;
        public int affected_npc_id;
        public string occurred_at;
        public StoryEventEffectsDto effects;
    }

    [Serializable] public class StoryEventEffectsDto
    {
        public string npc_state;
        public string visual;
        public string grant_evidence_key;
        public string evidence_name;
        public string evidence_description;
        public string evidence_source;
        public bool final_warning;
        /// <summary>
        /// A list of per-NPC states, alongside the single npc_state string.
        /// </summary>
        public NpcStateEffectDto[] npc_states = Array.Empty<NpcStateEffectDto>();
    }

    [Serializable] public class NpcStateEffectDto
    {
        public int npc_id;
        public string state;
    }

    [Serializable] public class AccusationRequest
    {
        public string player_id;
        public int npc_id;
        /// <summary>
        /// Asks for the solution as part of the accusation request.
        /// </summary>
        public bool reveal_solution;
    }

    [Serializable] public class AccusationResultDto
    {
        public string outcome;
        public bool correct;
        public AccusationNpcDto accused;
        public AccusationNpcDto killer;
        public RevealDto reveal;
        /// <summary>
        /// Two separate permissions, to see the reveal and to accuse again.
        /// </summary>
        public bool can_reveal;
        public bool can_guess_again;
        public SeasonProgressDto season_progress;
        public SeasonClueDto[] new_season_clues = Array.Empty<SeasonClueDto>();
    }

    [Serializable] public class AccusationNpcDto
    {
        public int id;
        public string name;
        public string role;
    }

    [Serializable] public class RevealDto
    {
        public string title;
        public string summary;
        public string murder_method;
        public string[] timeline = Array.Empty<string>();
    }

    [Serializable] public class SeasonDetailDto
    {
        public int id;
        public string key;
        public string title;
        public string synopsis;
        public string status;
        public int catalog_position;
        public int expected_episode_count;
        public int released_episode_count;
        public MetaMysteryDto meta_mystery;
        public ScenarioSummaryDto[] episodes = Array.Empty<ScenarioSummaryDto>();
        public CharacterDto[] recurring_characters = Array.Empty<CharacterDto>();
        public CharacterDto[] meta_suspects = Array.Empty<CharacterDto>();
    }

    [Serializable] public class MetaMysteryDto
    {
        public string title;
        public string briefing;
    }

    [Serializable] public class CharacterDto
    {
        public int id;
        public string key;
        public string name;
        public string public_bio;
        public int appearance_count;
        /// <summary>
        /// Lists the episodes in which the character appears.
        /// </summary>
        public int[] episode_numbers = Array.Empty<int>();
    }

    [Serializable] public class SeasonProgressDto
    {
        public int season_id;
        public string season_key;
        public int player_id;
        public string status;
        public int episodes_completed;
        public int episodes_required;
        public int clues_discovered;
        public bool meta_accusation_available;
        public MetaAccusationResultDto meta_accusation;
        /// <summary>
        /// Lists one completion record per finished episode, with its correctness and time.
        /// </summary>
        public EpisodeCompletionDto[] completed_episodes = Array.Empty<EpisodeCompletionDto>();
        public SeasonClueDto[] clues = Array.Empty<SeasonClueDto>();
    }

    [Serializable] public class EpisodeCompletionDto
    {
        public int scenario_id;
        public int episode_number;
        public bool correct;
        public string completed_at;
    }

    [Serializable] public class SeasonClueDto
    {
        public bool optional;
        public int id;
        public string key;
        public string title;
        public string description;
        public int episode_number;
        public int scenario_id;
        public string discovered_at;
    }

    [Serializable] public class MetaAccusationRequest
    {
        /// <summary>
        /// Keyed by device_id, unlike the episode AccusationRequest, which uses player_id;
        /// character_id takes a CharacterDto id.
        /// </summary>
        public string device_id;
        public int character_id;
    }

    /// <summary>
    /// Reuses CharacterDto for the accused and the culprit, and RevealDto for the explanation.
    /// </summary>
    [Serializable] public class MetaAccusationResultDto
    {
        public bool correct;
        public string outcome;
        public CharacterDto accused;
        public CharacterDto culprit;
        public RevealDto reveal;
        public string submitted_at;
    }
}
