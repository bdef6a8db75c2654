/*
 * Runs one suspect interview at a time on a canvas that Build creates once in Awake and keeps
 * hidden until Open. Open fills the panel from the local ConversationJournal and frames the
 * two-shot, then RefreshConversation replaces that view with the server's history and turn counts.
 * Ask sends the trimmed question with the player's position, records the turn and any evidence
 * even if the panel has closed, and redraws only if the same suspect is still shown. The _sending
 * flag guards repeat sends and holds back history replacement. The consent and report screens
 * close the panel, so KeepDraft saves the typed question and Reopen brings it back.
 */
using System;
using System.Collections.Generic;
using MurderMystery.Core;
using MurderMystery.Mobile;
using MurderMystery.Mystery;
using MurderMystery.Player;
using MurderMystery.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MurderMystery.NPC
{
    /// <summary>
    /// The interview panel. It frames the player and the suspect in a two-shot, shows the
    /// suspect's portrait and the conversation so far (the local journal at once, then the
    /// server's history), sends the player's question with the place the player stands, and shows
    /// the reply, its turn and any evidence it grants. While it is open, walking, looking and the
    /// case clock pause (their readers check IsOpen).
    /// </summary>
    public class NPCDialogueUI : MonoBehaviour
    {
        /// <summary>True while an interview panel is on screen.</summary>
        public static bool IsOpen { get; private set; }

        /// <summary>Share of the screen width the panel takes in landscape and in portrait.</summary>
        const float LandscapePanelWidth = 0.36f;
        /// <summary>
        /// PanelWidth picks between the two shares. Layout turns the chosen share into anchors, and
        /// the camera is given the same share for its shot.
        /// </summary>
        const float PortraitPanelWidth = 0.68f;
        /// <summary>
        /// Applied as the input field's characterLimit, so a question can hold at most 500
        /// characters; Ask trims it, so the text sent may be shorter.
        /// </summary>
        const int QuestionLimit = 500;
        /// <summary>
        /// Shown when the panel opens without consent and again when Ask is refused for lack of it.
        /// </summary>
        const string ConsentNeeded = "Allow AI interviews before sending a question.";

        /// <summary>
        /// One client per panel: the history, the turn summaries and every question go through it.
        /// </summary>
        readonly DialogueClient _client = new DialogueClient();
        /// <summary>
        /// The suspect now shown, or null when closed. Ask and RefreshConversation keep their own
        /// copy and compare it with this after each await, to know whether the panel still shows
        /// that suspect.
        /// </summary>
        NPCController _npc;
        /// <summary>
        /// Null when no ThirdPersonCamera was found; the panel then sits on the right and no shot
        /// is updated.
        /// </summary>
        ThirdPersonCamera _camera;
        float _panelWidth;
        bool _panelOnLeft;
        /// <summary>
        /// True from the moment a question is sent until its reply or failure (reset in a finally).
        /// While set, Ask is disabled and ignored, the server history does not overwrite the
        /// journal, and the field is not focused.
        /// </summary>
        bool _sending;
        // A question typed before the panel gave way to the consent or report screen, restored
        // when the same suspect's interview reopens.
        NPCController _draftNpc;
        /// <summary>
        /// Paired with _draftNpc. Both are cleared on every Open, so a draft survives one reopen at
        /// most.
        /// </summary>
        string _draft;

        /// <summary>
        /// The overlay canvas; it is active only while an interview is open.
        /// </summary>
        GameObject _canvasRoot;
        RectTransform _panel;
        RectTransform _portraitFrame;
        /// <summary>
        /// The suspect's portrait, recreated on each Open and destroyed by DropPortrait.
        /// </summary>
        RectTransform _portrait;
        TextMeshProUGUI _name;
        TextMeshProUGUI _role;
        TextMeshProUGUI _turn;
        TextMeshProUGUI _bio;
        ScrollRect _scroll;
        /// <summary>
        /// Content of the scroll view. Render rebuilds all of its children from the journal each
        /// time.
        /// </summary>
        RectTransform _transcript;
        TextMeshProUGUI _evidence;
        TextMeshProUGUI _status;
        /// <summary>
        /// Visible only while the account has not given AI consent.
        /// </summary>
        Button _consent;
        TMP_InputField _question;
        Button _ask;

        /// <summary>
        /// Resets the static flag at subsystem registration, so a play session that starts without
        /// a domain reload does not begin with a panel marked open.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetState() { IsOpen = false; }

        void Awake()
        {
            // Every element must exist before Open, Close, Render or Layout touch them.
            Build();
            _canvasRoot.SetActive(false);
        }

        public void Open(NPCController npc)
        {
            // Refuses a null or non-interactive suspect before any state changes.
            if (npc == null || !npc.CanInteract) return;
            // Switching straight to another suspect ends the previous interview first, releasing
            // its focus and camera shot and clearing its transcript.
            if (IsOpen) Close();
            _npc = npc;
            IsOpen = true;

            GameManager manager = GameManager.Instance;
            // Without a GameManager the journal session is keyed with null ids.
            ConversationJournal.EnsureSession(manager != null ? manager.SessionId : null,
                manager != null ? manager.PlayerId : null);
            // Ensures a journal entry exists before Render reads it.
            ConversationJournal.GetOrCreate(npc.NpcId, npc.ServerNpcId, npc.NpcName);

            npc.SetDialogueFocus(true);
            _camera = FindConversationCamera();
            // The share is fixed before the camera call, because the camera frames its two-shot
            // around it.
            _panelWidth = PanelWidth();
            // The camera picks the side that keeps both faces clear; without one the panel sits
            // on the right.
            _panelOnLeft = _camera != null && _camera.BeginConversation(npc.transform, _panelWidth);
            _canvasRoot.SetActive(true);
            // Layout depends on the side just chosen, so it must follow BeginConversation.
            Layout();

            _name.text = npc.NpcName;
            // A missing role shows as empty rather than failing on null.
            _role.text = (npc.NpcRole ?? string.Empty).ToUpperInvariant();
            _bio.text = npc.PublicBio;
            // Any previous portrait goes before the new one is made, so only one sits in the
            // frame; Stretch then insets it 4 units inside it.
            DropPortrait();
            _portrait = NpcPortrait.Create(_portraitFrame, npc);
            Stretch(_portrait, 4f);

            // The draft comes back only for the suspect it was typed to: type to A, open the
            // consent screen, reopen A, and the text returns; opening B instead gives an empty
            // field.
            _question.SetTextWithoutNotify(_draftNpc == npc && _draft != null ? _draft : string.Empty);
            _draftNpc = null;
            _draft = null;
            _evidence.text = string.Empty;
            SetStatus(PlaytestConnection.AiConsent ? string.Empty : ConsentNeeded);
            // Draws the local journal at once; the server's version follows when
            // RefreshConversation completes.
            Render();
            FocusQuestion();
            // Async void: it keeps running after Open returns and redraws later if the same
            // suspect is still shown.
            RefreshConversation(npc);
        }

        public void Close()
        {
            // Close can be reached from Leave, Escape, Update, OnDisable and Open, so a second
            // call does nothing.
            if (!IsOpen) return;
            IsOpen = false;
            // _npc is cleared before the suspect is released, so the panel no longer counts as
            // showing it.
            NPCController npc = _npc;
            _npc = null;
            if (npc != null) npc.SetDialogueFocus(false);
            if (_camera != null) _camera.EndConversation();
            _camera = null;
            EventSystem events = EventSystem.current;
            // Only clears the selection when the question field holds it, leaving focus elsewhere
            // alone.
            if (events != null && _question != null && events.currentSelectedGameObject == _question.gameObject)
                events.SetSelectedGameObject(null);
            DropPortrait();
            // The transcript is emptied so the next Open does not briefly show this suspect's
            // lines.
            ClearTranscript();
            _canvasRoot.SetActive(false);
        }

        void Update()
        {
            if (!IsOpen) return;
            // A suspect who is removed, dies or goes missing mid-interview ends it.
            if (_npc == null || !_npc.isActiveAndEnabled || !_npc.CanInteract)
            {
                Close();
                return;
            }
            // On a device with no keyboard this is null and only the Leave button closes the
            // panel.
            var keyboard = Keyboard.current;
            if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
            {
                Close();
                return;
            }
            // A rotated or resized screen changes the panel's share, and the shot follows it.
            float width = PanelWidth();
            // PanelWidth has only two values, so this fires only when the screen crosses between
            // landscape and portrait: rotating 1920x1080 to 1080x1920 changes the share from 0.36
            // to 0.68.
            if (!Mathf.Approximately(width, _panelWidth))
            {
                _panelWidth = width;
                if (_camera != null) _camera.UpdateConversationPanelWidth(width);
                Layout();
            }
        }

        void OnDisable()
        {
            // A disabled panel releases the camera, the suspect's focus and the static IsOpen
            // flag.
            Close();
        }

        /// <summary>
        /// Brings the journal up to date with the server: this suspect's history, then every
        /// interview's turn count.
        /// </summary>
        async void RefreshConversation(NPCController npc)
        {
            try
            {
                // Uses the suspect passed in rather than _npc, so a suspect switch during the
                // await does not mix two journals.
                ConversationHistoryResponse history = await _client.GetHistory(npc.ServerNpcId);
                // Unity's null check is also true for a destroyed component, which can happen
                // during the await.
                if (this == null || npc == null) return;
                // A question still on its way is recorded when its reply arrives; replacing the
                // log now could count that turn twice.
                if (!_sending)
                    ConversationJournal.ReplaceFromServer(npc.NpcId, npc.ServerNpcId, history);
                // Covers every interview, not only this one, so other suspects' turn counts are
                // also brought up to date.
                ConversationSummary[] summaries = await _client.GetConversationSummaries();
                if (this == null) return;
                ApplySummaries(summaries);
                // The panel redraws only if it still shows the suspect this refresh began with.
                if (IsOpen && _npc == npc) Render();
            }
            catch (Exception error)
            {
                // Catching here keeps a failure inside this async void from escaping; the journal
                // keeps its local view.
                Debug.LogWarning("[Dialogue] Conversation history could not be loaded: " + error.Message);
            }
        }

        static void ApplySummaries(ConversationSummary[] summaries)
        {
            // All suspects in the scene are found once; each summary goes to the first suspect
            // with the same server id.
            NPCController[] npcs = FindObjectsByType<NPCController>(FindObjectsSortMode.None);
            foreach (ConversationSummary summary in summaries)
            {
                // Null summaries and those without a positive server id are skipped.
                if (summary == null || summary.npc_id <= 0) continue;
                foreach (NPCController npc in npcs)
                {
                    if (npc.ServerNpcId != summary.npc_id) continue;
                    ConversationJournal.ApplySummary(npc.NpcId, summary.npc_id, summary.turn_count);
                    break;
                }
            }
        }

        async void Ask()
        {
            // A second press while a question is on its way is ignored.
            if (!IsOpen || _npc == null || _sending) return;
            // Whitespace-only input counts as empty.
            string question = (_question.text ?? string.Empty).Trim();
            if (question.Length == 0)
            {
                SetStatus("Type a question first.");
                return;
            }
            // Without consent nothing is sent; the panel offers the consent screen instead.
            if (!PlaytestConnection.AiConsent)
            {
                SetStatus(ConsentNeeded);
                RefreshControls();
                return;
            }

            // Kept locally because _npc may change or clear while the reply is awaited.
            NPCController npc = _npc;
            _sending = true;
            _evidence.text = string.Empty;
            SetStatus(npc.NpcName + " is thinking…");
            RefreshControls();
            DialogueResponse response = null;
            try
            {
                // The position is null when no player could be found.
                response = await _client.SendMessage(npc.ServerNpcId, question, InterviewPosition());
            }
            catch (Exception error)
            {
                // A thrown error leaves response null, which is handled below as a failed request.
                Debug.LogWarning("[Dialogue] " + error.Message);
            }
            finally
            {
                _sending = false;
            }
            // The component may have been destroyed while awaiting.
            if (this == null) return;

            // The server has the turn even if the panel was closed meanwhile, so the journal and
            // the case notes take it in any case.
            string granted = null;
            // Only a successful reply is recorded; its message_id lets the transcript offer a
            // report button for that reply.
            if (response != null && response.RequestSucceeded && npc != null)
            {
                ConversationJournal.RecordTurn(npc.NpcId, npc.ServerNpcId, npc.NpcName, question,
                    response.npc_response, response.conversation_turn, response.message_id);
                granted = Grant(response.evidence, npc.NpcName);
            }
            // If the panel closed or moved to another suspect, the turn is already recorded and
            // the screen is left as it is.
            if (!IsOpen || _npc != npc) return;
            if (response == null || !response.RequestSucceeded)
            {
                // The question stays in the field, so it can be sent again.
                SetStatus(response?.Error ?? "The interview could not continue. Please try again.");
                RefreshControls();
                return;
            }
            // The field is cleared only after a successful reply.
            _question.SetTextWithoutNotify(string.Empty);
            SetStatus(string.Empty);
            _evidence.text = granted ?? string.Empty;
            Render();
            FocusQuestion();
        }

        /// <summary>
        /// Adds the evidence a reply grants to the case notes, once per key, and returns the line
        /// that announces it (null when nothing new came).
        /// </summary>
        static string Grant(EvidencePayload[] evidence, string npcName)
        {
            // Example: evidence keys "a" (named "Letter") and "b" (no name), both new, give "New
            // evidence in your case notes: Letter, b"; a missing source becomes "Interview with"
            // and the suspect's name.
            if (evidence == null) return null;
            var names = new List<string>();
            foreach (EvidencePayload item in evidence)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.key)) continue;
                var entry = new EvidenceEntry
                {
                    Key = item.key,
                    Name = item.name,
                    Description = item.description,
                    Source = string.IsNullOrWhiteSpace(item.source) ? "Interview with " + npcName : item.source
                };
                // A key already in the case notes is not announced again.
                if (!EvidenceInventory.Add(entry)) continue;
                names.Add(string.IsNullOrWhiteSpace(item.name) ? item.key : item.name);
            }
            return names.Count == 0 ? null : "New evidence in your case notes: " + string.Join(", ", names);
        }

        /// <summary>The player's position; DialogueClient reports it at the feet.</summary>
        Vector3? InterviewPosition()
        {
            // The camera's target is taken as the player; without one, the first PlayerController
            // in the scene is used.
            Transform player = _camera != null ? _camera.target : null;
            if (player == null)
            {
                var controller = FindFirstObjectByType<PlayerController>();
                if (controller != null) player = controller.transform;
            }
            return player != null ? player.position : (Vector3?)null;
        }

        void OfferConsent()
        {
            // Without a CaseFlowUI in the scene, or with no suspect shown, the button does
            // nothing.
            var flow = FindFirstObjectByType<CaseFlowUI>();
            if (flow == null || _npc == null) return;
            // Saves the typed question and returns the suspect to reopen.
            NPCController npc = KeepDraft();
            // The consent screen is a case modal, which closes this panel; either answer brings
            // the interview back.
            flow.ShowAiConsent(() => Reopen(npc), () => Reopen(npc));
        }

        void Report(int messageId, string reply)
        {
            var flow = FindFirstObjectByType<CaseFlowUI>();
            if (flow == null || _npc == null) return;
            NPCController npc = KeepDraft();
            // The report screen has a single callback, used for both sending and cancelling.
            flow.ShowDialogueReport(messageId, reply, () => Reopen(npc));
        }

        NPCController KeepDraft()
        {
            _draftNpc = _npc;
            _draft = _question.text;
            return _npc;
        }

        void Reopen(NPCController npc)
        {
            // Skips the reopen when the panel is destroyed, the suspect is gone or disabled, or
            // another case modal is still up.
            if (this == null || npc == null || !npc.isActiveAndEnabled || CaseFlowUI.IsModalOpen) return;
            Open(npc);
        }

        void Render()
        {
            ClearTranscript();
            // state stays null when the journal has no entry; both uses below allow for that.
            ConversationJournal.TryGet(_npc.NpcId, out ConversationState state);
            // Example: 1 gives "1 TURN", 3 gives "3 TURNS", 0 or no entry gives "NOT YET
            // INTERVIEWED".
            _turn.text = state != null && state.TurnCount > 0
                ? (state.TurnCount == 1 ? "1 TURN" : state.TurnCount + " TURNS")
                : "NOT YET INTERVIEWED";
            if (state == null || state.MessageCount == 0)
            {
                AddTranscriptText("Opening", "Ask " + _npc.NpcName + " about the case.", 16f,
                    ArtDecoTheme.MutedIvory, FontStyles.Italic);
            }
            else
            {
                foreach (ConversationEntry entry in state.Messages)
                    AddEntry(entry);
            }
            RefreshControls();
            // The layout group must size the new lines first; position 0 then scrolls to the
            // bottom, where the newest line is.
            Canvas.ForceUpdateCanvases();
            _scroll.verticalNormalizedPosition = 0f;
        }

        void AddEntry(ConversationEntry entry)
        {
            // Any role other than "player" is shown as the suspect.
            bool fromPlayer = entry.Role == "player";
            var speaker = AddTranscriptText("Speaker", fromPlayer ? "YOU" : (_npc.NpcName ?? string.Empty).ToUpperInvariant(), 12f,
                fromPlayer ? ArtDecoTheme.MutedIvory : ArtDecoTheme.Gold, FontStyles.Normal);
            speaker.characterSpacing = 1.8f;
            var line = AddTranscriptText(fromPlayer ? "Question" : "Reply", entry.Content, 18f,
                fromPlayer ? ArtDecoTheme.MutedIvory : ArtDecoTheme.Ivory, FontStyles.Normal);
            // Replies are shown as received: tags in them stay literal text.
            line.richText = false;
            // Only suspect replies with a positive server message id can be reported, matching
            // ReportDialogue, which rejects ids of zero or less.
            if (fromPlayer || entry.MessageId <= 0) return;

            var row = new GameObject("ReportRow", typeof(RectTransform)).GetComponent<RectTransform>();
            row.SetParent(_transcript, false);
            var element = row.gameObject.AddComponent<LayoutElement>();
            element.minHeight = element.preferredHeight = 34f;
            // Copied to locals so the button's callback keeps this entry's values.
            int messageId = entry.MessageId;
            string reply = entry.Content;
            var report = AddButton(row, "ReportReply", "Report reply", ArtDecoTheme.LacquerRaised, 13f,
                () => Report(messageId, reply), false);
            // Pinned to the row's right middle, 150 by 30.
            Place((RectTransform)report.transform, new Vector2(1f, 0.5f), Vector2.zero, new Vector2(150f, 30f));
        }

        TextMeshProUGUI AddTranscriptText(string name, string value, float size, Color color, FontStyles style)
        {
            var text = Text(name, _transcript, value, size, color, TextAlignmentOptions.TopLeft);
            text.fontStyle = style;
            // Transcript lines wrap and grow instead of taking the ellipsis the Text helper sets.
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Overflow;
            return text;
        }

        void ClearTranscript()
        {
            if (_transcript == null) return;
            // Looping while destroying is fine here because Destroy is deferred to the end of the
            // frame.
            foreach (Transform child in _transcript)
            {
                // Hidden at once, since Destroy only takes effect at the end of the frame.
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }

        void DropPortrait()
        {
            if (_portrait == null) return;
            // Hidden first for the same reason as the transcript lines, then forgotten.
            _portrait.gameObject.SetActive(false);
            Destroy(_portrait.gameObject);
            _portrait = null;
        }

        void SetStatus(string message) => _status.text = message ?? string.Empty;

        void RefreshControls()
        {
            _ask.interactable = !_sending;
            // The consent button follows the current consent each time the controls refresh.
            _consent.gameObject.SetActive(!PlaytestConnection.AiConsent);
        }

        void FocusQuestion()
        {
            // On a phone the keyboard would cover the reply; the player taps the field instead.
            if (IosExperience.Enabled || _sending) return;
            EventSystem events = EventSystem.current;
            // Selecting the field and activating it puts the caret there, so the player can type
            // straight away.
            if (events != null) events.SetSelectedGameObject(_question.gameObject);
            _question.ActivateInputField();
        }

        static ThirdPersonCamera FindConversationCamera()
        {
            // The ThirdPersonCamera on the main camera is preferred; otherwise any in the scene is
            // used.
            Camera main = Camera.main;
            ThirdPersonCamera camera = main != null ? main.GetComponent<ThirdPersonCamera>() : null;
            return camera != null ? camera : FindFirstObjectByType<ThirdPersonCamera>();
        }

        /// <summary>
        /// A square screen counts as landscape.
        /// </summary>
        static float PanelWidth() =>
            Screen.width >= Screen.height ? LandscapePanelWidth : PortraitPanelWidth;

        void Layout()
        {
            // Example: panel on the right at 0.36 gives anchors 0.64 to 1 with a 24-unit margin on
            // the right, top and bottom; on the left it spans 0 to 0.36 with the margin on the
            // left.
            _panel.anchorMin = new Vector2(_panelOnLeft ? 0f : 1f - _panelWidth, 0f);
            _panel.anchorMax = new Vector2(_panelOnLeft ? _panelWidth : 1f, 1f);
            _panel.offsetMin = new Vector2(_panelOnLeft ? 24f : 0f, 24f);
            _panel.offsetMax = new Vector2(_panelOnLeft ? 0f : -24f, -24f);
        }

        void Build()
        {
            // Above the interaction prompt (45), under the case modals (220) that replace it.
            _canvasRoot = CaseFlowUI.AddOverlayCanvas("DialogueCanvas", transform, 120, raycasts: true,
                safeArea: true, portrait: true, out Transform layer);

            // The panel is placed later by Layout, not here.
            Image panel = ArtDecoTheme.CreateImage("DialoguePanel", layer, ArtDecoTheme.Lacquer);
            ArtDecoTheme.StylePanel(panel, false);
            _panel = panel.rectTransform;

            // Header: portrait, name, role, turn count and the public bio.
            Image frame = ArtDecoTheme.CreateImage("PortraitFrame", _panel, ArtDecoTheme.Ink);
            frame.raycastTarget = false;
            ArtDecoTheme.StyleCard(frame, false);
            _portraitFrame = frame.rectTransform;
            // A 150-unit square held 28 units in from the top-left corner.
            Place(_portraitFrame, new Vector2(0, 1), new Vector2(28, -28), new Vector2(150, 150));
            _name = Text("SuspectName", _panel, "", 34f, ArtDecoTheme.Ivory, TextAlignmentOptions.BottomLeft);
            ArtDecoTheme.Display(_name);
            // The name strip starts at 196, to the right of the portrait (28 + 150 plus a gap),
            // and spans 28 to 84 below the top.
            Band(_name.rectTransform, 196f, -28f, -84f);
            _role = Text("SuspectRole", _panel, "", 13f, ArtDecoTheme.Gold, TextAlignmentOptions.MidlineLeft);
            _role.characterSpacing = 2f;
            Band(_role.rectTransform, 196f, -88f, -112f);
            _turn = Text("InterviewTurns", _panel, "", 12f, ArtDecoTheme.MutedIvory, TextAlignmentOptions.MidlineLeft);
            _turn.characterSpacing = 1.6f;
            Band(_turn.rectTransform, 196f, -116f, -138f);
            _bio = Text("SuspectBio", _panel, "", 15f, ArtDecoTheme.MutedIvory, TextAlignmentOptions.TopLeft);
            _bio.textWrappingMode = TextWrappingModes.Normal;
            // The bio starts at the left margin, below the portrait, whose bottom sits 178 units
            // below the top.
            Band(_bio.rectTransform, 28f, -190f, -262f);
            Image rule = ArtDecoTheme.CreateImage("HeaderRule", _panel, ArtDecoTheme.Gold);
            rule.raycastTarget = false;
            Band(rule.rectTransform, 28f, -272f, -274f);

            // The conversation, newest at the bottom.
            _scroll = CaseFlowUI.AddScrollView(_panel, "Conversation", 0f, out _transcript);
            _scroll.GetComponent<Image>().color = Color.clear;
            // The conversation fills the space between the header rule, which ends 274 units below
            // the top, and the bottom controls, which end 282 units above the bottom.
            CaseFlowUI.SetRect((RectTransform)_scroll.transform, Vector2.zero, Vector2.one, new Vector2(28, 290), new Vector2(-24, -286));
            var messages = _transcript.GetComponent<VerticalLayoutGroup>();
            messages.padding = new RectOffset(4, 8, 4, 4);
            messages.spacing = 6f;

            // Evidence a reply granted, the latest notice, consent, the question and the actions.
            _evidence = Text("EvidenceGranted", _panel, "", 15f, ArtDecoTheme.GoldBright, TextAlignmentOptions.MidlineLeft);
            _evidence.textWrappingMode = TextWrappingModes.Normal;
            // The bottom strips stack upward: buttons 24 to 76, question 88 to 148, consent 158 to
            // 204, status 212 to 246, evidence 248 to 282.
            BottomBand(_evidence.rectTransform, 248f, 282f);
            _status = Text("InterviewStatus", _panel, "", 15f, ArtDecoTheme.MutedIvory, TextAlignmentOptions.MidlineLeft);
            _status.textWrappingMode = TextWrappingModes.Normal;
            BottomBand(_status.rectTransform, 212f, 246f);
            _consent = AddButton(_panel, "AllowAiInterviews", "Allow AI interviews", ArtDecoTheme.Teal, 16f,
                OfferConsent, true);
            BottomBand((RectTransform)_consent.transform, 158f, 204f);
            _question = BuildQuestion(_panel);
            BottomBand((RectTransform)_question.transform, 88f, 148f);
            Button leave = AddButton(_panel, "Leave", "Leave", ArtDecoTheme.LacquerRaised, 17f, Close, false);
            // Leave takes the left 38 percent and Ask the rest, with a 6-unit gap on each side of
            // the split.
            CaseFlowUI.SetRect((RectTransform)leave.transform, Vector2.zero, new Vector2(0.38f, 0f), new Vector2(28, 24), new Vector2(-6, 76));
            _ask = AddButton(_panel, "Ask", "Ask", ArtDecoTheme.Teal, 17f, Ask, true);
            CaseFlowUI.SetRect((RectTransform)_ask.transform, new Vector2(0.38f, 0f), new Vector2(1f, 0f), new Vector2(6, 24), new Vector2(-24, 76));
        }

        TMP_InputField BuildQuestion(Transform parent)
        {
            Image surface = ArtDecoTheme.CreateImage("Question", parent, ArtDecoTheme.Card);
            // RectMask2D clips the typed text to the area inside the field's 16 and 6 unit
            // padding.
            var area = new GameObject("Text Area", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            area.SetParent(surface.transform, false);
            CaseFlowUI.SetRect(area, Vector2.zero, Vector2.one, new Vector2(16, 6), new Vector2(-16, -6));
            var placeholder = Text("Placeholder", area, "Ask a question…", 17f, ArtDecoTheme.MutedIvory, TextAlignmentOptions.MidlineLeft);
            placeholder.fontStyle = FontStyles.Italic;
            CaseFlowUI.SetRect(placeholder.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            var text = Text("Text", area, "", 17f, ArtDecoTheme.Ivory, TextAlignmentOptions.MidlineLeft);
            CaseFlowUI.SetRect(text.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            var input = surface.gameObject.AddComponent<TMP_InputField>();
            input.targetGraphic = surface;
            input.textViewport = area;
            input.textComponent = text;
            input.placeholder = placeholder;
            input.characterLimit = QuestionLimit;
            ArtDecoTheme.StyleInput(input, false);
            // Return sends the question.
            input.onSubmit.AddListener(_ => Ask());
            return input;
        }

        static Button AddButton(Transform parent, string name, string label, Color color, float size,
            UnityAction onClick, bool prominent)
        {
            Image image = ArtDecoTheme.CreateImage(name, parent, color);
            var button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            ArtDecoTheme.StyleButton(button, color, prominent);
            // The listener is called with no arguments, so callers pass methods such as Close or
            // Ask directly.
            button.onClick.AddListener(onClick);
            var caption = Text("Label", image.transform, label, size, ArtDecoTheme.Ivory, TextAlignmentOptions.Center);
            CaseFlowUI.SetRect(caption.rectTransform, Vector2.zero, Vector2.one, new Vector2(8, 0), new Vector2(-8, 0));
            return button;
        }

        static TextMeshProUGUI Text(string name, Transform parent, string value, float size, Color color,
            TextAlignmentOptions alignment)
        {
            var text = CaseFlowUI.UIText(name, parent, value, size, color, alignment);
            // Labels do not take pointer hits, so clicks reach the buttons and the scroll view
            // beneath them.
            text.raycastTarget = false;
            // Ellipsis is the default for every label; AddTranscriptText switches transcript lines
            // to Overflow.
            text.overflowMode = TextOverflowModes.Ellipsis;
            return text;
        }

        static void Place(RectTransform rect, Vector2 anchor, Vector2 position, Vector2 size)
        {
            // Anchors and pivot share one point, so the position is measured from that corner of
            // the parent.
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
        }

        /// <summary>
        /// Fills the parent with an equal inset on every side.
        /// </summary>
        static void Stretch(RectTransform rect, float inset) =>
            CaseFlowUI.SetRect(rect, Vector2.zero, Vector2.one, new Vector2(inset, inset), new Vector2(-inset, -inset));

        /// <summary>A full-width strip between two distances from the panel's top (negative).</summary>
        static void Band(RectTransform rect, float left, float top, float bottom) =>
            CaseFlowUI.SetRect(rect, new Vector2(0, 1), Vector2.one, new Vector2(left, bottom), new Vector2(-24, top));

        /// <summary>A full-width strip between two heights above the panel's bottom.</summary>
        static void BottomBand(RectTransform rect, float bottom, float top) =>
            CaseFlowUI.SetRect(rect, Vector2.zero, new Vector2(1, 0), new Vector2(28, bottom), new Vector2(-24, top));
    }
}
