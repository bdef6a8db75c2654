/*
 * Builds the desktop case catalog of a runtime-generated case-flow UI and keeps the shared modal
 * state consistent across the component's lifecycle. The static IsModalOpen flag and _modalOwner
 * reference are shared by every instance. Only the owning instance clears them on disable or
 * destroy, and it reclaims them on enable if its modal root is still active. Update refreshes HUD
 * visibility, the countdown and the clue count each frame. ShowCaseSelection clears game state,
 * hands off to the iOS layout when that is enabled, and otherwise builds a modal with a header,
 * corner icons, a three-column grid of case cards and a season banner.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// Runtime-built presentation shell for case choice, evidence, and conclusion. Authentication and data retrieval
    /// live elsewhere; this component only orchestrates the already-loaded local presentation state.
    /// </summary>
    public partial class CaseFlowUI : MonoBehaviour
    {
        /// <summary>True whenever a full-screen Unity presentation modal owns local input.</summary>
        public static bool IsModalOpen { get; private set; }

        /// <summary>True when the active blocking presentation is the phone-optimized portrait case file.</summary>
        public static bool IsPortraitModal { get { return IsModalOpen && _modalOwner != null && _modalOwner._iosPortraitModal; } }

        /// <summary>
        /// Awake clears the static modal flags unconditionally, even if another instance held them.
        /// It then creates the EventSystem and canvas, so _hud exists before any Show call hides
        /// it.
        /// </summary>
        void Awake() { IsModalOpen = false; _modalOwner = null; EnsureEventSystem(); BuildCanvas(); }

        void OnDestroy()
        {
            DisposeCharacterPreview();
            // Only the owner releases the shared flag, so destroying a second instance does not
            // unblock a modal that another instance still shows.
            if (_modalOwner == this) { IsModalOpen = false; _modalOwner = null; }
            if (_avatarCircleSprite != null)
            {
                // The texture is read from the sprite before the sprite is disposed, so both
                // objects behind the avatar circle are released.
                var texture = _avatarCircleSprite.texture;
                DisposeUI(_avatarCircleSprite);
                if (texture != null) DisposeUI(texture);
            }
        }

        void OnDisable()
        {
            // A disabled modal must never leave its generated UI permanently blocking input.
            if (_modalOwner == this) { IsModalOpen = false; _modalOwner = null; }
        }

        void OnEnable()
        {
            // Restores the input blocking that OnDisable dropped, but only when the modal root is
            // still active after re-enabling.
            if (_modalRoot != null && _modalRoot.activeSelf) { _modalOwner = this; IsModalOpen = true; }
        }

        void Update()
        {
            // Both Escape checks read the same frame's key press, so one press can close the
            // account menu and the iOS actions modal together.
            if (_catalogAccountMenu != null && _catalogAccountMenu.activeSelf && (Keyboard.current?.escapeKey.wasPressedThisFrame ?? false)) _catalogAccountMenu.SetActive(false);
            if (_iosActionsOpen && (Keyboard.current?.escapeKey.wasPressedThisFrame ?? false)) CloseModal();
            if (_hudGroup != null)
            {
                // While dialogue or the inventory is open, the HUD is hidden through alpha and
                // raycast blocking rather than SetActive. Its objects stay active, and the timer
                // below keeps updating.
                var visible = !MurderMystery.NPC.NPCDialogueUI.IsOpen && !InventoryUI.IsOpen;
                _hudGroup.alpha = visible ? 1f : 0f;
                _hudGroup.interactable = _hudGroup.blocksRaycasts = visible;
            }
            // The timer and clue count refresh only while the HUD is shown and a game state is
            // attached. ShowCaseSelection clears that state, which stops this refresh.
            if (_hud == null || !_hud.activeSelf || _gameState == null) return;
            // Rounding up means a partial second still shows. For example, 75.2 becomes 76 and
            // displays as "01:16", and a negative time clamps to "00:00". Minutes are not capped,
            // so 6000 seconds displays as "100:00".
            var seconds = Mathf.CeilToInt(Mathf.Max(0f, _gameState.TimeRemaining));
            _timerText.text = $"{seconds / 60:00}:{seconds % 60:00}";
            var clues = MurderMystery.Mystery.EvidenceInventory.Count;
            // Copies the inventory count into the game state every frame, so the state mirrors
            // what the HUD shows.
            _gameState.SharedClueCount = clues;
            // Only exactly one clue uses the singular, so zero shows as "0 clues".
            _clueText.text = clues == 1 ? "1 clue" : $"{clues} clues";
        }

        /// <summary>Replaces the modal presentation with a searchable, keyboard-friendly case carousel.</summary>
        public void ShowCaseSelection(MurderMystery.Core.ScenarioSummaryDto[] scenarios, Action<MurderMystery.Core.ScenarioSummaryDto> selected, MurderMystery.Core.SeasonDetailDto season = null, MurderMystery.Core.SeasonProgressDto seasonProgress = null, Action openSeasonMystery = null, MurderMystery.Core.PlayerCharacterProfile profile = null, Action editCharacter = null, Action signOut = null)
        {
            // Detaches the running game before any layout is built, on both the iOS and desktop
            // paths.
            _gameState = null; _accuseAction = null; _hud.SetActive(false);
            // The iOS path receives every argument and returns early, so nothing below runs on
            // that platform.
            if (MurderMystery.Mobile.IosExperience.Enabled) { ShowIosCaseSelection(scenarios, selected, season, seasonProgress, openSeasonMystery, profile, editCharacter, signOut); return; }
            var panel = BeginModal("CaseSelection", new Vector2(1660, 970));
            panel.GetComponent<VerticalLayoutGroup>().spacing = 9f;
            // Clearing the old reference means the next avatar click builds a fresh menu under
            // this panel. Without it, the click would toggle a menu left over from an earlier
            // panel.
            _catalogAccountMenu = null;
            var header = UIImage("CatalogHeader", panel, Color.clear);
            header.raycastTarget = false;
            var headerLayout = header.gameObject.AddComponent<LayoutElement>();
            headerLayout.preferredHeight = 139f;
            var canManageCharacter = editCharacter != null || signOut != null;
            // Reserves room on the right for the corner icons, which ignore layout. The avatar
            // takes 104 and the season icon 92, so with both present the header text stops 196
            // units short of the edge.
            var headerTrailingWidth = (canManageCharacter ? 104f : 0f) + (openSeasonMystery != null ? 92f : 0f);
            var brand = UIText("Brand", header.transform, "DETECTIVE DECO", 12, Gold, TextAlignmentOptions.Left);
            brand.characterSpacing = 2.5f;
            SetRect(brand.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(0, -26), new Vector2(-headerTrailingWidth, 0));
            var headerTitle = UIText("SeasonTitle", header.transform, Fallback(season != null ? season.title : null, "Season One: The Empty Gallery"), 48, Body);
            ArtDecoTheme.Display(headerTitle); FitSingleLine(headerTitle, 28f, 48f);
            SetRect(headerTitle.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(0, -92), new Vector2(-headerTrailingWidth, -28));
            var subtitle = UIText("CatalogSubtitle", header.transform, "Six extraordinary places. Six dangerous secrets. Follow the thread.", 17, Muted);
            FitSingleLine(subtitle, 13f, 17f);
            SetRect(subtitle.rectTransform, Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(-headerTrailingWidth, 32));
            // The hasAccount value moves the season icon left of the avatar when both are present.
            if (openSeasonMystery != null) AddCatalogSeasonIcon(panel, openSeasonMystery, compact: false, hasAccount: canManageCharacter);
            if (canManageCharacter) AddCatalogAvatar(panel, profile, editCharacter, signOut, compact: false);
            var scroll = AddScrollView(panel, "Cases", 644, out var content);
            scroll.GetComponent<Image>().color = Color.clear;
            var vertical = content.GetComponent<VerticalLayoutGroup>();
            // A GameObject may hold only one LayoutGroup. The vertical group is therefore removed
            // with DestroyImmediate, not the deferred Destroy, before the grid is added in the
            // same frame.
            vertical.enabled = false;
            UnityEngine.Object.DestroyImmediate(vertical);
            var grid = content.gameObject.AddComponent<GridLayoutGroup>();
            // Three fixed columns of 490-wide cells, two 22-unit gaps and 10 units of padding on
            // each side take 1534 units of the 1660-wide panel.
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 3;
            grid.cellSize = new Vector2(490, 292);
            grid.spacing = new Vector2(22, 22);
            grid.padding = new RectOffset(10, 10, 10, 10);
            grid.childAlignment = TextAnchor.UpperCenter;
            // A null scenario array is treated as empty, which leads to the "no mysteries"
            // message.
            var scenarioList = scenarios ?? Array.Empty<MurderMystery.Core.ScenarioSummaryDto>();
            foreach (var scenario in scenarioList)
            {
                if (scenario == null) continue;
                // Finds the first progress entry whose scenario_id matches this card. With no
                // progress or no completed list, completion stays null and the card shows no
                // result badge.
                var completion = Array.Find((seasonProgress != null ? seasonProgress.completed_episodes : null) ?? Array.Empty<MurderMystery.Core.EpisodeCompletionDto>(), result => result != null && result.scenario_id == scenario.id);
                // Cards are built but not clickable when no selection callback is given.
                AddIllustratedCase(content, scenario, completion, () => selected?.Invoke(scenario), selected != null);
            }
            if (scenarioList.Length == 0) AddText(content, "No mysteries are available right now.", 19, Muted, TextAlignmentOptions.Center, height: 100);
            // A normalized position of 1 scrolls the grid to its top row.
            scroll.verticalNormalizedPosition = 1f;
            if (season != null && !string.IsNullOrWhiteSpace(season.key))
            {
                // The completed count is clamped to at least 0, and the required count to at least
                // 1. Without progress data, the required count comes from the season. For example,
                // an expected count of 6 shows "0 / 6 cases completed", and 0 would show "0 / 1".
                var completed = Mathf.Max(0, seasonProgress != null ? seasonProgress.episodes_completed : 0);
                var required = Mathf.Max(1, seasonProgress != null ? seasonProgress.episodes_required : season.expected_episode_count);
                // Once the meta accusation is complete, the banner shows the recorded verdict
                // instead of the count.
                var accused = MetaResultComplete(seasonProgress != null ? seasonProgress.meta_accusation : null);
                var progress = accused ? "Verdict recorded" : $"{completed} / {required} cases completed";
                var meta = AddButton(panel, "THE LARGER MYSTERY     ·     " + Fallback(season.meta_mystery?.title, "The Curator") + "     /     " + progress + "     ›", Primary, openSeasonMystery);
                meta.interactable = openSeasonMystery != null;
            }
            else AddText(panel, "Choose a case to open its dossier.", 13, Muted, TextAlignmentOptions.Left, height: 26);
        }

        /// <summary>
        /// Builds one case card from back to front: full-bleed art, a shade over the lower 72%, the
        /// episode tag, an optional status badge, the title, the environment, and a chevron. The
        /// whole card acts as one button.
        /// </summary>
        static void AddIllustratedCase(Transform parent, MurderMystery.Core.ScenarioSummaryDto scenario, MurderMystery.Core.EpisodeCompletionDto completion, Action clicked, bool interactable)
        {
            var card = UIImage("Scenario_" + scenario.id, parent, Card);
            var button = card.gameObject.AddComponent<Button>();
            button.targetGraphic = card; button.interactable = interactable;
            button.onClick.AddListener(() => clicked?.Invoke());
            ArtDecoTheme.StyleButton(button, Card, true);
            ArtDecoTheme.Surface(card, DecoSurface.Treatment.ArtworkCard);
            var art = AddCaseArt(card.transform, scenario.environment_key);
            SetRect(art.rectTransform, Vector2.zero, Vector2.one, new Vector2(1, 1), new Vector2(-1, -1));
            var artworkShade = new GameObject("ArtworkShade", typeof(RectTransform)).AddComponent<DecoSurface>();
            artworkShade.transform.SetParent(card.transform, false);
            artworkShade.Kind = DecoSurface.Treatment.ArtworkShade;
            artworkShade.raycastTarget = false;
            SetRect(artworkShade.rectTransform, Vector2.zero, new Vector2(1, 0.72f), new Vector2(1, 1), new Vector2(-1, 0));
            // Moves the card's child named DecoSurface to the end of the sibling list, so it draws
            // above the art and shade added after it. Find returns null if no such child exists,
            // and this line would then throw.
            card.transform.Find("DecoSurface").SetAsLastSibling();
            var tag = UIImage("EpisodeTag", card.transform, new Color(0.035f, 0.058f, 0.08f, 0.94f));
            Place(tag.rectTransform, new Vector2(0, 1), new Vector2(14, -14), new Vector2(92, 28), new Vector2(0, 1));
            // The episode number is clamped to at least 1 and padded to two digits, so 0 shows
            // "CASE 01" and 12 shows "CASE 12".
            SetRect(UIText("EpisodeBadge", tag.transform, $"CASE {Mathf.Max(1, scenario.episode_number):00}", 10, Gold, TextAlignmentOptions.Center, FontStyles.Bold).rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // A purchase requirement takes precedence and shows LOCKED in gold, even for a
            // completed case. Otherwise completion is non-null here, and the badge shows SOLVED in
            // the success color or FAILED in gold.
            if (completion != null || scenario.purchase_required)
            {
                var result = UIImage("CompletionBadge", card.transform, new Color(0.035f, 0.058f, 0.08f, 0.97f));
                result.raycastTarget = false;
                Place(result.rectTransform, Vector2.one, new Vector2(-14, -14), new Vector2(112, 32), Vector2.one);
                SetRect(UIText("CompletionLabel", result.transform, scenario.purchase_required ? "LOCKED" : completion.correct ? "SOLVED" : "FAILED", 12, (!scenario.purchase_required && completion.correct) ? ArtDecoTheme.SuccessText : Gold, TextAlignmentOptions.Center, FontStyles.Bold).rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            }
            var title = UIText("Title", card.transform, Fallback(scenario.title, "Untitled Mystery"), 31, Body);
            ArtDecoTheme.Display(title);
            SetRect(title.rectTransform, new Vector2(0, 0.115f), new Vector2(1, 0.32f), new Vector2(22, 0), new Vector2(-44, 0));
            title.overflowMode = TextOverflowModes.Ellipsis;
            var environment = scenario.setting;
            // When the environment key resolves in the registry, its display name replaces the
            // scenario's own setting text.
            if (MurderMystery.Core.EpisodeEnvironmentRegistry.TryResolve(scenario.environment_key, out var definition)) environment = definition.DisplayName;
            var environmentLabel = UIText("Environment", card.transform, Fallback(environment, "An unsolved mystery").ToUpperInvariant(), 11, ArtDecoTheme.Ivory);
            SetRect(environmentLabel.rectTransform, new Vector2(0, 0.035f), new Vector2(1, 0.125f), new Vector2(22, 0), new Vector2(-45, 0));
            environmentLabel.overflowMode = TextOverflowModes.Ellipsis;
            var action = UIText("OpenCase", card.transform, "›", 27, Gold, TextAlignmentOptions.Center, FontStyles.Normal);
            SetRect(action.rectTransform, new Vector2(0.9f, 0.02f), new Vector2(0.98f, 0.26f), Vector2.zero, Vector2.zero);
            // Every label ignores raycasts, so a click anywhere on the card reaches its button.
            foreach (var label in card.GetComponentsInChildren<TMP_Text>()) label.raycastTarget = false;
            card.gameObject.AddComponent<CaseCardMotion>();
        }

        static RawImage AddCaseArt(Transform parent, string environmentKey)
        {
            // Five known keys map to artwork names. Any other key, including null, falls back to
            // "yacht".
            var name = environmentKey switch {
                "alpine_observatory" => "observatory",
                "art_deco_theatre" => "theatre",
                "desert_excavation" => "excavation",
                "sleeper_train" => "train",
                "venetian_palazzo" => "palazzo",
                _ => "yacht" };
            var image = new GameObject("CaseArtwork", typeof(RectTransform)).AddComponent<RawImage>();
            image.transform.SetParent(parent, false);
            // Loads from a Resources folder. A missing asset leaves the texture null, and RawImage
            // then draws plain white.
            image.texture = Resources.Load<Texture2D>("Presentation/" + name);
            image.raycastTarget = false;
            image.color = Color.white;
            image.gameObject.AddComponent<ArtworkCrop>();
            return image;
        }

        void AddCatalogAvatar(RectTransform panel, MurderMystery.Core.PlayerCharacterProfile profile, Action editCharacter, Action signOut, bool compact = true)
        {
            // The avatar opens the account menu and passes on the same compact flag, so the menu
            // lines up with the icon size.
            var button = AddCatalogIcon("InvestigatorMenu", panel, "", () => ShowCatalogAccountMenu(panel, profile, editCharacter, signOut, compact));
            // Pinned to the top-right corner at 48 units compact or 84 units full. The avatar is
            // excluded from the panel's layout so it floats over the header.
            Place((RectTransform)button.transform, Vector2.one, compact ? new Vector2(-20, -8) : new Vector2(-42, -34), Vector2.one * (compact ? 48 : 84), Vector2.one);
            button.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            var rim = UICircle("AvatarRim", button.transform, Gold);
            Place(rim.rectTransform, new Vector2(.5f, .5f), Vector2.zero, Vector2.one * (compact ? 42 : 74), new Vector2(.5f, .5f));
            button.targetGraphic = rim;
            var colors = button.colors;
            // Button tints multiply the graphic's colour, so values above 1 brighten the gold rim
            // on hover and selection.
            colors.highlightedColor = new Color(1.25f, 1.25f, 1.25f); colors.selectedColor = colors.highlightedColor;
            button.colors = colors;
            // Keep the portrait inside its circular rim. Imported sprite slicing only shifts texture coordinates,
            // so alpha anti-aliasing can reveal the source canvas on one side of an inset full-art portrait.
            var mask = UICircle("AvatarMask", rim.transform, Color.white);
            // The mask sits 2 units inside the rim, so a gold ring stays visible around the
            // clipped portrait.
            SetRect(mask.rectTransform, Vector2.zero, Vector2.one, Vector2.one * 2f, -Vector2.one * 2f);
            // Hiding the mask graphic keeps its clipping while leaving the white circle invisible.
            mask.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            var portrait = new GameObject("InvestigatorPortrait", typeof(RectTransform)).AddComponent<RawImage>();
            portrait.transform.SetParent(mask.transform, false);
            SetRect(portrait.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            rim.raycastTarget = mask.raycastTarget = portrait.raycastTarget = false;
            // A preview stage is created under this component on each call and renders into the
            // portrait. An empty profile stands in when none is given.
            var previewRoot = new GameObject("CatalogPortraitStage"); previewRoot.transform.SetParent(transform, false);
            _characterPreviewStage = previewRoot.AddComponent<MurderMystery.Core.CharacterPreviewStage>();
            _characterPreviewStage.Initialize(portrait, profile ?? new MurderMystery.Core.PlayerCharacterProfile(), portraitIcon: true);
        }

        void AddCatalogSeasonIcon(RectTransform panel, Action openSeason, bool compact = true, bool hasAccount = true)
        {
            // openSeason is invoked without a null check. ShowCaseSelection only adds this icon
            // when that callback is set.
            var button = AddCatalogIcon("SeasonMystery", panel, "", () => openSeason());
            // In full size with an avatar, the icon moves to -146. The avatar spans from -42 to
            // -126, so this leaves a 20-unit gap.
            Place((RectTransform)button.transform, Vector2.one, compact ? new Vector2(-76, -8) : new Vector2(hasAccount ? -146 : -42, -34), compact ? new Vector2(44, 48) : new Vector2(80, 84), Vector2.one);
            button.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            var diamond = UIImage("ClueDiamond", button.transform, Gold);
            Place(diamond.rectTransform, new Vector2(.5f, .64f), Vector2.zero, Vector2.one * (compact ? 15 : 25), new Vector2(.5f, .5f));
            // Rotating a square by 45 degrees forms the diamond shape.
            diamond.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
            var inset = UIImage("Inset", diamond.transform, Backdrop);
            SetRect(inset.rectTransform, Vector2.zero, Vector2.one, Vector2.one * 2, -Vector2.one * 2);
            var clue = UICircle("Clue", inset.transform, Gold);
            Place(clue.rectTransform, new Vector2(.5f, .5f), Vector2.zero, Vector2.one * (compact ? 4 : 6), new Vector2(.5f, .5f));
            inset.raycastTarget = clue.raycastTarget = diamond.raycastTarget = false;
            // Reuses the single label that AddCatalogIcon creates, renaming it and moving it into
            // the bottom 30% under the diamond.
            var label = button.GetComponentInChildren<TMP_Text>();
            label.text = "CLUES"; label.fontSize = compact ? 8 : 12; ArtDecoTheme.Body(label); label.color = Gold; SetRect(label.rectTransform, Vector2.zero, new Vector2(1, .3f), Vector2.zero, Vector2.zero);
        }

        void ShowCatalogAccountMenu(RectTransform panel, MurderMystery.Core.PlayerCharacterProfile profile, Action editCharacter, Action signOut, bool compact)
        {
            // After the first build, later calls only toggle the existing menu, and the arguments
            // passed are ignored.
            if (_catalogAccountMenu != null) { _catalogAccountMenu.SetActive(!_catalogAccountMenu.activeSelf); return; }
            // A dimmed full-panel overlay holds the menu, and clicking anywhere on it closes the
            // menu.
            var overlay = UIImage("DismissInvestigatorMenu", panel, new Color(0, 0, 0, .35f));
            SetRect(overlay.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            overlay.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            _catalogAccountMenu = overlay.gameObject;
            overlay.gameObject.AddComponent<Button>().onClick.AddListener(() => _catalogAccountMenu.SetActive(false));
            var menu = UIImage("InvestigatorAccountMenu", overlay.transform, new Color(Panel.r, Panel.g, Panel.b, 1f));
            // The menu is 66 units tall plus 54 per counted item. With both callbacks, the count
            // is 3 and the height is 228.
            var itemCount = 1 + (editCharacter != null ? 1 : 0) + (signOut != null ? 1 : 0);
            Place(menu.rectTransform, Vector2.one, compact ? new Vector2(-20, -60) : new Vector2(-42, -128), new Vector2(compact ? 260 : 320, 66 + itemCount * 54), Vector2.one);
            ArtDecoTheme.Surface(menu, DecoSurface.Treatment.Card);
            var playerName = UIText("InvestigatorName", menu.transform, Fallback(profile?.DisplayName, "Your investigator"), 19, Body);
            FitSingleLine(playerName, 12f, 19f);
            SetRect(playerName.rectTransform, new Vector2(0, 1), Vector2.one, new Vector2(18, -54), new Vector2(-52, -10));
            var close = AddCatalogIcon("CloseInvestigatorMenu", menu.transform, "×", () => _catalogAccountMenu.SetActive(false));
            Place((RectTransform)close.transform, Vector2.one, new Vector2(-5, -8), new Vector2(44, 44), Vector2.one);
            // Rows start 60 units below the top, under the name. Each 48-unit row then steps down
            // 54 units, which leaves a 6-unit gap.
            var y = -60f;
            void Item(string name, string label, Action action) { var button = AddCatalogIcon(name, menu.transform, label, action); Place((RectTransform)button.transform, new Vector2(.5f, 1), new Vector2(0, y), new Vector2(-32, 48), new Vector2(0, 1)); ArtDecoTheme.StyleButton(button, Panel); y -= 54; }
            Item("EditInvestigator", "Edit investigator", editCharacter);
            // SessionBootstrap is looked up at click time. If there is none, the click does
            // nothing.
            Item("AccountPrivacy", "Account & privacy", () => { FindFirstObjectByType<MurderMystery.Core.SessionBootstrap>()?.OpenPrivacySettings(); });
            Item("SignOut", "Sign out", signOut);
        }

        /// <summary>
        /// A transparent image provides the hit area. The text is the target graphic, so tinting
        /// and the faint disabled alpha apply to the glyph itself.
        /// </summary>
        static Button AddCatalogIcon(string name, Transform parent, string label, Action action)
        {
            var image = UIImage(name, parent, Color.clear);
            var button = image.gameObject.AddComponent<Button>();
            var text = UIText("Label", image.transform, label, 30, Gold, TextAlignmentOptions.Center);
            text.raycastTarget = false;
            SetRect(text.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            button.targetGraphic = text;
            button.onClick.AddListener(() => action?.Invoke());
            var colors = button.colors; colors.disabledColor = new Color(1, 1, 1, .18f); button.colors = colors;
            return button;
        }
    }
}
