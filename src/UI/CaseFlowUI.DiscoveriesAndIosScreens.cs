/*
 * Builds the modal screens used during a case: full-screen puzzle screens with back and hint
 * buttons, a title plate and a hidden notice strip; discovery cards for recovered evidence; and
 * iOS screens, which are portrait scrolling forms, the account sign-in card, the in-case HUD with
 * its actions menu, and the briefing dossier. Most screens first dispose the character preview,
 * open the shared modal and clear _modalContent, so only one screen's children exist at a time.
 * The iOS paths also reconfigure the canvas scaler through IosSafeArea for portrait or landscape
 * and record that choice in _iosPortraitModal. The laundry puzzle combines these parts: it builds
 * puzzle chrome, attaches a view to it, and gives that view ShowLaundryDiscovery as a callback.
 */
using System;
using System.Linq;
using UnityEngine.EventSystems;
using MurderMystery.Core;
using MurderMystery.NPC;
using MurderMystery.Mystery;
using MurderMystery.Player;
using MurderMystery.Mobile;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    public partial class CaseFlowUI : MonoBehaviour
    {
        /// <summary>
        /// Resets the modal to a non-portrait state, builds the shared chrome for a puzzle screen
        /// and returns it, so the caller can attach its own view and listeners. The screen fills
        /// the modal and is created before the safe-area layer, so the buttons and plates added
        /// later draw over it. The returned height is the band used by the top row: on iOS 10 + 44
        /// + 4 = 58, elsewhere 16 + 70.4 + 6.4 = 92.8, which lets a view keep its content below the
        /// back and hint buttons.
        /// </summary>
        private InstrumentChrome BeginInstrumentScreen(string name, string title)
        {
            bool ios = IosExperience.Enabled;
            _iosPortraitModal = false;
            // Only iOS forces the scaler to landscape here; on other platforms the scaler is left
            // as it was.
            if (ios) IosSafeArea.Configure(_canvas.GetComponent<CanvasScaler>(), portrait: false);
            DisposeCharacterPreview();
            OpenModal(false);
            ClearChildren(_modalContent);

            RectTransform screen = new GameObject(name, typeof(RectTransform), typeof(RawImage)).GetComponent<RectTransform>();
            screen.SetParent(_modalContent, false);
            SetRect(screen, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            RectTransform safe = IosSafeArea.Create(_modalContent, keyboard: false);
            SetRect(safe, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            safe.GetComponent<IosSafeArea>().Refresh();

            // Non-iOS layouts multiply every size by 1.6, so the inset becomes 16 and the button
            // side becomes 70.4.
            float scale = ios ? 1f : 1.6f;
            float inset = 10f * scale;
            float buttonSize = 44f * scale;

            Button back = UIButton("Back", safe, PanelRaised, "Back", 15f * scale);
            Place(back.transform as RectTransform, new Vector2(0, 1), new Vector2(inset, -inset), new Vector2(78f * scale, buttonSize), new Vector2(0, 1));

            Button hint = UIButton("Hint", safe, PanelRaised, "?", 21f * scale);
            Place(hint.transform as RectTransform, Vector2.one, new Vector2(-inset, -inset), new Vector2(buttonSize, buttonSize), Vector2.one);

            Image plate = UIImage("TitlePlate", safe, new Color(0.013f, 0.023f, 0.027f, 0.72f));
            plate.raycastTarget = false;
            TextMeshProUGUI titleText = UIText("Title", plate.transform, title, 16f * scale, Gold, TextAlignmentOptions.Center);
            titleText.raycastTarget = false;
            titleText.textWrappingMode = TextWrappingModes.NoWrap;
            titleText.overflowMode = TextOverflowModes.Ellipsis;
            SetRect(titleText.rectTransform, Vector2.zero, Vector2.one, new Vector2(14f * scale, 0f), new Vector2(-14f * scale, 0f));
            // Caps the plate at 844 on iOS or 1920 elsewhere, less 96 × scale on each side: 652 on
            // iOS, 1612.8 elsewhere.
            float maxPlateWidth = (ios ? 844f : 1920f) - 2f * (96f * scale);
            // The plate follows the title's preferred width plus 14 × scale on each side, matching
            // the text offsets above. Titles wider than the cap are cut off with an ellipsis.
            float plateWidth = Mathf.Min(titleText.GetPreferredValues(title).x + 28f * scale, maxPlateWidth);
            Place(plate.rectTransform, new Vector2(0.5f, 1), new Vector2(0f, -(inset + 6f * scale)),
                new Vector2(plateWidth, buttonSize - 12f * scale), new Vector2(0.5f, 1));

            Image notice = UIImage("Notice", safe, new Color(0.013f, 0.023f, 0.027f, 0.88f));
            notice.raycastTarget = false;
            // The notice strip sits at the bottom centre and starts hidden. Callers only reach its
            // text, through the returned InstrumentChrome.
            Place(notice.rectTransform, new Vector2(0.5f, 0f), new Vector2(0f, inset + 4f * scale), new Vector2(400f * scale, 36f * scale), new Vector2(0.5f, 0f));
            TextMeshProUGUI noticeText = UIText("Text", notice.transform, "", 14f * scale, Body, TextAlignmentOptions.Center);
            noticeText.raycastTarget = false;
            noticeText.textWrappingMode = TextWrappingModes.Normal;
            SetRect(noticeText.rectTransform, Vector2.zero, Vector2.one, new Vector2(12f * scale, 4f * scale), new Vector2(-12f * scale, -4f * scale));
            notice.gameObject.SetActive(false);

            return new InstrumentChrome(screen, back, hint, noticeText, inset + buttonSize + 4f * scale);
        }

        private void ShowInvestigationDiscovery(InvestigationPuzzle puzzle)
        {
            // An unrecovered puzzle shows nothing and leaves the modal as it is.
            if (!puzzle.Recovered) return;
            // Optional puzzles are labelled as season leads, and their footer also mentions the
            // season board. All others are shown as physical evidence.
            ShowDiscoveryCard(puzzle.Definition.optional ? "SEASON LEAD" : "PHYSICAL EVIDENCE",
                puzzle.Discovery.Name, puzzle.Definition.location, puzzle.Discovery.Description,
                puzzle.Definition.optional ? "Saved in Case Notes and on the season board." : "Saved in Case Notes.");
        }

        private void ShowLaundryDiscovery()
        {
            // Looks up the laundry evidence by its key. When no entry has a key, the card is
            // skipped and the modal closes instead.
            var laundry = EvidenceInventory.Entries.FirstOrDefault(e => e.Key == "stained_jacket");
            if (string.IsNullOrEmpty(laundry.Key))
            {
                CloseModal();
                return;
            }

            // An entry without a source is shown as found at the laundry machine.
            ShowDiscoveryCard("PHYSICAL EVIDENCE", laundry.Name,
                string.IsNullOrEmpty(laundry.Source) ? "Laundry machine" : laundry.Source,
                laundry.Description, "Saved in Case Notes.");
        }

        private void ShowDiscoveryCard(string eyebrow, string name, string location, string description, string footer)
        {
            // Every row gets a fixed height, for a total of 506 inside the 900 × 670 modal.
            RectTransform p = BeginModal("InvestigationDiscovery", new Vector2(900, 670));
            AddText(p, eyebrow, 15, Gold, TextAlignmentOptions.Left, FontStyles.Bold, 28);
            AddText(p, name, 32, Body, TextAlignmentOptions.Left, FontStyles.Bold, 76);
            AddText(p, location, 16, Muted, TextAlignmentOptions.Left, FontStyles.Normal, 40);
            AddText(p, description, 20, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal, 260);
            AddText(p, footer, 16, Muted, TextAlignmentOptions.Left, FontStyles.Normal, 44);
            AddButton(p, "Back to investigation", PanelRaised, CloseModal, 58);
        }

        /// <summary>
        /// Builds a portrait scrolling form: a safe area, then a scroll image, then a masked
        /// viewport, then a top-anchored panel. The panel's VerticalLayoutGroup and
        /// ContentSizeFitter grow it to the preferred height of its children, and it serves as the
        /// ScrollRect content. Callers add rows to the returned panel. Callers reach the scroll
        /// image as panel.parent.parent, as ShowIosSignIn does, so this nesting has to stay.
        /// </summary>
        private RectTransform BeginIosModal(string name)
        {
            _iosPortraitModal = true;
            IosSafeArea.Configure(_canvas.GetComponent<CanvasScaler>(), true);
            DisposeCharacterPreview();
            OpenModal(false);
            ClearChildren(_modalContent);
            RectTransform safe = IosSafeArea.Create(_modalContent, true);
            Image scroll = UIImage(name + "Scroll", safe, Panel);
            SetRect(scroll.rectTransform, Vector2.zero, Vector2.one, new Vector2(8, 6), new Vector2(-8, -6));
            ScrollRect sr = scroll.gameObject.AddComponent<ScrollRect>();
            // Scrolls only vertically and clamps at the ends, so content can't be dragged past its
            // edges.
            sr.horizontal = false; sr.movementType = ScrollRect.MovementType.Clamped;
            RectTransform viewport = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D)).GetComponent<RectTransform>();
            viewport.SetParent(scroll.transform, false);
            SetRect(viewport, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            sr.viewport = viewport;
            Image panel = UIImage(name, viewport, Panel);
            // Anchored across the top with its pivot at the top and a zero sizeDelta, so its width
            // matches the viewport and its fitted height extends downward.
            panel.rectTransform.anchorMin = new Vector2(0, 1); panel.rectTransform.anchorMax = Vector2.one;
            panel.rectTransform.pivot = new Vector2(.5f, 1); panel.rectTransform.sizeDelta = Vector2.zero;
            var layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(20, 20, 16, 16); layout.spacing = 10;
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            panel.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            sr.content = panel.rectTransform;
            panel.gameObject.AddComponent<IosFormScroll>();
            return panel.rectTransform;
        }

        /// <summary>
        /// On iOS, moves the first two buttons out of their shared row into a dock at the bottom of
        /// the scroll area, so they stay visible while the form scrolls. It requires a panel inside
        /// a ScrollRect and at least two buttons whose parent is that row. The scroll's bottom edge
        /// rises to 138 to clear the dock, which spans from 6 to 130 above the bottom.
        /// </summary>
        private static void PinIosAccusationButtons(RectTransform panel, Button[] buttons)
        {
            if (!IosExperience.Enabled) return;
            RectTransform scroll = (RectTransform)panel.GetComponentInParent<ScrollRect>().transform;
            scroll.offsetMin = new Vector2(scroll.offsetMin.x, 138);
            Image dock = UIImage("AccusationActions", scroll.parent, Panel);
            SetRect(dock.rectTransform, Vector2.zero, new Vector2(1, 0), new Vector2(8, 6), new Vector2(-8, 130));
            VerticalLayoutGroup layout = dock.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(20, 20, 10, 10); layout.spacing = 8;
            layout.childControlWidth = layout.childControlHeight = true; layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            GameObject row = buttons[0].transform.parent.gameObject;
            // Reversed order, so buttons[1] is placed above buttons[0] in the dock.
            foreach (Button button in new[] { buttons[1], buttons[0] })
            {
                button.transform.SetParent(dock.transform, false);
                LayoutElement element = button.GetComponent<LayoutElement>();
                // Each button must carry a LayoutElement. Two rows of 48, plus a spacing of 8 and
                // padding of 10 + 10, add up to 124, which is exactly the dock height of 130 − 6.
                element.minHeight = element.preferredHeight = 48; element.flexibleHeight = 0;
                TMP_Text text = button.GetComponentInChildren<TMP_Text>();
                text.enableAutoSizing = true; text.fontSizeMin = 12; text.fontSizeMax = 17;
                text.margin = new Vector4(12, 4, 12, 4);
            }
            row.SetActive(false);
            DisposeUI(row);
        }

        /// <summary>
        /// Shows the account card in a portrait form. The submit delegate receives the email, the
        /// password, the confirmation text (null when signing in) and the register flag. The switch
        /// button calls ShowAccountSignIn again with register flipped and the same delegate, so the
        /// form is rebuilt in the other mode.
        /// </summary>
        private void ShowIosSignIn(Action<string, string, string, bool> submit, bool register, string error)
        {
            RectTransform content = BeginIosModal("AccountSignIn");
            // Clears the panel and the scroll image, which is two levels up through the viewport,
            // so only the styled card is visible. The top padding of 120 below pushes the card
            // down.
            content.GetComponent<Image>().color = Color.clear;
            content.parent.parent.GetComponent<Image>().color = Color.clear;
            content.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(0, 0, 120, 0);
            Image cardImage = UIImage("AccountCard", content, Panel);
            ArtDecoTheme.StylePanel(cardImage, flat: true);
            RectTransform card = cardImage.rectTransform;
            var cardLayout = card.gameObject.AddComponent<VerticalLayoutGroup>();
            cardLayout.padding = new RectOffset(20, 20, 20, 20); cardLayout.spacing = 10;
            cardLayout.childControlWidth = cardLayout.childControlHeight = true;
            cardLayout.childForceExpandWidth = true; cardLayout.childForceExpandHeight = false;
            AddAccountMascot(card, mobile: true);
            AddText(card, "DETECTIVE DECO", 28f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 38f);
            if (register)
            {
                AddText(card, "Your investigation starts here.", 32f, Body,
                    TextAlignmentOptions.Left, FontStyles.Normal, 70f);
                AddText(card, "Create your account to begin.", 17f, Muted,
                    TextAlignmentOptions.Left, FontStyles.Normal, 40f);
            }
            AddText(card, "EMAIL ADDRESS", 12f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 22f);
            TMP_InputField email = AddSingleLineInput(card, "Email", "you@example.com", 254, 52);
            email.contentType = TMP_InputField.ContentType.EmailAddress;
            AddText(card, "PASSWORD", 12f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 22f);
            TMP_InputField password = AddSingleLineInput(card, "Password",
                register ? "At least 12 characters" : "Enter your password", 72, 52);
            password.contentType = TMP_InputField.ContentType.Password;
            TMP_InputField confirm = null;
            if (register)
            {
                AddText(card, "CONFIRM PASSWORD", 12f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 22f);
                confirm = AddSingleLineInput(card, "ConfirmPassword", "Repeat your password", 72, 52);
                confirm.contentType = TMP_InputField.ContentType.Password;
            }
            // An error passed in from the previous attempt is shown above the buttons.
            if (!string.IsNullOrWhiteSpace(error))
                AddText(card, error, 15f, ArtDecoTheme.Gold, TextAlignmentOptions.Left, FontStyles.Normal, 40f);
            // Declared before the buttons so the submit lambda captures the variable. It is
            // assigned only after the buttons exist, and the lambda reads it at click time. The
            // click goes through autofill.Submit rather than calling the delegate directly.
            IosAccountAutofill autofill = null;
            Button submitButton = AddButton(card, register ? "Create account" : "Sign in", Primary, () => autofill.Submit(), 50f);
            AddButton(card, register ? "Already have an account? Sign in" : "New here? Create an account",
                PanelRaised, () => ShowAccountSignIn(submit, !register), 50f);
            AddButton(card, "Privacy & support", PanelRaised, () =>
                Application.OpenURL("https://casefiles.example/privacy"), 44f);
            autofill = card.gameObject.AddComponent<IosAccountAutofill>();
            // The delegate reads the fields' text when it runs, not now. confirm?.text yields null
            // in sign-in mode, where no confirm field exists.
            autofill.Configure(email, password, confirm, submitButton, () => submit?.Invoke(email.text, password.text, confirm?.text, register));
        }

        /// <summary>
        /// Finds the first IosAccountAutofill under this object and does nothing when no sign-in
        /// form is present.
        /// </summary>
        public void SetIosAccountSubmitting()
        {
            IosAccountAutofill autofill = GetComponentInChildren<IosAccountAutofill>();
            if (autofill != null) autofill.SetSubmitting();
        }

        /// <summary>
        /// Like SetIosAccountSubmitting, this is a no-op when the sign-in card isn't showing.
        /// </summary>
        public void CompleteIosAccountSignIn()
        {
            IosAccountAutofill autofill = GetComponentInChildren<IosAccountAutofill>();
            if (autofill != null) autofill.Complete();
        }

        /// <summary>
        /// Builds the landscape HUD inside a safe area. The case identity sits top left, the clock
        /// and menu top right, and the case-notes button with the clue count bottom right. The root
        /// is stored in _hud, with a CanvasGroup for fading, and the text fields are kept for later
        /// updates. The HUD starts inactive.
        /// </summary>
        private void BuildIosHud(Transform canvas)
        {
            RectTransform safe = IosSafeArea.Create(canvas);
            safe.name = "CaseHUD";
            _hud = safe.gameObject; _hudGroup = _hud.AddComponent<CanvasGroup>();

            Image identity = UIImage("CaseIdentity", safe, Panel);
            Place(identity.rectTransform, new Vector2(0, 1), new Vector2(12, -8), new Vector2(260, 54), new Vector2(0, 1));
            _hudTitle = UIText("CaseTitle", identity.transform, "Investigation", 17, Body, TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
            _hudTitle.overflowMode = TextOverflowModes.Ellipsis;
            SetRect(_hudTitle.rectTransform, new Vector2(0, .35f), Vector2.one, new Vector2(12, 0), new Vector2(-8, -4));
            _hudInvestigator = UIText("Investigator", identity.transform, "", 10, Gold, TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
            SetRect(_hudInvestigator.rectTransform, Vector2.zero, new Vector2(1, .4f), new Vector2(12, 3), new Vector2(-8, 0));

            Image clock = UIImage("CaseClock", safe, Panel);
            // The menu button covers 12 + 54 = 66 units from the right edge, so placing the
            // clock's right edge at 76 leaves a 10-unit gap between them.
            Place(clock.rectTransform, new Vector2(1, 1), new Vector2(-76, -8), new Vector2(84, 54), Vector2.one);
            _timerText = UIText("Timer", clock.transform, "00:00", 23, Body, TextAlignmentOptions.Center, FontStyles.Normal);
            SetRect(_timerText.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            Button evidence = UIButton("Evidence", safe, Primary, "Case notes", 15, () => FindFirstObjectByType<InventoryUI>()?.Open());
            Place(evidence.transform as RectTransform, new Vector2(1, 0), new Vector2(-12, 12), new Vector2(112, 54), new Vector2(1, 0));
            _clueText = UIText("Clues", safe, "0 clues", 12, Muted, TextAlignmentOptions.TopRight, FontStyles.Normal);
            // The case-notes button ends at 12 + 54 = 66 above the bottom, so the label at 72 sits
            // 6 units above it.
            Place(_clueText.rectTransform, new Vector2(1, 0), new Vector2(-14, 72), new Vector2(108, 18), new Vector2(1, 0));

            Button actions = UIButton("CaseActions", safe, Panel, "Menu", 12, ShowIosCaseActions);
            Place(actions.transform as RectTransform, Vector2.one, new Vector2(-12, -8), new Vector2(54, 54), Vector2.one);
            _hud.SetActive(false);
        }

        private void ShowIosCaseActions()
        {
            // The menu won't open over another modal, dialogue or inventory, or while the HUD is
            // hidden.
            if (IsModalOpen || NPCDialogueUI.IsOpen || InventoryUI.IsOpen || !_hud.activeSelf) return;
            _iosPortraitModal = false;
            IosSafeArea.Configure(_canvas.GetComponent<CanvasScaler>(), portrait: false);
            OpenModal(true);
            IosTouchControls.ResetInput();
            ClearChildren(_modalContent);

            // A clear full-screen button closes the menu on any tap outside the panel. It is
            // created before the safe area, so the panel draws above it and receives its own taps
            // first.
            Image blocker = UIImage("DismissCaseActions", _modalContent, Color.clear);
            SetRect(blocker.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            Button dismiss = blocker.gameObject.AddComponent<Button>();
            dismiss.targetGraphic = blocker; dismiss.transition = Selectable.Transition.None;
            dismiss.onClick.AddListener(CloseModal);

            RectTransform safe = IosSafeArea.Create(_modalContent);
            Image panel = UIImage("CaseActionsMenu", safe, Panel);
            Place(panel.rectTransform, Vector2.one, new Vector2(-12, -70), new Vector2(280, 216), Vector2.one);
            ArtDecoTheme.StylePanel(panel, flat: true);
            Place(UIText("Heading", panel.transform, "CASE ACTIONS", 12, Gold,
                TextAlignmentOptions.MidlineLeft).rectTransform, new Vector2(0, 1), new Vector2(24, -12), new Vector2(176, 40), new Vector2(0, 1));
            Place(UIButton("CloseCaseActions", panel.transform, Panel, "×", 22, CloseModal).transform as RectTransform,
                Vector2.one, new Vector2(-8, -6), new Vector2(44, 44), Vector2.one);
            Place(UIText("Hint", panel.transform, "Exit saves your case and time left.", 13, Muted,
                TextAlignmentOptions.MidlineLeft).rectTransform, new Vector2(0, 1), new Vector2(16, -50), new Vector2(248, 30), new Vector2(0, 1));

            // Taps are ignored unless _iosActionsOpen is set and an accusation action exists. The
            // action is copied and the modal closed before the action is invoked, so the action
            // runs with the menu gone and can open its own modal.
            Button accuse = UIButton("MakeAccusation", panel.transform, PanelRaised, "Make an accusation", 16, () =>
            {
                if (!_iosActionsOpen || _accuseAction == null) return;
                var action = _accuseAction;
                CloseModal();
                action();
            });
            Place(accuse.transform as RectTransform, Vector2.zero, new Vector2(14, 76), new Vector2(252, 48), Vector2.zero);
            // Buttons are greyed out when their action is missing at the time the menu is built.
            accuse.interactable = _accuseAction != null;
            // Clears _exitAction before invoking it, so a second tap hits the null guard and exit
            // runs at most once. The modal is not closed here.
            Button exit = UIButton("ExitToMainMenu", panel.transform, PanelRaised, "Exit to Main Menu", 16, () =>
            {
                if (!_iosActionsOpen || _exitAction == null) return;
                var action = _exitAction;
                _exitAction = null;
                action();
            });
            Place(exit.transform as RectTransform, Vector2.zero, new Vector2(14, 14), new Vector2(252, 48), Vector2.zero);
            exit.interactable = _exitAction != null;
        }

        private void ShowIosBriefing(ScenarioSummaryDto scenario, Action begin, Action back)
        {
            RectTransform p = BeginIosModal("Briefing");
            AddText(p, "CASE DOSSIER", 12, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 22);
            // A missing scenario or title falls back to placeholder text. The briefing text falls
            // back to the setting.
            AddText(p, Fallback(scenario?.title, "An unsolved mystery"), 32, Body, TextAlignmentOptions.Left, FontStyles.Normal, 52);
            var text = AddText(p, Fallback(scenario?.briefing, scenario?.setting), 19, Body, TextAlignmentOptions.TopLeft, FontStyles.Normal, 100);
            // Removing the fixed-height LayoutElement lets the layout group size this text to its
            // preferred height, so a long briefing lengthens the scrolling form instead of being
            // cut off at 100.
            DestroyImmediate(text.GetComponent<LayoutElement>());
            AddText(p, "Victim: " + Fallback(scenario?.victim_name, "Unknown"), 16, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 30);
            AddButtonRow(p, ("Back to cases", PanelRaised, back), ("Begin investigation", Primary, begin));
        }

        public void ShowLaundryPuzzle(LaundryMachinePuzzle puzzle)
        {
            // An already recovered puzzle goes straight to its evidence card instead of the
            // puzzle.
            if (puzzle.Recovered) { ShowLaundryDiscovery(); return; }

            InstrumentChrome screen = BeginInstrumentScreen("LaundryInterlock", "The jammed hatch");
            // The view lives on the full-screen background, so it is cleared with the rest of the
            // modal content.
            LaundryMinigameView view = screen.Screen.gameObject.AddComponent<LaundryMinigameView>();
            screen.Back.onClick.AddListener(view.Leave);
            screen.Hint.onClick.AddListener(view.ToggleHint);
            // Passes the view the puzzle, the notice text and the top band height, along with
            // CloseModal and ShowLaundryDiscovery as callbacks.
            view.Configure(puzzle, screen.Notice, screen.Height, CloseModal, ShowLaundryDiscovery);
        }
    }
}
