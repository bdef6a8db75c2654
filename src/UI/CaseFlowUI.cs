/*
 * Builds two full-screen modal screens in code, the investigator atelier and the case dossier
 * briefing, plus a decorative detective image that peeks over an account panel. ShowCharacterSetup
 * clears the running game state, hides the HUD, copies a validated profile into a
 * CharacterSetupState and builds a live 3D preview stage and a form whose buttons call that
 * state's handlers. The state's refresh delegate is left null while the controls are built and
 * assigned only after every control and listener exists, then invoked once to draw the starting
 * look. When IosExperience is enabled, side-by-side rows are restacked vertically and long choice
 * rows become three-column grids. ShowBriefing hides the HUD and either hands off to the iOS
 * briefing or builds a two-column dossier, substituting default text for any scenario field that
 * is missing.
 */
using System;
using MurderMystery.Core;
using MurderMystery.Mobile;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MurderMystery.UI
{
    /// <summary>
    /// HUD and full-screen flow controller.
    /// Builds each screen in code and owns the screen state.
    /// </summary>
    public partial class CaseFlowUI : MonoBehaviour
    {
        bool _iosPortraitModal;
        static CaseFlowUI _modalOwner;

        Canvas _canvas;
        GameObject _modalRoot;
        RectTransform _modalContent;
        /// <summary>
        /// Both screens in this file hide this HUD object before building their modal.
        /// </summary>
        GameObject _hud;
        CanvasGroup _hudGroup;
        TextMeshProUGUI _hudTitle, _timerText, _hudInvestigator, _clueText;
        Button _accuseButton;
        Sprite _avatarCircleSprite;
        /// <summary>
        /// Created by ShowCharacterSetup on a child object of this component and handed to the drag
        /// handler so orbit input reaches it.
        /// </summary>
        CharacterPreviewStage _characterPreviewStage;
        GameState _gameState;
        Action _accuseAction, _exitAction;
        bool _iosActionsOpen;
        int _mobileCatalogScenarioId;
        GameObject _catalogAccountMenu;

        /// <summary>
        /// Returns without adding anything if the texture is not found in Resources. Display width
        /// is 138 on mobile and 180 otherwise, and scale maps source pixel sizes onto that width:
        /// on desktop 180 / 1254 ≈ 0.1435, so the 1068-pixel body slice becomes about 153 units
        /// tall.
        /// </summary>
        static void AddAccountMascot(RectTransform panel, bool mobile)
        {
            var art = Resources.Load<Texture2D>("Presentation/detective-login-peek");
            if (art == null)
                return;
            float width = mobile ? 138 : 180;
            float scale = width / 1254f;
            var peek = new GameObject("DetectivePeek", typeof(RectTransform), typeof(LayoutElement))
                .GetComponent<RectTransform>();
            peek.SetParent(panel, false);
            // ignoreLayout keeps the panel's layout group from positioning or sizing the peek, so
            // the Place call alone decides where it sits.
            peek.GetComponent<LayoutElement>().ignoreLayout = true;
            Place(peek, Vector2.one, new Vector2(-18f, 0f), new Vector2(width, 0f), new Vector2(1f, 0f));
            // Two slices of the same texture are created in order. The fingers slice is a later
            // sibling, so it draws on top of the body slice and of the panel border it overlaps.
            Place(AccountArtSlice("BehindBorder", peek, art,
                    new Rect(0f, 0.14832538f, 1f, 0.8516746f)).rectTransform,
                Vector2.zero, Vector2.zero, new Vector2(width, 1068f * scale), Vector2.zero);
            Place(AccountArtSlice("FingersOverBorder", peek, art,
                    new Rect(0.12200957f, 0.07177031f, 0.19218501f, 0.07655502f)).rectTransform,
                Vector2.zero, new Vector2(153f * scale, 0f), new Vector2(241f * scale, 96f * scale),
                new Vector2(0f, 1f));
            // Reports the body art's height to the panel's ModalFit as TopOverhang, if the panel
            // has one.
            var fit = panel.GetComponent<ModalFit>();
            if (fit != null)
                fit.TopOverhang = 1068f * scale;
        }

        /// <summary>
        /// uv is in normalized texture coordinates, so the RawImage shows only that sub-rectangle.
        /// Raycasts are off so clicks pass through the art to the controls beneath.
        /// </summary>
        static RawImage AccountArtSlice(string name, Transform parent, Texture texture, Rect uv)
        {
            var slice = new GameObject(name, typeof(RectTransform)).AddComponent<RawImage>();
            slice.transform.SetParent(parent, false);
            slice.texture = texture;
            slice.uvRect = uv;
            slice.raycastTarget = false;
            return slice;
        }

        public void ShowCharacterSetup(PlayerCharacterProfile savedProfile,
            Action<PlayerCharacterProfile> completed, Action cancel = null)
        {
            var setup = new CharacterSetupState();
            setup.owner = this;
            setup.completed = completed;
            // Drops the current game state and accusation callback and hides the HUD while the
            // atelier is shown.
            _gameState = null;
            _accuseAction = null;
            _hud.SetActive(false);
            // A null profile is replaced by the default one. Validate runs before any index is
            // copied into the setup state.
            if (savedProfile == null)
                savedProfile = PlayerCharacterProfile.CreateDefault();
            savedProfile.Validate();
            setup.silhouette = savedProfile.SilhouetteIndex;
            setup.hat = savedProfile.HatIndex;
            setup.hatColor = savedProfile.HatColorIndex;
            setup.outfit = savedProfile.OutfitIndex;
            setup.trousers = savedProfile.TrouserIndex;

            var root = BeginModal("CharacterSetup", new Vector2(1460f, 920f));
            root.GetComponent<VerticalLayoutGroup>().spacing = 8f;
            AddText(root, "DETECTIVE DECO     /     INVESTIGATOR ATELIER", 12f, Gold,
                TextAlignmentOptions.Left, FontStyles.Bold, 24f);
            var title = AddText(root, "Make an impression.", 50f, Body,
                TextAlignmentOptions.Left, FontStyles.Normal, 62f);
            ArtDecoTheme.Display(title);
            AddText(root, "A familiar face. A signature look. An eye for what others miss.", 16f, Muted,
                TextAlignmentOptions.Left, FontStyles.Normal, 28f);
            AddSpacer(root, 8f);

            var content = AddChoiceRow(root, "CharacterSetupContent", 626f);
            var contentLayout = content.GetComponent<HorizontalLayoutGroup>();
            contentLayout.spacing = 32f;
            contentLayout.childForceExpandWidth = false;
            content.GetComponent<LayoutElement>().flexibleHeight = 1f;

            var preview = UIImage("DetectivePreview", content, new Color(0.65f, 0.59f, 0.52f));
            var previewLayout = preview.gameObject.AddComponent<LayoutElement>();
            // The preview column is 220 wide on iOS and 480 elsewhere. On iOS these values are
            // overridden again further down, when the row is restacked.
            previewLayout.minWidth = IosExperience.Enabled ? 220f : 480f;
            previewLayout.preferredWidth = IosExperience.Enabled ? 220f : 480f;

            var live = new GameObject("Live3DPreview", typeof(RectTransform), typeof(RawImage))
                .GetComponent<RawImage>();
            live.transform.SetParent(preview.transform, false);
            // The live render fills the preview above its bottom 16%, which is the band the
            // identity card occupies.
            SetRect(live.rectTransform, new Vector2(0f, 0.16f), Vector2.one, Vector2.zero, Vector2.zero);
            var studio = new GameObject("InvestigatorStudio");
            // The studio is parented to this component's transform, so it is destroyed along with
            // the UI object.
            studio.transform.SetParent(transform, false);
            _characterPreviewStage = studio.AddComponent<CharacterPreviewStage>();
            _characterPreviewStage.Initialize(live, savedProfile, false);
            live.gameObject.AddComponent<CharacterPreviewDrag>().Stage = _characterPreviewStage;

            var studioLabel = UIText("StudioLabel", preview.transform,
                IosExperience.Enabled ? "DRAG TO ORBIT  ·  TAP + / − TO ZOOM" : "DRAG TO ORBIT  ·  SCROLL TO ZOOM",
                10f, new Color(0.24f, 0.23f, 0.22f), TextAlignmentOptions.Center, FontStyles.Bold);
            studioLabel.raycastTarget = false;
            SetRect(studioLabel.rectTransform, new Vector2(0f, 0.92f), new Vector2(1f, 0.99f),
                Vector2.zero, Vector2.zero);

            var card = UIImage("IdentityCard", preview.transform, PanelRaised);
            SetRect(card.rectTransform, Vector2.zero, new Vector2(1f, 0.16f), Vector2.zero, Vector2.zero);
            ArtDecoTheme.StyleCard(card, false);
            setup.previewName = UIText("PreviewName", card.transform, "Your investigator", 29f, Body,
                TextAlignmentOptions.Left, FontStyles.Normal);
            ArtDecoTheme.Display(setup.previewName);
            SetRect(setup.previewName.rectTransform, new Vector2(0f, 0.42f), new Vector2(1f, 0.94f),
                new Vector2(22f, 0f), new Vector2(-20f, 0f));
            setup.previewStyle = UIText("PreviewStyle", card.transform, "", 10f, Gold,
                TextAlignmentOptions.Left, FontStyles.Bold);
            SetRect(setup.previewStyle.rectTransform, new Vector2(0f, 0.1f), new Vector2(1f, 0.46f),
                new Vector2(22f, 0f), new Vector2(-20f, 0f));
            setup.previewName.raycastTarget = setup.previewStyle.raycastTarget = false;

            // These three arrays are read together by index, so each label, object name and action
            // must stay in the same order.
            string[] labels = new string[] { "‹", "›", "RESET", "−", "+" };
            string[] names = new string[]
            {
                "PreviewRotateLeft", "PreviewRotateRight", "PreviewResetView", "PreviewZoomOut", "PreviewZoomIn"
            };
            UnityAction[] actions = new UnityAction[]
            {
                setup.OnRotateLeft, setup.OnRotateRight, setup.OnResetView, setup.OnZoomOut, setup.OnZoomIn
            };
            for (int i = 0; i < labels.Length; i++)
            {
                var button = UIButton(names[i], preview.transform, new Color(0.09f, 0.12f, 0.15f, 0.86f),
                    labels[i], i == 2 ? 9f : 20f, actions[i]);
                // On desktop each button spans 0.12 of the width with a 0.01 gap. For example, i =
                // 4 gives anchors 0.70–0.82 across a 0.17–0.23 height band, and RESET at i = 2
                // uses the smaller 9-point font.
                SetRect((RectTransform)button.transform, new Vector2(0.18f + i * 0.13f, 0.17f),
                    new Vector2(0.3f + i * 0.13f, 0.23f), Vector2.zero, Vector2.zero);
                // On iOS the anchors are replaced: five equal slots from 0.02 + 0.196·i (i = 4
                // gives 0.804–0.988), with both vertical anchors at 0.18 and a fixed height of 44.
                if (IosExperience.Enabled)
                    SetRect((RectTransform)button.transform, new Vector2(0.02f + i * 0.196f, 0.18f),
                        new Vector2(0.204f + i * 0.196f, 0.18f), Vector2.zero, new Vector2(0f, 44f));
            }

            var form = new GameObject("CharacterForm", typeof(RectTransform)).GetComponent<RectTransform>();
            form.SetParent(content, false);
            form.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            var formLayout = form.gameObject.AddComponent<VerticalLayoutGroup>();
            formLayout.spacing = 7f;
            formLayout.childControlHeight = formLayout.childControlWidth = true;
            formLayout.childForceExpandHeight = false;
            formLayout.childForceExpandWidth = true;

            AtelierLabel(form, "01", "YOUR NAME");
            setup.nameInput = AddSingleLineInput(form, "DetectiveName", "What should we call you?", 24, 48f);
            // SetTextWithoutNotify fills the saved name without raising onValueChanged. The name
            // listener is attached only after the whole form is built.
            setup.nameInput.SetTextWithoutNotify(savedProfile.DisplayName);
            setup.hint = AddText(form, "Your name on the case file.", 12f, Muted,
                TextAlignmentOptions.Left, FontStyles.Normal, 20f);
            // refresh stays null while the choice rows are being created. It is set to
            // RefreshPreview only after every button and listener is wired.
            setup.refresh = null;
            AtelierLabel(form, "02", "OUTFIT STYLE");
            setup.silhouettes = AtelierChoices(form, "Silhouette", PlayerCharacterProfile.SilhouetteNames,
                null, 45f, setup.OnSilhouetteChosen, false);
            AtelierLabel(form, "03", "THE FINISHING TOUCH");
            // Only the hat row passes hatIcons, so its buttons draw glyphs instead of color
            // swatches.
            setup.hats = AtelierChoices(form, "Hat", PlayerCharacterProfile.HatNames,
                null, 76f, setup.OnHatChosen, true);
            AtelierLabel(form, "04", "HAT COLOR");
            setup.hatColors = AtelierChoices(form, "HatColor", PlayerCharacterProfile.HatColorNames,
                PlayerCharacterProfile.GetAccessoryColor, 64f, setup.OnHatColorChosen, false);
            setup.topColorLabel = AtelierLabel(form, "05", "SHIRT COLOR");
            setup.outfits = AtelierChoices(form, "Outfit",
                new string[] { "Petrol", "Coral", "Jade", "Ochre", "Plum", "Cream" },
                PlayerCharacterProfile.GetOutfitColor, 64f, setup.OnOutfitChosen, false);
            setup.lowerColorLabel = AtelierLabel(form, "06", "TROUSER COLOR");
            setup.pants = AtelierChoices(form, "Trouser",
                new string[] { "Ink", "Slate", "Oxblood", "Pine", "Umber", "Graphite" },
                PlayerCharacterProfile.GetTrouserColor, 64f, setup.OnTrousersChosen, false);

            AddSpacer(root, 4f);
            // With no cancel callback a single Continue button is added. Otherwise a two-button
            // row is built, and element 1 ("Save Character") has a null action because OnContinue
            // is added as its listener on the next line.
            if (cancel == null)
                setup.continueButton = AddButton(root, "Continue to Cases", Primary, null, 54f);
            else
                setup.continueButton = AddButtonRow(root,
                    ("Cancel", PanelRaised, cancel),
                    ("Save Character", Primary, (Action)null))[1];
            setup.continueButton.onClick.AddListener(setup.OnContinue);
            setup.refresh = setup.RefreshPreview;
            setup.nameInput.onValueChanged.AddListener(setup.OnNameChanged);

            if (IosExperience.Enabled)
            {
                // Unity allows only one layout group per GameObject, so the horizontal group must
                // be removed immediately before the vertical one can be added.
                DestroyImmediate(content.GetComponent<HorizontalLayoutGroup>());
                var stacked = content.gameObject.AddComponent<VerticalLayoutGroup>();
                stacked.spacing = 16f;
                stacked.childControlWidth = stacked.childControlHeight = true;
                stacked.childForceExpandWidth = true;
                stacked.childForceExpandHeight = false;
                var contentElement = content.GetComponent<LayoutElement>();
                // A value of -1 leaves a LayoutElement property unset, so the content row sizes
                // from its children instead of a fixed height.
                contentElement.minHeight = -1f;
                contentElement.preferredHeight = -1f;
                contentElement.flexibleHeight = 0f;
                previewLayout.minWidth = 0f;
                previewLayout.preferredWidth = -1f;
                previewLayout.minHeight = 300f;
                previewLayout.preferredHeight = 300f;
                form.GetComponent<LayoutElement>().minWidth = 0f;
                title.fontSize = 32f;
                setup.previewName.enableAutoSizing = true;
                setup.previewName.fontSizeMin = 16f;
                setup.previewName.fontSizeMax = 24f;
            }

            // A single refresh draws the preview and selection state from the saved profile values
            // copied above.
            setup.refresh();
            // The name field is focused automatically only outside iOS.
            if (!IosExperience.Enabled)
                setup.nameInput.ActivateInputField();
        }

        /// <summary>
        /// Joins the step number and heading with four spaces and gives the label a fixed height of
        /// 19.
        /// </summary>
        static TextMeshProUGUI AtelierLabel(Transform parent, string number, string label)
        {
            return AddText(parent, number + "    " + label, 13f, Gold,
                TextAlignmentOptions.BottomLeft, FontStyles.Bold, 19f);
        }

        /// <summary>
        /// Returns one Outline per name in the same order as names, so the caller can match them to
        /// choice indexes. colorAt adds a color swatch to each button, and hatIcons adds a hat
        /// glyph when colorAt is null.
        /// </summary>
        static Outline[] AtelierChoices(Transform parent, string prefix, string[] names,
            Func<int, Color> colorAt, float height, Action<int> changed, bool hatIcons = false)
        {
            var row = AddChoiceRow(parent, prefix + "Options", height);
            // On iOS, rows with more than three options become a three-column grid. The row height
            // is ceil(n / 3) · (height + 6) − 6, so the six outfit colors at 64 give 2 · 70 − 6 =
            // 134.
            if (IosExperience.Enabled && names.Length > 3)
            {
                DestroyImmediate(row.GetComponent<HorizontalLayoutGroup>());
                var grid = row.gameObject.AddComponent<GridLayoutGroup>();
                grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                grid.constraintCount = 3;
                grid.spacing = new Vector2(6f, 6f);
                row.gameObject.AddComponent<IosChoiceGrid>().CellHeight = height;
                var rowLayout = row.GetComponent<LayoutElement>();
                rowLayout.minHeight = rowLayout.preferredHeight =
                    Mathf.Ceil(names.Length / 3f) * (height + 6f) - 6f;
            }

            var outlines = new Outline[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // The loop variable is shared by all iterations in a C# for loop, so each lambda
                // captures this per-iteration copy instead; otherwise every button would report
                // names.Length.
                int index = i;
                var button = UIButton(prefix + i, row, PanelRaised, names[i], 14f, () => changed(index));
                button.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
                // Reuses an Outline if UIButton already attached one, and adds one otherwise.
                var outline = button.GetComponent<Outline>();
                if (outline == null)
                    outline = button.gameObject.AddComponent<Outline>();
                outline.effectColor = Gold;
                outline.effectDistance = new Vector2(1f, -1f);
                outlines[i] = outline;
                var caption = button.GetComponentInChildren<TextMeshProUGUI>();
                caption.characterSpacing = 0f;
                if (colorAt != null || hatIcons)
                {
                    // When a swatch or glyph is shown, the caption shrinks to the bottom 34% of
                    // the button and the graphic fills the band above it.
                    SetRect(caption.rectTransform, Vector2.zero, new Vector2(1f, 0.34f),
                        new Vector2(2f, 3f), new Vector2(-2f, 0f));
                    if (colorAt != null)
                    {
                        var swatch = UIImage("Swatch", button.transform, colorAt(i));
                        swatch.raycastTarget = false;
                        SetRect(swatch.rectTransform, new Vector2(0.1f, 0.4f), new Vector2(0.9f, 0.88f),
                            Vector2.zero, Vector2.zero);
                    }
                    else
                    {
                        var glyph = new GameObject("HatIcon", typeof(RectTransform)).AddComponent<HatGlyph>();
                        glyph.transform.SetParent(button.transform, false);
                        // The hat glyph's style is the option index, so it lines up with the same
                        // position in names.
                        glyph.Style = i;
                        glyph.color = Body;
                        glyph.raycastTarget = false;
                        SetRect(glyph.rectTransform, new Vector2(0.2f, 0.37f), new Vector2(0.8f, 0.9f),
                            Vector2.zero, Vector2.zero);
                    }
                }
            }
            return outlines;
        }

        /// <summary>
        /// The HUD is hidden before the iOS check, so both the iOS path and the desktop dossier
        /// start with it off.
        /// </summary>
        public void ShowBriefing(ScenarioSummaryDto scenario, Action begin, Action back)
        {
            _hud.SetActive(false);
            if (IosExperience.Enabled)
            {
                ShowIosBriefing(scenario, begin, back);
                return;
            }

            var root = BeginModal("Briefing", new Vector2(1420f, 890f));
            // The episode number is clamped to at least 1 and shown with two digits: a null
            // scenario or episode 0 shows CASE 01, and episode 7 shows CASE 07.
            AddText(root, string.Format("DETECTIVE DECO     /     CASE {0:00} DOSSIER",
                    Mathf.Max(1, scenario != null ? scenario.episode_number : 1)),
                12f, Gold, TextAlignmentOptions.Left, FontStyles.Bold, 26f);
            AddText(root, Fallback(scenario?.title, "An unsolved mystery"), 48f, Body,
                TextAlignmentOptions.Left, FontStyles.Normal, 65f);

            var row = AddChoiceRow(root, "DossierContent", 590f);
            row.GetComponent<HorizontalLayoutGroup>().spacing = 32f;
            row.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = false;
            // The case art column is fixed at 470 wide, and the text scroll takes the remaining
            // width through flexibleWidth.
            var artLayout = AddCaseArt(row, scenario?.environment_key).gameObject.AddComponent<LayoutElement>();
            artLayout.minWidth = 470f;
            artLayout.preferredWidth = 470f;

            var scroll = AddScrollView(row, "BriefingText", 590f, out var text);
            scroll.GetComponent<LayoutElement>().flexibleWidth = 1f;
            // The scroll view's background image is made transparent so the text sits directly on
            // the modal.
            scroll.GetComponent<Image>().color = Color.clear;

            AddText(text, "THE CIRCUMSTANCES", 13f, Gold, TextAlignmentOptions.Left, FontStyles.Bold, 30f);
            // When the briefing is empty, the setting is shown instead, and if that is also
            // missing a generic sentence is used.
            string briefing = Fallback(scenario?.briefing,
                Fallback(scenario?.setting, "The circumstances of this mystery await your investigation."));
            // Removes the LayoutElement that AddText attached, so the 330 height passed in no
            // longer pins the size of the briefing text.
            DestroyImmediate(AddText(text, briefing, 21f, Body, TextAlignmentOptions.TopLeft,
                FontStyles.Normal, 330f).GetComponent<LayoutElement>());
            AddSpacer(text, 16f);
            AddText(text, "AT A GLANCE", 13f, Gold, TextAlignmentOptions.Left, FontStyles.Bold, 28f);
            AddText(text, "Victim: " + Fallback(scenario?.victim_name, "Unknown"), 17f, Body,
                TextAlignmentOptions.Left, FontStyles.Normal, 34f);
            // The setting line is added only when it has non-whitespace text, and its
            // LayoutElement is also removed.
            if (!string.IsNullOrWhiteSpace(scenario?.setting))
                DestroyImmediate(AddText(text, scenario.setting, 16f, Muted, TextAlignmentOptions.Left,
                    FontStyles.Normal, 70f).GetComponent<LayoutElement>());
            // A missing scenario passes 0 seconds. If FormatDuration returns an empty string, the
            // duration line is skipped.
            string duration = FormatDuration(scenario != null ? scenario.duration_seconds : 0);
            if (duration.Length > 0)
                AddText(text, duration + " to follow the evidence", 14f, Gold,
                    TextAlignmentOptions.Left, FontStyles.Normal, 30f);

            AddButtonRow(root,
                ("Back to Cases", PanelRaised, back),
                ("Begin Investigation", Primary, begin));
        }
    }
}
