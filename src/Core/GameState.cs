/*
 * Keeps a local countdown for the round and a four-phase state (lobby, playing, accusation,
 * reveal), raising PhaseChanged on every real transition. StartRound and Update drive the local
 * clock, which ticks only while the player is free to roam and forces a mandatory accusation when
 * time runs out. SyncFromServer overwrites the clock and phase from server status strings, while
 * the accusation methods move between phases on the client. Once the reveal phase is reached, none
 * of these methods leave it.
 */
using System;
using MurderMystery.NPC;
using MurderMystery.UI;
using MurderMystery.Mobile;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// Mirrors the authoritative scenario clock and tracks the current round phase.
    /// </summary>
    public class GameState : MonoBehaviour
    {
        private const float DefaultRoundDuration = 1800f;

        /// <summary>
        /// Lobby is the zero value, so a new component starts in Lobby without any explicit
        /// assignment.
        /// </summary>
        public enum GamePhase : byte { Lobby, Playing, Accusation, Reveal }

        public event Action<GamePhase> PhaseChanged;

        public GamePhase CurrentPhase { get; private set; }
        public float TimeRemaining { get; private set; }
        /// <summary>
        /// Example: with a 1800-second round and 1500 seconds left, this gives 300; the clamp keeps
        /// it from going negative.
        /// </summary>
        public float ElapsedTime => Mathf.Max(0f, RoundDuration - TimeRemaining);
        public float RoundDuration { get; private set; } = DefaultRoundDuration;
        public int SharedClueCount { get; set; }
        public bool AccusationMandatory { get; private set; }
        private bool _timerRunning;

        /// <summary>
        /// The timer stops while any dialogue, inventory or case modal is open; the iOS suspension
        /// counts only when that experience is enabled.
        /// </summary>
        public bool IsFreeRoaming =>
            CurrentPhase == GamePhase.Playing &&
            !NPCDialogueUI.IsOpen &&
            !InventoryUI.IsOpen &&
            !CaseFlowUI.IsModalOpen &&
            (!IosExperience.Enabled || !IosExperience.Suspended);
        public bool IsExplorationActive => _timerRunning && IsFreeRoaming;

        public void StartRound(float durationSeconds = DefaultRoundDuration)
        {
            // Rounds shorter than a minute are raised to 60 seconds, so StartRound(30) runs for
            // 60.
            RoundDuration = Mathf.Max(60f, durationSeconds);
            TimeRemaining = RoundDuration;
            AccusationMandatory = false;
            _timerRunning = true;
            SetPhase(GamePhase.Playing);
        }

        /// <summary>Mirrors the authoritative scenario clock. Terminal server states remain sticky.</summary>
        public void SyncFromServer(string status, float remainingSeconds,
            bool deferMandatoryAccusation = false)
        {
            // A negative value means the server sent no clock and leaves the local countdown
            // untouched; larger values are capped, so 2000 against an 1800-second round stores
            // 1800.
            if (remainingSeconds >= 0f)
                TimeRemaining = Mathf.Clamp(remainingSeconds, 0f, RoundDuration);

            if (string.Equals(status, "finished", StringComparison.Ordinal))
            {
                AccusationMandatory = true;
                _timerRunning = false;
                SetPhase(GamePhase.Reveal);
                return;
            }

            if (string.Equals(status, "accusation", StringComparison.Ordinal))
            {
                AccusationMandatory = true;
                _timerRunning = false;
                // Deferral marks the accusation as mandatory and stops the clock but leaves the
                // current phase, and it never pulls the game back out of Reveal.
                if (!deferMandatoryAccusation && CurrentPhase != GamePhase.Reveal) SetPhase(GamePhase.Accusation);
                return;
            }

            // "playing" restarts the timer only from Lobby; from Accusation or Reveal it merely
            // clears the mandatory flag and does not resume play.
            if (string.Equals(status, "playing", StringComparison.Ordinal) &&
                CurrentPhase == GamePhase.Lobby)
            {
                AccusationMandatory = false;
                _timerRunning = true;
                SetPhase(GamePhase.Playing);
                return;
            }

            if (string.Equals(status, "playing", StringComparison.Ordinal))
                AccusationMandatory = false;
        }

        public void BeginAccusation(bool mandatory = false)
        {
            if (CurrentPhase == GamePhase.Reveal) return;
            // OR-assignment means a voluntary call never clears an accusation that was already
            // mandatory.
            AccusationMandatory |= mandatory;
            _timerRunning = false;
            SetPhase(GamePhase.Accusation);
        }

        public void ResumeInvestigation()
        {
            // Backing out is allowed only from a voluntary accusation with time left; a timeout or
            // a server-forced accusation keeps the player in it.
            if (CurrentPhase != GamePhase.Accusation || TimeRemaining <= 0f || AccusationMandatory) return;
            _timerRunning = true;
            SetPhase(GamePhase.Playing);
        }

        /// <summary>Called when the server has evaluated the accusation.</summary>
        public void ResolveAccusation()
        {
            _timerRunning = false;
            AccusationMandatory = true;
            SetPhase(GamePhase.Reveal);
        }

        private void Update()
        {
            if (!IsExplorationActive) return;

            // Because IsExplorationActive is checked first, time spent in menus or dialogue is not
            // deducted.
            TimeRemaining -= Time.deltaTime;
            if (TimeRemaining <= 0f)
            {
                TimeRemaining = 0f;
                _timerRunning = false;
                AccusationMandatory = true;
                SetPhase(GamePhase.Accusation);
            }
        }

        private void SetPhase(GamePhase phase)
        {
            // Repeated requests for the same phase do not raise PhaseChanged again.
            if (CurrentPhase == phase) return;

            CurrentPhase = phase;
            PhaseChanged?.Invoke(phase);
        }
    }
}
