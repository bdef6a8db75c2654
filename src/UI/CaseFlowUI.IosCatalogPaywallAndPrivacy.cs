/*
 * Builds the portrait iOS case catalog and a set of account modals: the season paywall, AI
 * interview consent, privacy settings, account deletion and reporting a witness reply. The catalog
 * fills a safe-area stage with a swipeable poster carousel, and `_mobileCatalogScenarioId` keeps
 * the selected case between openings. The other screens are stacked rows from `BeginModal`,
 * `AddText` and `AddButton`. Each network action uses a local `busy` flag, captured by its button
 * closures, to ignore repeat taps during the await. On failure the same Show method is called
 * again with the returned error string, which rebuilds the modal; a null result means success.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using MurderMystery.Core;
using MurderMystery.Mystery;
using MurderMystery.Mobile;

namespace MurderMystery.UI
{
    public partial class CaseFlowUI : MonoBehaviour
    {
        /// <summary>
        /// Short aliases for the Art Deco theme colours, so the screens below can name colours by
        /// role (`Primary`, `Danger`, `Muted`) instead of by palette name.
        /// </summary>
        private static readonly Color Backdrop = ArtDecoTheme.Backdrop;
        private static readonly Color Panel = ArtDecoTheme.Lacquer;
        private static readonly Color PanelRaised = ArtDecoTheme.LacquerRaised;
        private static readonly Color Card = ArtDecoTheme.Card;
        private static readonly Color CardSelected = ArtDecoTheme.CardSelected;
        private static readonly Color Primary = ArtDecoTheme.Teal;
        private static readonly Color Gold = ArtDecoTheme.Gold;
        private static readonly Color Danger = ArtDecoTheme.Oxblood;
        private static readonly Color Success = ArtDecoTheme.Jade;
        private static readonly Color Body = ArtDecoTheme.Ivory;
        private static readonly Color Muted = ArtDecoTheme.MutedIvory;
        /// <summary>
        /// Immutable bundle of a screen's root rect, its back and hint buttons, a notice label and
        /// a height, passed as one value.
        /// </summary>
        private readonly struct InstrumentChrome
        {
            public readonly RectTransform Screen;
            public readonly Button Back;
            public readonly Button Hint;
            public readonly TMP_Text Notice;
            public readonly float Height;

            public InstrumentChrome(RectTransform screen, Button back, Button hint, TMP_Text notice, float height)
            {
                Screen = screen;
                Back = back;
                Hint = hint;
                Notice = notice;
                Height = height;
            }
        }

        private void ShowIosCaseSelection(
            ScenarioSummaryDto[] scenarios,
            Action<ScenarioSummaryDto> selected,
            SeasonDetailDto season,
            SeasonProgressDto progress,
            Action openSeason,
            MurderMystery.Core.PlayerCharacterProfile profile,
            Action editCharacter,
            Action signOut)
        {
            // Records that the modal is in portrait mode, then sets the canvas scaler's safe-area
            // handling for portrait before anything is laid out.
            _iosPortraitModal = true;
            MurderMystery.Mobile.IosSafeArea.Configure(_canvas.GetComponent<CanvasScaler>(), portrait: true);
            DisposeCharacterPreview();
            OpenModal();
            // The modal content is reused between openings, so old children are removed first;
            // otherwise a second opening would stack a new catalog on the old one.
            ClearChildren(_modalContent);
            // The old account menu was just destroyed with the cleared children, so the reference
            // is dropped rather than left pointing at it.
            _catalogAccountMenu = null;
            RectTransform stage = MurderMystery.Mobile.IosSafeArea.Create(_modalContent);
            stage.name = "CaseSelection";
            // A null array becomes empty and null entries are dropped. Every later loop and lambda
            // can then read `available[i].id` without checks.
            var available = (scenarios ?? Array.Empty<ScenarioSummaryDto>())
                .Where(s => s != null).ToArray();
            var brand = UIText("Brand", stage, "DETECTIVE DECO",
                12, Gold, TextAlignmentOptions.Left);
            brand.characterSpacing = 2.5f;
            SetRect(brand.rectTransform, new Vector2(0, 1), Vector2.one,
                new Vector2(24, -56), new Vector2(-124, -8));
            // The season icon and the avatar menu only appear when a callback exists to act on
            // them.
            if (openSeason != null)
                AddCatalogSeasonIcon(stage, openSeason, compact: true, hasAccount: true);
            if (editCharacter != null || signOut != null)
                AddCatalogAvatar(stage, profile, editCharacter, signOut, compact: true);
            var title = UIText("SeasonTitle", stage,
                Fallback(season != null ? season.title : null, "Season One: The Empty Gallery"),
                27, Body);
            ArtDecoTheme.Display(title);
            FitSingleLine(title, 16, 27);
            SetRect(title.rectTransform, new Vector2(0, 1), Vector2.one,
                new Vector2(24, -96), new Vector2(-24, -60));
            var viewportImage = UIImage("CasePosters", stage, Color.clear);
            SetRect(viewportImage.rectTransform, Vector2.zero, Vector2.one,
                new Vector2(0, 62), new Vector2(0, -106));
            // Clips the posters to the viewport, so neighbouring posters in the carousel are cut
            // off at its edges instead of drawing over the header or navigation.
            viewportImage.gameObject.AddComponent<RectMask2D>();
            var carousel = viewportImage.gameObject.AddComponent<CasePosterCarousel>();
            carousel.viewport = viewportImage.rectTransform;
            var content = new GameObject("Posters", typeof(RectTransform)).GetComponent<RectTransform>();
            content.SetParent(viewportImage.transform, false);
            carousel.content = content;
            var posters = new RectTransform[available.Length];
            for (int i = 0; i < available.Length; i++)
            {
                var scenario = available[i];
                // With no progress, or no matching completed episode, `Array.Find` returns null
                // and the poster is drawn as never played.
                var completion = Array.Find(progress?.completed_episodes ?? Array.Empty<EpisodeCompletionDto>(),
                    result => result != null && result.scenario_id == scenario.id);
                posters[i] = AddMobileCasePoster(content, scenario, completion, selected);
            }
            var navigation = new GameObject("CaseNavigation", typeof(RectTransform)).GetComponent<RectTransform>();
            navigation.SetParent(stage, false);
            SetRect(navigation, Vector2.zero, new Vector2(1, 0),
                new Vector2(24, 4), new Vector2(-24, 58));
            // The arrows ask the carousel for one index back or forward. They are also disabled at
            // either end in the index-changed callback below.
            var previous = AddCatalogIcon("PreviousCase", navigation, "‹",
                () => carousel.GoTo(carousel.CurrentIndex - 1));
            Place(previous.transform as RectTransform, new Vector2(0, .5f), Vector2.zero,
                new Vector2(44, 44), new Vector2(0, .5f));
            var next = AddCatalogIcon("NextCase", navigation, "›",
                () => carousel.GoTo(carousel.CurrentIndex + 1));
            Place(next.transform as RectTransform, new Vector2(1, .5f), Vector2.zero,
                new Vector2(44, 44), new Vector2(1, .5f));
            var counter = UIText("CasePosition", navigation, "", 10, Muted, TextAlignmentOptions.Center);
            SetRect(counter.rectTransform, new Vector2(0, .57f), Vector2.one,
                new Vector2(44, 0), new Vector2(-44, 0));
            var dots = new Image[available.Length];
            for (int i = 0; i < dots.Length; i++)
            {
                int index = i;
                var dot = AddCatalogIcon("GoToCase_" + available[i].id, navigation, "",
                    () => carousel.GoTo(index));
                // Dots are centred on the strip 30 px apart: with 3 cases the offsets are (0 - 1)
                // * 30 = -30, 0 and 30.
                Place(dot.transform as RectTransform, new Vector2(.5f, 0),
                    new Vector2((i - (dots.Length - 1) * .5f) * 30, 0), new Vector2(30, 32), new Vector2(.5f, 0));
                dots[i] = UICircle("Dot", dot.transform, Muted);
                // The small circle ignores raycasts, so a tap reaches the 30×32 icon button behind
                // it and jumps to that case.
                dots[i].raycastTarget = false;
                Place(dots[i].rectTransform, new Vector2(.5f, .5f), Vector2.zero,
                    new Vector2(5, 5), new Vector2(.5f, .5f));
            }
            // Finds the case that was showing last time. When it is missing (-1), `Mathf.Max`
            // starts the carousel at the first poster instead.
            int restored = Array.FindIndex(available, s => s.id == _mobileCatalogScenarioId);
            // The callback passed to `Configure` keeps the stored scenario id, the arrow states,
            // the counter and the dots in step with the carousel's current index.
            carousel.Configure(posters, Mathf.Max(0, restored), index =>
            {
                // The length guard stops an index read on an empty list, because the callback can
                // still be handed index 0 when there are no posters.
                if (available.Length > 0) _mobileCatalogScenarioId = available[index].id;
                previous.interactable = index > 0;
                next.interactable = index < available.Length - 1;
                // The position is shown zero-padded, for example index 2 of 7 reads "03 / 07".
                counter.text = available.Length > 0
                    ? $"{index + 1:00} / {available.Length:00}   ·   SWIPE TO EXPLORE" : "";
                for (int i = 0; i < dots.Length; i++)
                {
                    // The current dot is gold and 7 px wide. The others are muted at 35% alpha and
                    // 5 px wide.
                    dots[i].color = i == index ? Gold : new Color(Muted.r, Muted.g, Muted.b, .35f);
                    dots[i].rectTransform.sizeDelta = Vector2.one * (i == index ? 7 : 5);
                }
            });
            // With no cases, a message fills the empty viewport and the whole navigation strip is
            // hidden, because there is nothing to page through.
            if (available.Length == 0)
            {
                SetRect(UIText("NoCases", viewportImage.transform,
                        "No mysteries are available right now.", 20, Muted, TextAlignmentOptions.Center).rectTransform,
                    Vector2.zero, Vector2.one, new Vector2(32, 32), new Vector2(-32, -32));
                navigation.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds one full-height poster button for a case. It layers the environment art, a shade
        /// over the lower part, a case number badge, an optional status badge, the setting and
        /// title text, and a start button that passes this scenario to `selected`.
        /// </summary>
        private static RectTransform AddMobileCasePoster(Transform parent,
            ScenarioSummaryDto scenario, EpisodeCompletionDto completion,
            Action<ScenarioSummaryDto> selected)
        {
            var button = UIImage("Scenario_" + scenario.id, parent, Card);
            SetRect(AddCaseArt(button.transform, scenario.environment_key).rectTransform, Vector2.zero, Vector2.one, Vector2.one, -Vector2.one);
            var shade = new GameObject("PosterShade", typeof(RectTransform)).AddComponent<DecoSurface>();
            shade.transform.SetParent(button.transform, false);
            shade.Kind = DecoSurface.Treatment.ArtworkShade;
            shade.raycastTarget = false;
            SetRect(shade.rectTransform, Vector2.zero, new Vector2(1, .74f), Vector2.zero, Vector2.zero);
            ArtDecoTheme.Surface(button, DecoSurface.Treatment.ArtworkCard);
            var caseBadge = UIImage("CaseBadge", button.transform, new Color(.018f, .033f, .052f, .86f));
            Place(caseBadge.rectTransform, new Vector2(0, 1), new Vector2(18, -18), new Vector2(76, 28), new Vector2(0, 1));
            // An episode number of zero or less is clamped, so the badge never shows below "CASE
            // 01".
            SetRect(UIText("CaseNumber", caseBadge.transform,
                    "CASE " + Mathf.Max(1, scenario.episode_number).ToString("00"),
                    10, Body, TextAlignmentOptions.Center).rectTransform,
                Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // The status badge appears for locked cases and for cases with a completion record.
            // `completion` is only dereferenced when the case is not locked, and in that branch
            // the condition has already proven it non-null.
            if (completion != null || scenario.purchase_required)
            {
                var badge = UIImage("CompletionBadge", button.transform, new Color(.018f, .033f, .052f, .86f));
                Place(badge.rectTransform, Vector2.one, new Vector2(-18, -18), new Vector2(94, 28), Vector2.one);
                // Lock state wins over progress: a locked case reads "LOCKED" in gold even if
                // completed. Only an unlocked, correctly solved case gets the success colour.
                SetRect(UIText("CompletionLabel", badge.transform,
                        scenario.purchase_required ? "LOCKED"
                            : (completion.correct ? "SOLVED" : "INVESTIGATED"),
                        10, !scenario.purchase_required && completion.correct ? ArtDecoTheme.SuccessText : Gold,
                        TextAlignmentOptions.Center).rectTransform,
                    Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            }
            // The registry's display name wins. Next comes the scenario's own setting text, and
            // then a generic fallback.
            string setting = EpisodeEnvironmentRegistry.TryResolve(scenario.environment_key,
                    out var environment) ? environment.DisplayName : Fallback(scenario.setting, "An unsolved mystery");
            var settingText = UIText("Environment", button.transform, setting.ToUpperInvariant(),
                10, Gold, TextAlignmentOptions.Left);
            FitSingleLine(settingText, 8, 10);
            settingText.characterSpacing = 1.5f;
            SetRect(settingText.rectTransform, Vector2.zero, new Vector2(1, 0),
                new Vector2(24, 88), new Vector2(-24, 112));
            var titleText = UIText("Title", button.transform,
                Fallback(scenario.title, "Untitled Mystery"), 44, Body, TextAlignmentOptions.BottomLeft);
            ArtDecoTheme.Display(titleText);
            // The title may wrap onto more lines and shrinks from 44 down to 28 points before it
            // overflows its box.
            titleText.textWrappingMode = TextWrappingModes.Normal;
            titleText.enableAutoSizing = true;
            titleText.fontSizeMin = 28;
            titleText.fontSizeMax = 44;
            SetRect(titleText.rectTransform, Vector2.zero, new Vector2(1, 0), new Vector2(24, 124), new Vector2(-24, 218));
            // The button label follows the same order as the badge: a locked case offers
            // unlocking, otherwise the label depends on whether a completion record exists.
            var start = UIButton("StartCase", button.transform, Primary,
                scenario.purchase_required ? "Unlock cases   ›" : (completion == null ? "Start case   ›" : "Revisit case   ›"), 16,
                () => selected?.Invoke(scenario));
            // With no selection handler the button is shown but disabled, so a tap cannot silently
            // do nothing.
            start.interactable = selected != null;
            SetRect(start.transform as RectTransform, Vector2.zero, new Vector2(1, 0), new Vector2(24, 24), new Vector2(-24, 76));
            // All poster labels, including the start button's own text, ignore raycasts, so
            // touches on text fall through to the elements beneath.
            foreach (var label in button.GetComponentsInChildren<TMP_Text>())
                label.raycastTarget = false;
            return button.rectTransform;
        }

        /// <summary>
        /// Keeps a label on one line. The font shrinks from `max` down to `min`, and text still too
        /// long after that is cut with an ellipsis. The label also stops catching touches.
        /// </summary>
        private static void FitSingleLine(TMP_Text text, float min, float max)
        {
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.enableAutoSizing = true;
            text.fontSizeMin = min;
            text.fontSizeMax = max;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.raycastTarget = false;
        }


        public void ShowSeasonPaywall(SeasonUnlockDto offer, Action purchase,
            Action refresh, Action back, string message = null, Action restore = null,
            string accountEmail = null, string storeName = "The App Store")
        {
            // The in-game HUD is hidden while the paywall covers the screen.
            _hud.SetActive(false);
            var modal = BeginModal("SeasonPaywall", new Vector2(820f, 760f));
            bool phone = IosExperience.Enabled;
            // A sandbox billing environment replaces the brand line with a no-real-charges notice,
            // so test purchases are not mistaken for real ones.
            AddText(modal, offer?.billing_environment == "sandbox"
                    ? "SANDBOX / NO REAL CHARGES" : "DETECTIVE DECO / THE EMPTY GALLERY",
                phone ? 11 : 13, Gold, TextAlignmentOptions.Left, FontStyles.Bold, 30);
            AddText(modal, "Five more mysteries await.", phone ? 32 : 42, Body,
                TextAlignmentOptions.Left, FontStyles.Normal, phone ? 90 : 64);
            AddText(modal, "Unlock Cases 2–6 and follow the complete Season One mystery. Case 1 is always free.", phone ? 17 : 21, Body,
                TextAlignmentOptions.Left, FontStyles.Normal, 100);
            AddText(modal, "One purchase. Play on your devices with the same Detective Deco account.", phone ? 15 : 17, Muted,
                TextAlignmentOptions.Left, FontStyles.Normal, 80);
            if (!string.IsNullOrEmpty(accountEmail))
                AddText(modal, "Unlock for " + accountEmail, phone ? 14 : 16, Muted, TextAlignmentOptions.Left, FontStyles.Normal, 64);
            if (!string.IsNullOrEmpty(message)) AddText(modal, message, phone ? 15 : 17, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 76);
            // The purchase button needs a handler, an offer and `checkout_available` all at once.
            // Otherwise an explanation is shown instead, worded around whether restoring purchases
            // is offered.
            if (purchase != null && offer != null && offer.checkout_available)
                AddButton(modal, "Unlock Cases 2–6 · " + offer.price_label, Primary, purchase, 54);
            else
                AddText(modal, restore != null
                        ? storeName + " could not load the unlock. Tap Restore purchases to reconnect."
                        : "Purchases are not available in this build yet. If you already own the cases, refresh your account access.",
                    phone ? 15 : 17, Muted, TextAlignmentOptions.Left, FontStyles.Normal, 90);
            if (restore != null) AddButton(modal, "Restore purchases", PanelRaised, restore, 48);
            // Refresh and Back are always added, so the player can leave or recheck access even
            // when checkout failed to load.
            AddButton(modal, "Refresh account access", PanelRaised, refresh, 48);
            AddButton(modal, "Back to cases", PanelRaised, back, 48);
        }

        public void ShowAiConsent(Action accepted, Action cancelled, string error = null)
        {
            // Consent modal shown before interviews. Only an accepted consent call closes it and
            // runs `accepted`.
            var modal = BeginModal("AiInterviewConsent", new Vector2(760f, 670f));
            AddText(modal, "Before your first interview", 30, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 60);
            AddText(modal, "Witness replies are generated by AI. If you allow interviews, your questions, recent interview history and fictional case context are sent to a third-party AI service to create replies. We do not send your account email or password.\n\nKeep personal information out of your questions. Replies can be mistaken; compare them with the evidence. You can change this choice in Account & privacy. Declining keeps exploration available.",
                18, Body, TextAlignmentOptions.Left, FontStyles.Normal, 290);
            if (error != null) AddText(modal, error, 16, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 50);
            AddButton(modal, "Read privacy policy", PanelRaised,
                () => Application.OpenURL("https://mystery-app.example/privacy"), 44);
            bool busy = false;
            // `busy` is never cleared here. On failure the whole modal is rebuilt with the error,
            // which gives the new buttons a fresh flag.
            AddButton(modal, "Allow AI interviews", Primary, async () =>
            {
                if (busy) return;
                busy = true;
                string result = await PlaytestConnection.SetAiConsent(true);
                // Unity's overloaded equality makes a destroyed component compare equal to null.
                // This stops the UI from being touched if it was destroyed while the request was
                // pending.
                if (this == null) return;
                if (result != null) { ShowAiConsent(accepted, cancelled, result); return; }
                CloseModal();
                accepted?.Invoke();
            }, 52);
            // "Not now" is ignored while a consent request is in flight, so the modal cannot close
            // under a pending result.
            AddButton(modal, "Not now", PanelRaised, () => { if (!busy) { CloseModal(); cancelled?.Invoke(); } }, 48);
        }

        public void ShowPrivacySettings(Action back, Action deleted, string error = null)
        {
            var modal = BeginModal("AccountPrivacy", new Vector2(760f, 690f));
            AddText(modal, "Account & privacy", 32, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 60);
            // The text and the toggle label both read the current consent state when the modal is
            // built. The modal is rebuilt after every change so they stay current.
            AddText(modal, PlaytestConnection.AiConsent
                    ? "AI interviews are on. Your questions and recent interview history are shared with a third-party AI service to create witness replies."
                    : "AI interviews are off. Your questions will not be sent to an AI service until you allow interviews.",
                18, Body, TextAlignmentOptions.Left, FontStyles.Normal, 100);
            if (error != null) AddText(modal, error, 16, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 48);
            bool busy = false;
            AddButton(modal, PlaytestConnection.AiConsent ? "Turn off AI interviews" : "Allow AI interviews",
                Primary,
                async () =>
                {
                    if (busy) return;
                    // Turning interviews on goes through the full consent screen. Whether the
                    // player accepts or cancels there, this settings modal is rebuilt afterwards
                    // and shows the new state.
                    if (!PlaytestConnection.AiConsent)
                    {
                        ShowAiConsent(() => ShowPrivacySettings(back, deleted),
                            () => ShowPrivacySettings(back, deleted));
                        return;
                    }
                    busy = true;
                    // Turning interviews off needs no confirmation. The modal is rebuilt with the
                    // result, which is null on success and so adds no error line.
                    string result = await PlaytestConnection.SetAiConsent(false);
                    if (this != null) ShowPrivacySettings(back, deleted, result);
                }, 52);
            AddButton(modal, "Privacy policy", PanelRaised, () => Application.OpenURL("https://mystery-app.example/privacy"), 48);
            AddButton(modal, "Help & support", PanelRaised, () => Application.OpenURL("https://mystery-app.example/support"), 48);
            // Deletion opens its own modal. Its back action returns here with the same `back` and
            // `deleted` handlers.
            AddButton(modal, "Delete account", Danger,
                () => { if (!busy) ShowDeleteAccount(() => ShowPrivacySettings(back, deleted), deleted); }, 48);
            AddButton(modal, "Back to cases", PanelRaised,
                () => { if (!busy) back?.Invoke(); }, 48);
        }

        /// <summary>
        /// Asks for the current password and calls `deleted` only after the server call reports
        /// success. A failure rebuilds this modal with the error.
        /// </summary>
        public void ShowDeleteAccount(Action back, Action deleted, string error = null)
        {
            var modal = BeginModal("DeleteAccount", new Vector2(760f, 730f));
            AddText(modal, "Delete your account?", 32, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 60);
            AddText(modal, "This permanently deletes your sign-in, investigator, interviews, evidence and progress. Paid case access linked to this account is lost and cannot be moved to a new account. Deletion does not refund purchases.\n\nLimited transaction records remain without your account link for payment records and fraud prevention. Local notes on other devices are removed when you clear that app's data or uninstall it.\n\nEnter your current password to confirm.",
                18, Body, TextAlignmentOptions.Left, FontStyles.Normal, 280);
            var password = AddSingleLineInput(modal, "DeletionPassword", "Current password", 72, 56);
            // Password content type masks the typed characters.
            password.contentType = TMP_InputField.ContentType.Password;
            if (error != null) AddText(modal, error, 16, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 50);
            bool busy = false;
            AddButton(modal, "Permanently delete account", Danger, async () =>
            {
                if (busy) return;
                busy = true;
                // The password is copied out and the field cleared before the await, so it does
                // not stay in the input while the request runs or after an error rebuild.
                string typed = password.text;
                password.text = "";
                string result = await PlaytestConnection.DeleteAccount(typed);
                if (this == null) return;
                if (result != null) { ShowDeleteAccount(back, deleted, result); return; }
                deleted?.Invoke();
            }, 52);
            // "Keep my account" is ignored while deletion is in flight.
            AddButton(modal, "Keep my account", PanelRaised, () => { if (!busy) back?.Invoke(); }, 48);
        }

        /// <summary>
        /// Shows the reported reply and three reason buttons. Each sends `messageId` with a fixed
        /// reason code, then closes and calls `closed` on success, or rebuilds with the error.
        /// </summary>
        public void ShowDialogueReport(int messageId, string reply, Action closed, string error = null)
        {
            bool busy = false;
            var modal = BeginModal("ReportDialogue", new Vector2(760f, 720f));
            AddText(modal, "Report this reply", 30, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 55);
            AddScrollView(modal, "ReportedReply", 200f, out var area);
            var reported = AddText(area, reply, 18, Body, TextAlignmentOptions.Left, FontStyles.Normal, 180);
            // Rich text is off so any tags in the reply appear literally instead of restyling or
            // hiding parts of the reported text.
            reported.richText = false;
            // When an error is given it takes the place of the instructions line, so no separate
            // error row is added.
            AddText(modal, error ?? "Choose a reason. The selected reply will be flagged for TalnoVik Games to review.",
                17, Muted, TextAlignmentOptions.Left, FontStyles.Normal, 70);
            // The local function shares `busy` with the Cancel button, so all three reasons and
            // Cancel are locked out while one report is being sent.
            async void Submit(string reason)
            {
                if (busy) return;
                busy = true;
                string result = await PlaytestConnection.ReportDialogue(messageId, reason);
                if (this == null) return;
                if (result != null)
                {
                    ShowDialogueReport(messageId, reply, closed, result);
                    return;
                }
                CloseModal();
                closed?.Invoke();
            }
            AddButton(modal, "Offensive or hateful", PanelRaised, () => Submit("offensive"), 48);
            AddButton(modal, "Unsafe content", PanelRaised, () => Submit("unsafe"), 48);
            AddButton(modal, "Other concern", PanelRaised, () => Submit("other"), 48);
            AddButton(modal, "Cancel", PanelRaised,
                () => { if (!busy) { CloseModal(); closed?.Invoke(); } }, 48);
        }
    }
}
