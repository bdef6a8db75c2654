/*
 * Builds the case-flow canvas and fills it with the HUD, the shared modal layer, the accusation
 * result screen and the clickable cards used in scenario, suspect and character lists. BuildCanvas
 * creates an overlay canvas, chooses the iOS or desktop HUD, and adds a full-screen backdrop whose
 * _modalContent child receives every modal. Off iOS, each modal here starts with BeginModal, which
 * disposes any character preview, opens the backdrop through OpenModal, clears the old content and
 * returns a fresh auto-layout panel. OpenModal and CloseModal share _modalOwner, IsModalOpen and
 * _iosActionsOpen, and the HUD's accuse button reads IsModalOpen. The static card builders size
 * themselves through LayoutElement heights, so the parent's layout group positions them.
 */
using System;
using MurderMystery.Core;
using MurderMystery.Mobile;
using MurderMystery.NPC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    public partial class CaseFlowUI : MonoBehaviour
    {
        /// <summary>
        /// Hides the HUD, then fills a result modal with a headline, a summary, optional season
        /// progress and a scrolling reveal list. The reveal list is built in a fixed order:
        /// summary, unlocked season breadcrumbs, method, timeline. A null result is handled as an
        /// incorrect accusation with fallback text throughout.
        /// </summary>
        public void ShowResult(AccusationResultDto result, Action restart, Action seasonAccusation = null)
        {
            // Nothing in this method shows the HUD again, so whatever runs restart or
            // seasonAccusation is left to restore it.
            _hud.SetActive(false);
            RectTransform content = BeginModal("Result", new Vector2(1080, 850));
            // A null result yields false here, so every null path falls through to the failure
            // wording and warning colour.
            bool correct = result != null && result.correct;
            Color accent = correct ? ArtDecoTheme.SuccessText : ArtDecoTheme.WarningText;
            AddText(content, correct ? "CASE SOLVED" : "THE KILLER ESCAPES", 16, accent, TextAlignmentOptions.Center, FontStyles.Bold, 30);
            AddText(content, result?.reveal?.title ?? (correct ? "Excellent work, detective." : "A fatal mistake."), 34, Color.white, TextAlignmentOptions.Center, FontStyles.Bold, 62);
            string accused = result != null && result.accused != null ? result.accused.name : null;
            string killer = result != null && result.killer != null ? result.killer.name : null;
            // A correct accusation names only the accused. A wrong one names both, so the player
            // also learns who the killer was.
            string summary = correct
                ? "You accused " + Fallback(accused, "the killer") + " — and you were right."
                : "You accused " + Fallback(accused, "the wrong suspect") + ". The killer was "
                    + Fallback(killer, "someone else") + ".";
            AddText(content, summary, 18, Body, TextAlignmentOptions.Center, FontStyles.Normal, 48);
            // The line is skipped when episodes_required is 0 or less, which prevents a
            // meaningless "n/0" count. For example, 2 completed, 5 required and 7 clues renders
            // "SEASON PROGRESS  •  2/5 episodes  •  7 breadcrumbs".
            if (result?.season_progress != null
                && result.season_progress.episodes_required > 0)
            {
                string progress = "SEASON PROGRESS  •  "
                    + $"{result.season_progress.episodes_completed}/"
                    + $"{result.season_progress.episodes_required} episodes  •  "
                    + $"{result.season_progress.clues_discovered} breadcrumbs";
                AddText(content, progress, 13, Gold, TextAlignmentOptions.Center,
                    FontStyles.Bold, 27);
            }
            // The 490-unit scroll view sits inside the 850-tall modal, and every later reveal
            // entry is appended to list rather than to content.
            AddScrollView(content, "Reveal", 490, out RectTransform list);
            // The condition is true only when result and reveal are both non-null, which is what
            // makes the direct dereference on the next line valid.
            if (!string.IsNullOrWhiteSpace(result != null && result.reveal != null ? result.reveal.summary : null))
            {
                AddRevealText(list, result.reveal.summary, 18, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            }
            // A null clue array is treated as empty, and null entries inside it are skipped, so
            // each unlocked breadcrumb adds exactly three text rows.
            var seasonClues = result?.new_season_clues ?? Array.Empty<SeasonClueDto>();
            foreach (var clue in seasonClues)
            {
                if (clue == null)
                    continue;
                AddRevealText(list, "SEASON BREADCRUMB UNLOCKED", 13, Gold,
                    TextAlignmentOptions.TopLeft, FontStyles.Bold);
                // A positive episode number prefixes the title, so episode 3 gives "Episode 3: "
                // followed by the clue title. Otherwise the title stands alone with a season-level
                // fallback.
                string title = clue.episode_number > 0
                    ? $"Episode {clue.episode_number}: {Fallback(clue.title, "New evidence")}"
                    : Fallback(clue.title, "New season evidence");
                AddRevealText(list, title, 18, Color.white, TextAlignmentOptions.TopLeft,
                    FontStyles.Bold);
                AddRevealText(list,
                    Fallback(clue.description, "A new connection has been recorded."),
                    16, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            }
            if (!string.IsNullOrWhiteSpace(result != null && result.reveal != null ? result.reveal.murder_method : null))
            {
                AddRevealText(list, "METHOD", 13, Gold, TextAlignmentOptions.TopLeft, FontStyles.Bold);
                AddRevealText(list, result.reveal.murder_method, 17, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            }
            // The heading depends only on the array length, so a timeline made entirely of blank
            // strings still shows "HOW IT HAPPENED" with no bullets under it.
            var timeline = result?.reveal?.timeline ?? Array.Empty<string>();
            if (timeline.Length > 0)
            {
                AddRevealText(list, "HOW IT HAPPENED", 13, Gold, TextAlignmentOptions.TopLeft, FontStyles.Bold);
                foreach (string entry in timeline)
                {
                    if (!string.IsNullOrWhiteSpace(entry))
                    {
                        AddRevealText(list, "•  " + entry, 16, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal);
                    }
                }
            }
            // Two buttons appear only when the caller supplied a season callback and the server
            // marks the meta accusation as available. The comparison with true also covers a null
            // anywhere in that chain.
            if (seasonAccusation != null && result?.season_progress?.meta_accusation_available == true)
            {
                Button[] buttons = AddButtonRow(content,
                    ("Return to Mystery Selection", PanelRaised, restart),
                    ("Solve the Season Mystery", Danger, seasonAccusation));
                // The buttons come back in tuple order. Return is disabled when no restart
                // callback was given, and the season button is always live because
                // seasonAccusation is non-null in this branch.
                buttons[0].interactable = restart != null;
                buttons[1].interactable = true;
            }
            else
            {
                // The null-conditional invoke keeps a click from throwing, and the button is also
                // disabled when restart is null.
                AddButton(content, "Return to Mystery Selection", Primary, () => restart?.Invoke(), 58)
                    .interactable = restart != null;
            }
        }

        /// <summary>
        /// Creates the canvas as a child of this component. Sorting order 220 places it above
        /// overlay canvases with a lower order. The 1920x1080 reference with a match of 0.5 scales
        /// evenly between width and height, so the hard-coded sizes in this file are in those
        /// reference units.
        /// </summary>
        void BuildCanvas()
        {
            var canvasGo = new GameObject("CaseFlowCanvas", typeof(RectTransform));
            canvasGo.transform.SetParent(transform, false);
            _canvas = canvasGo.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _canvas.sortingOrder = 220;
            CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            canvasGo.AddComponent<GraphicRaycaster>();
            // ShowResult later calls _hud.SetActive, so whichever HUD builder runs here must leave
            // _hud assigned.
            if (IosExperience.Enabled)
            {
                IosSafeArea.Configure(scaler, false);
                BuildIosHud(canvasGo.transform);
            }
            else
            {
                BuildHud(canvasGo.transform);
            }

            // The backdrop is created after the HUD, which makes it a later sibling that draws
            // over it. It is stretched to cover the whole canvas so it blocks clicks to the HUD
            // while shown.
            Image modalImage = UIImage("Modal", canvasGo.transform, Backdrop);
            SetRect(modalImage.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            ArtDecoTheme.StyleBackdrop(modalImage);
            // OpenModal looks up a child named DecoSurface under this object, so that child must
            // exist before any modal opens.
            _modalRoot = modalImage.gameObject;
            _modalContent = new GameObject("ModalContent", typeof(RectTransform)).GetComponent<RectTransform>();
            _modalContent.SetParent(modalImage.transform, false);
            SetRect(_modalContent, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // The modal layer starts hidden and is shown only through OpenModal.
            _modalRoot.SetActive(false);
        }

        /// <summary>
        /// Builds the desktop HUD as a full-screen layer with a CanvasGroup. It holds the case
        /// identity card at top left, the clock at top right, the case-notes button beside the
        /// clock and the accuse button at bottom right. It is left inactive until a case starts.
        /// </summary>
        void BuildHud(Transform parent)
        {
            var hud = new GameObject("CaseHUD", typeof(RectTransform));
            hud.transform.SetParent(parent, false);
            SetRect((RectTransform)hud.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            _hud = hud;
            _hudGroup = hud.AddComponent<CanvasGroup>();

            var identity = UIImage("CaseIdentity", (RectTransform)hud.transform, Panel);
            Place(identity.rectTransform, new Vector2(0, 1), new Vector2(30, -28), new Vector2(440, 98), new Vector2(0, 1));
            ArtDecoTheme.StyleCard(identity);
            var identityRule = UIImage("IdentityRule", identity.transform, Gold);
            // The zero-width anchor span plus a 3-unit offset produces a thin gold strip along the
            // card's left edge.
            SetRect(identityRule.rectTransform, new Vector2(0, 0), new Vector2(0, 1), Vector2.zero, new Vector2(3, 0));
            _hudTitle = UIText("CaseTitle", identity.transform, "Active Investigation", 29, Body, TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
            ArtDecoTheme.Display(_hudTitle);
            _hudTitle.overflowMode = TextOverflowModes.Ellipsis;
            // The title takes the upper part of the card (anchors .39 to 1), and the investigator
            // line below it takes 0 to .41, so the two bands overlap slightly.
            SetRect(_hudTitle.rectTransform, new Vector2(0, .39f), new Vector2(1, 1), new Vector2(23, 0), new Vector2(-20, -8));
            _hudInvestigator = UIText("Investigator", identity.transform, "INVESTIGATION", 11, Gold, TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
            _hudInvestigator.characterSpacing = 2.2f;
            SetRect(_hudInvestigator.rectTransform, new Vector2(0, 0), new Vector2(1, .41f), new Vector2(24, 8), new Vector2(-16, 0));

            var clock = UIImage("CaseClock", (RectTransform)hud.transform, Panel);
            Place(clock.rectTransform, new Vector2(1, 1), new Vector2(-30, -28), new Vector2(148, 98), new Vector2(1, 1));
            ArtDecoTheme.StyleCard(clock);
            var clockLabel = UIText("ClockLabel", clock.transform, "TIME REMAINING", 11, Muted, TextAlignmentOptions.Center, FontStyles.Normal);
            clockLabel.characterSpacing = 1.8f;
            SetRect(clockLabel.rectTransform, new Vector2(0, .67f), Vector2.one, new Vector2(2, 0), new Vector2(-2, -8));
            _timerText = UIText("Timer", clock.transform, "00:00", 34, Body, TextAlignmentOptions.Center, FontStyles.Normal);
            ArtDecoTheme.Body(_timerText);
            SetRect(_timerText.rectTransform, new Vector2(0, .08f), new Vector2(1, .72f), new Vector2(0, 0), new Vector2(0, 0));

            // The button's own label is empty; its visible text comes from the two child labels
            // added below. InventoryUI is looked up at click time, so the click does nothing if
            // none exists.
            var evidenceButton = UIButton("Evidence", (RectTransform)hud.transform, Panel, "", 14, () =>
            {
                FindFirstObjectByType<InventoryUI>()?.Open();
            });
            // The x offset of -196 equals the clock's 30 inset plus its 148 width plus an 18-unit
            // gap, which places this button just left of the clock.
            Place((RectTransform)evidenceButton.transform, new Vector2(1, 1), new Vector2(-196, -28), new Vector2(150, 98), new Vector2(1, 1));
            var evidenceLabel = UIText("EvidenceLabel", evidenceButton.transform, "CASE NOTES  [ I ]", 11, Muted, TextAlignmentOptions.Center, FontStyles.Normal);
            evidenceLabel.characterSpacing = 1.6f;
            SetRect(evidenceLabel.rectTransform, new Vector2(0, .67f), Vector2.one, new Vector2(2, 0), new Vector2(-2, -8));
            _clueText = UIText("Clues", evidenceButton.transform, "0 clues", 21, Body, TextAlignmentOptions.Center, FontStyles.Normal);
            SetRect(_clueText.rectTransform, new Vector2(0, .08f), new Vector2(1, .72f), new Vector2(0, 0), new Vector2(0, 0));

            // Clicks are ignored while any modal is marked open, and the null-conditional
            // tolerates a missing accuse handler.
            _accuseButton = UIButton("Accuse", (RectTransform)hud.transform, Panel, "Make an accusation", 14, () =>
            {
                if (!IsModalOpen) _accuseAction?.Invoke();
            });
            Place((RectTransform)_accuseButton.transform, new Vector2(1, 0), new Vector2(-30, 30), new Vector2(236, 50), new Vector2(1, 0));
            _hud.SetActive(false);
        }

        /// <summary>
        /// Returns the panel that callers fill with children. Its VerticalLayoutGroup controls
        /// child width and height, so each child needs layout sizes to appear correctly. On iOS the
        /// whole job is handed to BeginIosModal. Otherwise the steps run in this order: dispose the
        /// preview, open, clear old content, then build, so no earlier modal's children or preview
        /// survive into the new one.
        /// </summary>
        RectTransform BeginModal(string name, Vector2 size)
        {
            if (IosExperience.Enabled)
            {
                return BeginIosModal(name);
            }
            DisposeCharacterPreview();
            OpenModal(false);
            ClearChildren(_modalContent);
            Image panel = UIImage(name, _modalContent, Panel);
            Place(panel.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero, size, new Vector2(0.5f, 0.5f));
            panel.gameObject.AddComponent<ModalFit>();
            VerticalLayoutGroup layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(42, 42, 34, 34);
            layout.spacing = 12;
            layout.childAlignment = TextAnchor.UpperCenter;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            ArtDecoTheme.StylePanel(panel, true);
            // The entrance animation component is added only in play mode.
            if (Application.isPlaying)
                panel.gameObject.AddComponent<ModalEntrance>();
            return panel.rectTransform;
        }

        /// <summary>
        /// Closes the dialogue and inventory screens first, so only one overlay is open at a time.
        /// With caseActions the backdrop drops to 35% alpha and DecoSurface is hidden, giving a
        /// lighter overlay. Moving the root to the last sibling keeps it drawn above the HUD.
        /// </summary>
        void OpenModal(bool caseActions = false)
        {
            CloseCompetingUi();
            _iosActionsOpen = caseActions;
            _modalRoot.GetComponent<Image>().color = caseActions
                ? new Color(Backdrop.r, Backdrop.g, Backdrop.b, .35f)
                : Backdrop;
            _modalRoot.transform.Find("DecoSurface").gameObject.SetActive(!caseActions);
            _modalOwner = this;
            IsModalOpen = true;
            _modalRoot.SetActive(true);
            _modalRoot.transform.SetAsLastSibling();
        }

        /// <summary>
        /// IsModalOpen is cleared only when this instance is the recorded owner, so closing here
        /// does not reset a flag set by another owner. On iOS, portrait mode is reset and the safe
        /// area is reconfigured back to its default.
        /// </summary>
        void CloseModal()
        {
            _iosActionsOpen = false;
            if (IosExperience.Enabled)
            {
                _iosPortraitModal = false;
                IosSafeArea.Configure(_canvas.GetComponent<CanvasScaler>(), false);
            }
            DisposeCharacterPreview();
            if (_modalRoot != null) _modalRoot.SetActive(false);
            if (_modalOwner == this) { _modalOwner = null; IsModalOpen = false; }
        }

        /// <summary>
        /// The stage is deactivated before disposal so it stops rendering at once. Setting the
        /// field to null makes repeat calls return early.
        /// </summary>
        void DisposeCharacterPreview()
        {
            if (_characterPreviewStage == null)
                return;
            _characterPreviewStage.gameObject.SetActive(false);
            DisposeUI(_characterPreviewStage.gameObject);
            _characterPreviewStage = null;
        }

        /// <summary>
        /// Each screen's static IsOpen flag decides whether to close it, and only the first
        /// instance found is closed.
        /// </summary>
        static void CloseCompetingUi()
        {
            NPCDialogueUI dialogue = UnityEngine.Object.FindFirstObjectByType<NPCDialogueUI>();
            if (dialogue != null && NPCDialogueUI.IsOpen) dialogue.Close();
            InventoryUI inventory = UnityEngine.Object.FindFirstObjectByType<InventoryUI>();
            if (inventory != null && InventoryUI.IsOpen) inventory.Close();
        }

        /// <summary>
        /// Adds an EventSystem with an Input System UI module only when none is current, so
        /// repeated calls do not create duplicates.
        /// </summary>
        static void EnsureEventSystem()
        {
            if (EventSystem.current != null) return;
            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
        }

        /// <summary>
        /// Builds one 150-tall clickable scenario card; scenario must be non-null because its id is
        /// read right away. When the environment key resolves, the registry's display name always
        /// replaces the setting, but its episode number is used only if the scenario's own number
        /// is 0 or less. For example, episode_number 0 with a registry episode of 4 shows "EPISODE
        /// 4", and with neither positive the badge reads "MYSTERY".
        /// </summary>
        static void AddScenarioCard(Transform parent, ScenarioSummaryDto scenario, Action clicked, bool interactable)
        {
            var image = UIImage("Scenario_" + scenario.id, parent, Card);
            var layout = image.gameObject.AddComponent<LayoutElement>();
            layout.minHeight = 150;
            layout.preferredHeight = 150;
            var button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.interactable = interactable;
            // The callback is captured and invoked null-safely, so a card with no action does
            // nothing when clicked.
            button.onClick.AddListener(() => clicked?.Invoke());
            ArtDecoTheme.StyleCard(image, true);
            ArtDecoTheme.StyleButton(button, Card);

            var name = UIText("Title", image.transform, Fallback(scenario.title, "Untitled Mystery"), 24, Color.white,
                TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            // Every text element on the card turns off raycasting so clicks pass through to the
            // button's image.
            name.raycastTarget = false;
            // The right offset of -210 keeps the left-hand text clear of the badge and "Select
            // Case" column on the right.
            SetRect(name.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(24, -47), new Vector2(-210, -10));

            int episodeNumber = scenario.episode_number;
            string setting = scenario.setting;
            if (EpisodeEnvironmentRegistry.TryResolve(scenario.environment_key, out var environment))
            {
                if (episodeNumber <= 0)
                    episodeNumber = environment.EpisodeNumber;
                setting = environment.DisplayName;
            }

            string badge = episodeNumber > 0
                ? $"EPISODE {episodeNumber}"
                : "MYSTERY";
            var number = UIText("EpisodeBadge", image.transform, badge, 13, Gold,
                TextAlignmentOptions.Center, FontStyles.Bold);
            number.raycastTarget = false;
            Place(number.rectTransform, new Vector2(1, 1), new Vector2(-24, -27),
                new Vector2(170, 26), new Vector2(1, 1));

            var place = UIText("Environment", image.transform, setting ?? string.Empty, 11,
                Muted, TextAlignmentOptions.Center, FontStyles.Bold);
            place.raycastTarget = false;
            place.overflowMode = TextOverflowModes.Ellipsis;
            Place(place.rectTransform, new Vector2(1, 1), new Vector2(-24, -57),
                new Vector2(190, 24), new Vector2(1, 1));

            string duration = FormatDuration(scenario.duration_seconds);
            string victim = string.IsNullOrWhiteSpace(scenario.victim_name)
                ? string.Empty
                : "Victim: " + scenario.victim_name;
            // The separator is added only when both parts are present. If either is empty, the
            // plain concatenation yields the other part alone, or an empty string when both are
            // empty.
            string detailText = victim.Length > 0 && duration.Length > 0
                ? victim + "   •   " + duration
                : victim + duration;
            var details = UIText("Details", image.transform, detailText, 14, Gold,
                TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            details.raycastTarget = false;
            SetRect(details.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(24, -75),
                new Vector2(-210, -48));

            // The fallback is the raw scenario.setting, not the registry display name resolved
            // above.
            string synopsis = !string.IsNullOrWhiteSpace(scenario.briefing)
                ? scenario.briefing
                : scenario.setting;
            var summary = UIText("Summary", image.transform, synopsis ?? string.Empty, 15, Body,
                TextAlignmentOptions.TopLeft, FontStyles.Normal);
            summary.raycastTarget = false;
            summary.overflowMode = TextOverflowModes.Ellipsis;
            SetRect(summary.rectTransform, new Vector2(0, 1), Vector2.one,
                new Vector2(24, -136), new Vector2(-210, -78));

            var arrow = UIText("Select Case  ›", image.transform, "Select Case  ›", 16, Color.white,
                TextAlignmentOptions.Center, FontStyles.Bold);
            arrow.raycastTarget = false;
            Place(arrow.rectTransform, new Vector2(1, .5f), new Vector2(-24, 0), new Vector2(160, 44), new Vector2(1, .5f));
        }

        /// <summary>
        /// Builds a 78-tall clickable suspect row; suspect must be non-null. The 62-unit portrait
        /// is looked up by id and name and placed 10 units from the left. The name starts at 86,
        /// which is 10 plus 62 plus a 14-unit gap. On iOS the name auto-sizes between 12 and 20.
        /// </summary>
        static Image AddSuspectCard(Transform parent, NpcDto suspect, Action clicked)
        {
            var image = UIImage("Suspect_" + suspect.id, parent, Card);
            var layout = image.gameObject.AddComponent<LayoutElement>();
            layout.minHeight = 78;
            layout.preferredHeight = 78;
            var button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(() => clicked?.Invoke());
            ArtDecoTheme.StyleCard(image);
            ArtDecoTheme.StyleButton(button, Card);

            Place(NpcPortrait.Create(image.transform, NpcPortrait.FindWitness(suspect.id, suspect.name), suspect.name, suspect.role),
                new Vector2(0, .5f), new Vector2(10, 0), new Vector2(62, 62), new Vector2(0, .5f));
            var name = UIText("Name", image.transform, string.IsNullOrWhiteSpace(suspect.name) ? "Unknown suspect" : suspect.name,
                20, Body, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            name.raycastTarget = false;
            if (IosExperience.Enabled)
            {
                name.enableAutoSizing = true;
                name.fontSizeMin = 12;
                name.fontSizeMax = 20;
            }
            SetRect(name.rectTransform, new Vector2(0, .5f), new Vector2(1, 1), new Vector2(86, -4), new Vector2(-70, -3));
            var role = UIText("Role", image.transform, suspect.role ?? string.Empty, 13, Muted, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            role.raycastTarget = false;
            role.overflowMode = TextOverflowModes.Ellipsis;
            SetRect(role.rectTransform, Vector2.zero, new Vector2(1, .5f), new Vector2(86, 6), new Vector2(-70, 0));
            var mark = UIText("Mark", image.transform, "›", 28, Color.white, TextAlignmentOptions.Center, FontStyles.Bold);
            mark.raycastTarget = false;
            Place(mark.rectTransform, new Vector2(1, .5f), new Vector2(-20, 0), new Vector2(42, 60), new Vector2(1, .5f));
            return image;
        }

        /// <summary>
        /// Builds a 126-tall clickable character card with no portrait, so its text starts 22 units
        /// in. The bio fills the space below the appearances line, from offset -74 down to 10 above
        /// the bottom, and is truncated with an ellipsis when too long.
        /// </summary>
        static Image AddCharacterCard(Transform parent, CharacterDto character, Action clicked)
        {
            var image = UIImage("Character_" + character.id, parent, Card);
            var layout = image.gameObject.AddComponent<LayoutElement>();
            layout.minHeight = 126;
            layout.preferredHeight = 126;
            var button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(() => clicked?.Invoke());
            ArtDecoTheme.StyleCard(image);
            ArtDecoTheme.StyleButton(button, Card);
            var name = UIText("Name", image.transform, Fallback(character.name, "Unknown figure"), 21, Color.white, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            name.raycastTarget = false;
            if (IosExperience.Enabled)
            {
                name.enableAutoSizing = true;
                name.fontSizeMin = 12;
                name.fontSizeMax = 21;
            }
            SetRect(name.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(22, -48), new Vector2(-72, -5));
            string appearanceText = FormatEpisodeNumbers(character.episode_numbers);
            // When FormatEpisodeNumbers returns blank, the line reads "Season suspect" instead.
            var appearances = UIText("Appearances", image.transform,
                string.IsNullOrWhiteSpace(appearanceText) ? "Season suspect" : appearanceText,
                13, Gold, TextAlignmentOptions.MidlineLeft, FontStyles.Bold);
            appearances.raycastTarget = false;
            SetRect(appearances.rectTransform, new Vector2(0, 1), Vector2.one,
                new Vector2(22, -72), new Vector2(-72, -48));
            var bio = UIText("Bio", image.transform, character.public_bio ?? string.Empty, 14, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            bio.raycastTarget = false;
            bio.overflowMode = TextOverflowModes.Ellipsis;
            SetRect(bio.rectTransform, Vector2.zero, Vector2.one, new Vector2(22, 10), new Vector2(-72, -74));
            var mark = UIText("Mark", image.transform, "›", 28, Color.white, TextAlignmentOptions.Center, FontStyles.Bold);
            mark.raycastTarget = false;
            Place(mark.rectTransform, new Vector2(1, .5f), new Vector2(-20, 0), new Vector2(42, 60), new Vector2(1, .5f));
            return image;
        }
    }
}
