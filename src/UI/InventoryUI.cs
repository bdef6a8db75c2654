/*
 * Builds a hidden full-screen overlay once in Awake and fills its scroll list from
 * EvidenceInventory.Entries each time it opens, and again whenever evidence is added while it is
 * open. The static IsOpen flag is always changed together with showing or hiding the root, so code
 * that reads it sees the panel's real state. Open refuses while a case screen or an interview is
 * up, and OnDisable forces the panel shut.
 */
using MurderMystery.Mobile;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// The case notes: every piece of evidence recovered this session, over the investigation.
    /// Opened from the HUD's Case notes button or the I key; I, Escape or Close shut it.
    /// </summary>
    public sealed class InventoryUI : MonoBehaviour
    {
        /// <summary>True while the case notes are shown; input, camera, clock and HUD yield to them.</summary>
        public static bool IsOpen { get; private set; }

        GameObject _root;
        RectTransform _list;
        TextMeshProUGUI _count;
        ScrollRect _scroll;

        void Awake()
        {
            // IsOpen is static and outlives any one instance, so it is cleared here to keep a new
            // panel from inheriting a stale true.
            IsOpen = false;
            Build();
            // The event is static; OnDestroy removes the handler so a destroyed panel is not
            // called back.
            EvidenceInventory.OnAdded += OnEvidenceAdded;
        }

        void OnDestroy()
        {
            EvidenceInventory.OnAdded -= OnEvidenceAdded;
        }

        void OnDisable()
        {
            // A disabled panel must not keep blocking the game.
            if (_root != null) _root.SetActive(false);
            IsOpen = false;
        }

        void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null) return;
            if (keyboard.iKey.wasPressedThisFrame)
            {
                if (IsOpen) Close();
                else Open();
            }
            else if (IsOpen && keyboard.escapeKey.wasPressedThisFrame) Close();
        }

        /// <summary>Shows the notes, unless a case screen or an interview has the player's attention.</summary>
        public void Open()
        {
            // Rejecting an already open panel also keeps a second Open from rebuilding the list
            // for nothing.
            if (IsOpen || CaseFlowUI.IsModalOpen || NPCDialogueUI.IsOpen) return;
            // The list is rebuilt before the root is shown, so the first visible frame already
            // holds the current evidence.
            Refresh();
            _root.SetActive(true);
            IsOpen = true;
        }

        public void Close()
        {
            _root.SetActive(false);
            IsOpen = false;
        }

        void OnEvidenceAdded(EvidenceEntry entry)
        {
            // Nothing is rebuilt while the notes are closed, because Open refreshes them anyway.
            if (IsOpen) Refresh();
        }

        void Build()
        {
            // Above the HUD and the world prompts; the case screens (220) draw over it.
            CaseFlowUI.AddOverlayCanvas("CaseNotesCanvas", transform, 200, raycasts: true,
                safeArea: false, portrait: false, out Transform canvas);

            Image backdrop = CaseFlowUI.UIImage("CaseNotes", canvas,
                new Color(ArtDecoTheme.Backdrop.r, ArtDecoTheme.Backdrop.g, ArtDecoTheme.Backdrop.b, 0.82f));
            CaseFlowUI.SetRect(backdrop.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // The backdrop is the root that Open and Close toggle, so the panel and everything in
            // it show and hide together.
            _root = backdrop.gameObject;

            Image panel = CaseFlowUI.UIImage("CaseNotesPanel", backdrop.transform, ArtDecoTheme.Lacquer);
            CaseFlowUI.Place(panel.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(980, 800),
                new Vector2(0.5f, 0.5f));
            panel.gameObject.AddComponent<ModalFit>();
            var layout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(42, 42, 34, 34);
            layout.spacing = 10;
            // Children take the panel's full width, but each keeps its own preferred height
            // instead of being stretched to fill the panel.
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            ArtDecoTheme.StylePanel(panel);

            CaseFlowUI.AddText(panel.transform, "CASE NOTES", 13, ArtDecoTheme.Gold, TextAlignmentOptions.Left,
                FontStyles.Bold, 24);
            ArtDecoTheme.Display(CaseFlowUI.AddText(panel.transform, "What you have found", 38, ArtDecoTheme.Ivory,
                TextAlignmentOptions.Left, FontStyles.Normal, 52));
            _count = CaseFlowUI.AddText(panel.transform, "", 15, ArtDecoTheme.MutedIvory, TextAlignmentOptions.Left,
                FontStyles.Normal, 26);
            _scroll = CaseFlowUI.AddScrollView(panel.transform, "Evidence", 520, out _list);
            CaseFlowUI.AddButton(panel.transform, IosExperience.Enabled ? "Close" : "Close  [ I ]",
                ArtDecoTheme.LacquerRaised, Close, 54);
            // The notes start hidden, matching IsOpen being false.
            _root.SetActive(false);
        }

        void Refresh()
        {
            // The list is rebuilt from scratch each time, and clearing it first keeps rows from
            // being duplicated.
            CaseFlowUI.ClearChildren(_list);
            int count = 0;
            foreach (EvidenceEntry entry in EvidenceInventory.Entries)
            {
                count++;
                CaseFlowUI.AddText(_list, CaseFlowUI.Fallback(entry.Name, "Unnamed evidence"), 21, ArtDecoTheme.Gold,
                    TextAlignmentOptions.Left, FontStyles.Bold, 32);
                // Blank sources and descriptions add no row, so an entry may be a single line.
                if (!string.IsNullOrWhiteSpace(entry.Source))
                    CaseFlowUI.AddText(_list, entry.Source.ToUpperInvariant(), 12, ArtDecoTheme.MutedIvory,
                        TextAlignmentOptions.Left, FontStyles.Bold, 20);
                if (!string.IsNullOrWhiteSpace(entry.Description))
                    CaseFlowUI.AddRevealText(_list, entry.Description, 17, ArtDecoTheme.Ivory,
                        TextAlignmentOptions.TopLeft, FontStyles.Normal);
            }
            if (count == 0)
                CaseFlowUI.AddText(_list, "Nothing recorded yet. Inspect the scene and question the suspects.", 17,
                    ArtDecoTheme.MutedIvory, TextAlignmentOptions.Left, FontStyles.Italic, 60);
            // For example, one entry reads "1 piece of evidence" and an empty list reads "0 pieces
            // of evidence".
            _count.text = count == 1 ? "1 piece of evidence" : count + " pieces of evidence";
            // A vertical normalized position of 1 is the top, so the list always opens at its
            // first entry.
            _scroll.verticalNormalizedPosition = 1f;
        }
    }
}
