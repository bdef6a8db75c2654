/*
 * Sends a player's report on one dialogue reply through PlaytestConnection and then shows either
 * the report form again with the error or a confirmation modal. It also builds the character
 * creation editor modal: a preview viewport with camera controls, selector rows for silhouette,
 * hat, hat colour, top and lower colours, and a name field. The current choices live in local
 * variables that the selector callbacks capture; a shared refresh closure rewrites labels,
 * outlines, the preview stage and the continue button from them. Continue passes a completed
 * profile to the completion callback captured when the modal was built.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MurderMystery.Core;
using TMPro;

namespace MurderMystery.UI
{
    public partial class CaseFlowUI : MonoBehaviour
    {
        /// <summary>
        /// Report flow for one dialogue reply. The busy flag is set while a report is in flight,
        /// so calls made before the server answers return at once.
        /// </summary>
        private async void SubmitReport(string messageId, string reply, bool closed, string reason)
        {
            if (busy)
            {
                return;
            }
            busy = true;

            // A null result means the report succeeded; any other value is treated as an error
            // message.
            string error = await PlaytestConnection.ReportDialogue(messageId, reason);
            // Cleared before the nh check so an early return cannot leave the flag stuck and block
            // later reports.
            busy = false;
            // nh is read again after the await because the field may have changed while the
            // request was in flight.
            if (nh == null)
            {
                return;
            }

            if (error != null)
            {
                // Passes the original message, reply and closed flag back together with the error
                // text, so the player can retry the same report.
                nh.ShowDialogueReport(messageId, reply, closed, error);
                return;
            }

            RectTransform panel = nh.BeginModal("DialogueReportSent", new Vector2(660f, 350f));
            AddText(panel, "Report received", 30f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 60f);
            AddText(panel, "Thank you. Quillfen Studio can now review this reply.", 18f, Body, TextAlignmentOptions.Left, FontStyles.Normal, 90f);
            AddButton(panel, "Return to interview", Primary, () => nh.CloseModal(), 52f);
        }

        #region Character creation

        private void StartCharacterCreation()
        {
            nh.DismissToastImmediately();
            // Saved indices are clamped into each names array, so a stored HatIndex of 7 with four
            // hat names becomes 3 and later lookups such as HatNames[hat] stay in range.
            int silhouette = Mathf.Clamp(_characterProfile.SilhouetteIndex, 0, PlayerCharacterProfile.SilhouetteNames.Length - 1);
            int hat = Mathf.Clamp(_characterProfile.HatIndex, 0, PlayerCharacterProfile.HatNames.Length - 1);
            int hatColor = Mathf.Clamp(_characterProfile.HatColorIndex, 0, PlayerCharacterProfile.HatColorNames.Length - 1);
            int outfit = Mathf.Clamp(_characterProfile.OutfitIndex, 0, PlayerCharacterProfile.OutfitNames.Length - 1);
            int trousers = Mathf.Clamp(_characterProfile.TrouserIndex, 0, PlayerCharacterProfile.TrouserNames.Length - 1);
            // Both are declared before use so the selector callbacks and the continue handler can
            // capture them; the selector callbacks use refresh?.Invoke so they do nothing until
            // refresh is assigned.
            Action refresh = null;
            Button continueButton = null;

            RectTransform panel = nh.BeginEditorModal("CharacterCreation", new Vector2(1100f, 660f));
            Surface(panel, new Color(0.04f, 0.04f, 0.06f, 0.98f));

            RectTransform preview = AddCharacterPreviewViewport(panel, nh);
            TextMeshProUGUI previewName = AddText(preview, "", 26f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 34f, new Vector2(26f, -24f), new Vector2(0.55f, 1f), new Vector2(0.55f, 1f));
            TextMeshProUGUI previewStyle = AddText(preview, "", 18f, Body, TextAlignmentOptions.Left, FontStyles.Normal, 32f, new Vector2(26f, -66f), new Vector2(0.55f, 1f), new Vector2(0.55f, 1f));
            // The preview controls use a null-conditional call, so they do nothing when no preview
            // stage exists.
            AddPreviewControl(preview, "−45°", new Action(() => _characterPreviewStage?.Turn(-45f)), new Vector2(0.30f, 0.055f));
            AddPreviewControl(preview, "+45°", new Action(() => _characterPreviewStage?.Turn(45f)), new Vector2(0.46f, 0.055f));
            AddPreviewControl(preview, "Reset", new Action(() => _characterPreviewStage?.ResetView()), new Vector2(0.62f, 0.055f));
            AddPreviewControl(preview, "—", new Action(() => _characterPreviewStage?.Zoom(-1f)), new Vector2(0.78f, 0.055f), 38f);
            AddPreviewControl(preview, "+", new Action(() => _characterPreviewStage?.Zoom(1f)), new Vector2(0.87f, 0.055f), 38f);

            RectTransform controls = Panel(panel, new Color(0, 0, 0, 0.06f));
            SetAnchored(controls, new Vector2(0.58f, 1f), new Vector2(1f, 1f), new Vector2(0, -178), new Vector2(0, -28));

            AddText(controls, "Police Constable", 34f, Gold, TextAlignmentOptions.Left, FontStyles.Normal, 42f);
            AddText(controls, "CREATE YOUR CHARACTER", 14f, Accent, TextAlignmentOptions.Left, FontStyles.Bold, 24f, new Vector2(0, -48));

            // Compact style selectors keep the whole workflow on one screen.
            const float rowStart = -100f;
            const float rowSpacing = 84f;
            TextMeshProUGUI silhouetteLabel = AddText(controls, "SILHOUETTE", 13f, Muted, TextAlignmentOptions.Left, FontStyles.Bold, 18f, new Vector2(0f, rowStart));
            // Each selector callback stores the clicked index in the captured local and then
            // reruns the full refresh.
            Outline[] silhouettes = AddOutlineSelector(controls, PlayerCharacterProfile.SilhouetteNames, silhouette, new Vector2(0f, rowStart - 30f), 80f, 40f, i => { silhouette = i; refresh?.Invoke(); });

            TextMeshProUGUI hatLabel = AddText(controls, "HAT", 13f, Muted, TextAlignmentOptions.Left, FontStyles.Bold, 18f, new Vector2(0f, rowStart - rowSpacing));
            Outline[] hats = AddOutlineSelector(controls, PlayerCharacterProfile.HatNames, hat, new Vector2(0f, rowStart - rowSpacing - 30f), 76f, 38f, i => { hat = i; refresh?.Invoke(); });

            TextMeshProUGUI hatColorLabel = AddText(controls, "HAT COLOR", 13f, Muted, TextAlignmentOptions.Left, FontStyles.Bold, 18f, new Vector2(0f, rowStart - rowSpacing * 2f));
            Outline[] hatColors = AddColorSelector(controls, PlayerCharacterProfile.HatColorNames, hatColor, new Vector2(0f, rowStart - rowSpacing * 2f - 30f), i => { hatColor = i; refresh?.Invoke(); });

            // Silhouette index 1 switches the wording to blouse and skirt; this sets the starting
            // text, and refresh keeps it in step afterwards.
            TextMeshProUGUI topColorLabel = AddText(controls, silhouette == 1 ? "05    BLOUSE COLOR" : "05    SHIRT COLOR", 13f, Muted, TextAlignmentOptions.Left, FontStyles.Bold, 18f, new Vector2(0f, rowStart - rowSpacing * 3f));
            Outline[] outfits = AddColorSelector(controls, PlayerCharacterProfile.OutfitNames, outfit, new Vector2(0f, rowStart - rowSpacing * 3f - 30f), i => { outfit = i; refresh?.Invoke(); });

            TextMeshProUGUI lowerColorLabel = AddText(controls, silhouette == 1 ? "06    SKIRT COLOR" : "06    TROUSER COLOR", 13f, Muted, TextAlignmentOptions.Left, FontStyles.Bold, 18f, new Vector2(0f, rowStart - rowSpacing * 4f));
            Outline[] pants = AddColorSelector(controls, PlayerCharacterProfile.TrouserNames, trousers, new Vector2(0f, rowStart - rowSpacing * 4f - 30f), i => { trousers = i; refresh?.Invoke(); });

            TextMeshProUGUI nameLabel = AddText(controls, "INVESTIGATOR NAME", 13f, Muted, TextAlignmentOptions.Left, FontStyles.Bold, 18f, new Vector2(0f, rowStart - rowSpacing * 5f));
            TMP_InputField nameInput = AddInput(controls, "Constable Nelson", _characterProfile.DisplayName, 22f, new Vector2(0f, rowStart - rowSpacing * 5f - 28f), new Vector2(460f, 54f));
            nameInput.characterLimit = PlayerCharacterProfile.MaxDisplayNameLength;

            TextMeshProUGUI hint = AddText(controls, "", 14f, Muted, TextAlignmentOptions.Left, FontStyles.Normal, 26f, new Vector2(0f, rowStart - rowSpacing * 5f - 80f));
            // The completion callback is copied once, so later changes to the field do not affect
            // the modal that is already open.
            Action<MurderMystery.Core.PlayerCharacterProfile> completed = _pendingCharacterCompletion;

            // Reads the captured locals when it is called, so it always reflects the latest
            // selection; the flag is false for preview updates and true only when Continue is
            // pressed.
            PlayerCharacterProfile BuildProfile(bool completedProfile)
            {
                return new PlayerCharacterProfile
                {
                    OnboardingCompleted = completedProfile,
                    DisplayName = PlayerCharacterProfile.NormalizeDisplayName(nameInput.text),
                    SilhouetteIndex = silhouette,
                    HatIndex = hat,
                    HatColorIndex = hatColor,
                    OutfitIndex = outfit,
                    TrouserIndex = trousers
                };
            }

            continueButton = AddButton(panel, "Continue", Accent, () =>
            {
                // A blank or whitespace-only name, or a missing callback, makes Continue do
                // nothing.
                if (string.IsNullOrWhiteSpace(nameInput.text) || completed == null)
                {
                    return;
                }
                // Disabled before the callback runs so a second click cannot submit the profile
                // twice.
                continueButton.interactable = false;
                completed(BuildProfile(true));
            }, 48f);

            refresh = () =>
            {
                bool hasName = !string.IsNullOrWhiteSpace(nameInput.text);
                previewName.text = hasName ? PlayerCharacterProfile.NormalizeDisplayName(nameInput.text) : "Your investigator";
                previewStyle.text = (silhouette == 1 ? "BLOUSE & SKIRT" : "JACKET & TROUSERS") + "   /   " + PlayerCharacterProfile.HatNames[hat].ToUpperInvariant();
                topColorLabel.text = silhouette == 1 ? "05    BLOUSE COLOR" : "05    SHIRT COLOR";
                lowerColorLabel.text = silhouette == 1 ? "06    SKIRT COLOR" : "06    TROUSER COLOR";
                hint.text = hasName ? "Your name on the case file." : "Enter a name to begin your investigation.";
                SetSelectedOutline(silhouettes, silhouette);
                SetSelectedOutline(hats, hat);
                SetSelectedOutline(hatColors, hatColor);
                SetSelectedOutline(outfits, outfit);
                SetSelectedOutline(pants, trousers);
                // Hat colour buttons are disabled while hat index 0 is selected, but the stored
                // hatColor is kept.
                foreach (Outline item in hatColors)
                {
                    item.GetComponent<Button>().interactable = hat != 0;
                }

                // The preview receives a profile with OnboardingCompleted set to false, so only
                // Continue produces a completed one.
                _characterPreviewStage?.Apply(BuildProfile(false));
                continueButton.interactable = hasName && completed != null;
            };

            // Typing updates only the name-dependent texts and the continue state; the preview
            // stage is not rebuilt on each keystroke.
            nameInput.onValueChanged.AddListener(value =>
            {
                bool hasName = !string.IsNullOrWhiteSpace(value);
                previewName.text = hasName ? PlayerCharacterProfile.NormalizeDisplayName(value) : "Your investigator";
                hint.text = hasName ? "Your name on the case file." : "Enter a name to begin your investigation.";
                continueButton.interactable = hasName && completed != null;
            });

            // If the modal has no child named EditorRow1, the method returns here and skips both
            // the button move and the first refresh() call.
            RectTransform actionRow = panel.Find("EditorRow1") as RectTransform;
            if (actionRow == null)
            {
                return;
            }

            // The save button is taken as the row's last child before the continue button is moved
            // in.
            Button saveButton = actionRow.GetChild(actionRow.childCount - 1).GetComponent<Button>();
            // Reparents without keeping world position, and then gives both buttons matching
            // LayoutElement preferences of 180 by 44.
            continueButton.transform.SetParent(actionRow, false);
            continueButton.transform.SetSiblingIndex(Mathf.Max(0, actionRow.childCount - 1));
            LayoutElement left = continueButton.gameObject.AddComponent<LayoutElement>();
            left.preferredWidth = 180f;
            left.preferredHeight = 44f;
            LayoutElement right = saveButton.gameObject.AddComponent<LayoutElement>();
            right.preferredWidth = 180f;
            right.preferredHeight = 44f;
            // The first refresh syncs outlines, labels, hint, preview and button state with the
            // starting choices.
            refresh();
        }

        #endregion
    }
}
