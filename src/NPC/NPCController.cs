/*
 * Drives one NPC in the scene: its identity and bio, its generated outfit, its nameplate, and how
 * its body, collider and motion look in each story state. Configure and AssignServerIdentity set
 * the identity and rebuild the wardrobe. ApplyStoryState turns a server state string into an
 * NpcStoryState and poses the Visual child for it, and SetDialogueFocus hides the nameplate and
 * starts the talking face while dialogue is open. CachePresentation looks up the child components
 * only while they are unset, records Visual's starting pose once, and runs at the start of these
 * methods.
 */
using UnityEngine;
using TMPro;
using MurderMystery.Core;
using MurderMystery.UI;

namespace MurderMystery.NPC
{
    /// <summary>
    /// Handles NPC identity, interaction prompt, and triggering dialogue.
    /// </summary>
    public class NPCController : MonoBehaviour
    {
        [Header("NPC Identity")]
        [SerializeField] private int npcId;
        [SerializeField] private string npcName;
        [SerializeField] private string npcRole;
        [SerializeField] [TextArea] private string publicBio;
        [SerializeField] private Color portraitColor = Color.white;

        private Transform _visual;
        private TextMeshPro _nameplate;
        private CapsuleCollider _capsule;
        private ProceduralCharacterMotion _motion;
        private CharacterFacialAnimator _facialAnimator;
        /// <summary>
        /// The Visual child's local pose when first found. Every story state starts from it, so the
        /// Injured and Dead offsets never stack.
        /// </summary>
        private Vector3 _visualHome;
        private Quaternion _visualRotation;
        private bool _dialogueFocusActive;
        /// <summary>
        /// The nameplate's active state at the moment focus began, used to restore it when focus
        /// ends.
        /// </summary>
        private bool _nameplateWasVisible;
        /// <summary>
        /// Set only by SetInjuredRestPose; when true, an injured NPC uses the stored rest pose
        /// instead of the default slump.
        /// </summary>
        private bool _hasInjuredRestPose;
        private Vector3 _injuredRestPosition;
        private Quaternion _injuredRestRotation;

        public int NpcId => npcId;
        public string NpcName => npcName;
        public string NpcRole => npcRole;

        /// <summary>
        /// With no bio set, the role fills a generated line, e.g. role "Butler" gives "Appearing in
        /// this mystery as Butler.".
        /// </summary>
        public string PublicBio =>
            string.IsNullOrWhiteSpace(publicBio)
                ? $"Appearing in this mystery as {npcRole}."
                : publicBio;

        public Color PortraitColor => portraitColor;
        public NpcStoryState StoryState { get; private set; } = NpcStoryState.Alive;
        public bool DialogueFocused => _dialogueFocusActive;
        public bool IsRestingInBed => StoryState == NpcStoryState.Injured && _hasInjuredRestPose;
        /// <summary>
        /// Only Alive and Injured NPCs can be talked to; StartDialogue returns at once for Missing
        /// and Dead ones.
        /// </summary>
        public bool CanInteract =>
            StoryState == NpcStoryState.Alive ||
            StoryState == NpcStoryState.Injured;
        /// <summary>
        /// Set by AssignServerIdentity and kept apart from npcId, which Configure sets; nothing in
        /// this class syncs the two.
        /// </summary>
        public int ServerNpcId { get; private set; }

        /// <summary>
        /// Only records the pose. Nothing moves until the next ApplyStoryState call that yields
        /// Injured, which also lays the collider at this position.
        /// </summary>
        public void SetInjuredRestPose(Vector3 localPosition, Quaternion localRotation)
        {
            _hasInjuredRestPose = true;
            _injuredRestPosition = localPosition;
            _injuredRestRotation = localRotation;
        }

        private void Awake()
        {
            CachePresentation();
        }

        /// <summary>
        /// Configure this NPC at runtime.
        /// </summary>
        public void Configure(int id, string name, string role, Color color)
        {
            npcId = id;
            npcName = name;
            npcRole = role;
            portraitColor = color;
            // RefreshWardrobe returns early while _visual is null, so the lookup must come first.
            CachePresentation();
            RefreshWardrobe();
        }

        public void AssignServerIdentity(int serverId, string name, string role, string bio)
        {
            ServerNpcId = serverId;
            npcName = name;
            npcRole = role;
            // A blank bio keeps the current one.
            if (!string.IsNullOrWhiteSpace(bio))
                publicBio = bio;
            // The GameObject is renamed, e.g. name "Cook" gives NPC_Cook.
            gameObject.name = "NPC_" + name;
            CachePresentation();
            if (_nameplate != null)
                _nameplate.text = name;
            RefreshWardrobe();
        }

        private void RefreshWardrobe()
        {
            if (_visual == null)
                return;

            // Removes the first MascotWardrobe found under Visual before a new one is built. It is
            // hidden first because Destroy takes effect only at the end of the frame, and
            // DestroyImmediate is used outside Play mode.
            foreach (Transform child in _visual.GetComponentsInChildren<Transform>(true))
            {
                if (child.name != "MascotWardrobe")
                    continue;
                child.gameObject.SetActive(false);
                if (Application.isPlaying)
                    Destroy(child.gameObject);
                else
                    DestroyImmediate(child.gameObject);
                break;
            }

            PlayerCharacterProfile look =
                CastWardrobe.ForCharacter(npcName, npcRole);

            // Roles with a uniform costume get hat index 0 and, after the build, the garment rig's
            // uniform core. The NpcCostume component is then added if absent and applied on top.
            var costume = MurderMystery.Core.NpcCostume.Resolve(npcRole);
            bool uniform = MurderMystery.Core.NpcCostume.UsesUniform(costume);
            if (uniform)
                look.HatIndex = 0;
            MascotWardrobe.Build(_visual, look, gameObject.layer, uniform);
            if (uniform)
            {
                var rig = _visual.GetComponent<MurderMystery.Core.MascotGarmentRig>();
                if (rig)
                    rig.ApplyUniformCore();
            }
            var costumeComponent = GetComponent<MurderMystery.Core.NpcCostume>();
            if (costumeComponent == null)
                costumeComponent = gameObject.AddComponent<MurderMystery.Core.NpcCostume>();
            costumeComponent.Apply(_visual, npcRole, gameObject.layer);

            // Each rebuild puts the nameplate back 1.52 units above the root.
            if (_nameplate != null)
                _nameplate.transform.localPosition = new Vector3(0f, 1.52f, 0f);
        }

        /// <summary>
        /// Player interacted with this NPC — open the dialogue UI.
        /// </summary>
        public void StartDialogue()
        {
            if (!CanInteract)
                return;
            Debug.Log($"[NPC] Starting dialogue with {npcName} (ID: {npcId})");

            // Find the dialogue UI and open it with this NPC
            var ui = Object.FindFirstObjectByType<NPCDialogueUI>();
            // With no NPCDialogueUI in the scene nothing opens, and only the log line records the
            // attempt.
            if (ui != null)
            {
                ui.Open(this);
            }
        }

        public void SetDialogueFocus(bool focused)
        {
            // Repeated calls in the same direction return early, so the remembered nameplate
            // visibility is not overwritten by the hidden state.
            CachePresentation();
            if (focused)
            {
                if (_dialogueFocusActive)
                    return;
                _dialogueFocusActive = true;
                if (_facialAnimator != null)
                    _facialAnimator.SetTalking(true);
                _nameplateWasVisible = _nameplate != null && _nameplate.gameObject.activeSelf;
                if (_nameplate != null)
                    _nameplate.gameObject.SetActive(false);
                return;
            }

            if (!_dialogueFocusActive)
                return;
            _dialogueFocusActive = false;
            if (_facialAnimator != null)
                _facialAnimator.SetTalking(false);
            if (_nameplate != null)
                _nameplate.gameObject.SetActive(_nameplateWasVisible && StoryState != NpcStoryState.Missing);
        }

        public void ApplyStoryState(string state, string eventTitle = null)
        {
            // Server names are folded onto the enum: active, endangered and fleeing become Alive,
            // and unconscious becomes Injured. Anything else must match an NpcStoryState name in
            // any case, e.g. "DEAD" gives Dead.
            if (string.Equals(state, "active", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(state, "endangered", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(state, "fleeing", System.StringComparison.OrdinalIgnoreCase))
            {
                // These server states all represent a living NPC.
                state = "Alive";
            }
            else if (string.Equals(state, "unconscious", System.StringComparison.OrdinalIgnoreCase))
            {
                state = "Injured";
            }

            // An unknown name leaves state and presentation untouched. Enum.TryParse also accepts
            // numbers, so "2" parses as Missing.
            if (!System.Enum.TryParse(state, true, out NpcStoryState newState))
            {
                Debug.LogWarning($"[NPC] Unknown story state '{state}' for {npcName}.");
                return;
            }

            CachePresentation();
            StoryState = newState;

            // The visual is reset to its home pose before the branches below apply their offsets;
            // a Missing NPC is hidden but still reset.
            if (_visual != null)
            {
                _visual.gameObject.SetActive(newState != NpcStoryState.Missing);
                _visual.localPosition = _visualHome;
                _visual.localRotation = _visualRotation;
            }

            if (_nameplate != null)
            {
                _nameplate.gameObject.SetActive(newState != NpcStoryState.Missing);
                _nameplate.text = npcName;
                _nameplate.color = ArtDecoTheme.Ivory;
            }

            if (_capsule != null)
            {
                // The collider is off for Missing and Dead. When resting in bed it lies along X
                // (direction 0), centred on the rest position; otherwise it stands along Y at the
                // origin.
                _capsule.enabled = newState != NpcStoryState.Missing && newState != NpcStoryState.Dead;
                bool restsInBed = newState == NpcStoryState.Injured && _hasInjuredRestPose;
                _capsule.direction = restsInBed ? 0 : 1;
                _capsule.center = restsInBed ? _injuredRestPosition : Vector3.zero;
            }
            if (_motion != null)
                _motion.enabled = newState == NpcStoryState.Alive;

            if (newState == NpcStoryState.Injured)
            {
                if (_visual != null)
                {
                    // Without a rest pose, an injured NPC is lowered 0.18 units and tilted 12
                    // degrees about Z from home.
                    _visual.localPosition = _hasInjuredRestPose
                        ? _injuredRestPosition
                        : _visualHome + new Vector3(0f, -0.18f, 0f);
                    _visual.localRotation = _hasInjuredRestPose
                        ? _injuredRestRotation
                        : Quaternion.Euler(0f, 0f, 12f);
                }
                if (_nameplate != null)
                {
                    _nameplate.text = $"{npcName}\nINJURED";
                    _nameplate.color = ArtDecoTheme.GoldBright;
                }
            }
            else if (newState == NpcStoryState.Dead)
            {
                if (_visual != null)
                {
                    // Dead drops the visual 0.68 units and rolls it 88 degrees, nearly flat.
                    _visual.localPosition = _visualHome + new Vector3(0f, -0.68f, 0f);
                    _visual.localRotation = Quaternion.Euler(0f, 0f, 88f);
                }
                if (_nameplate != null)
                {
                    _nameplate.text = $"{npcName}\nDECEASED";
                    // The label colour is oxblood blended 32% toward white.
                    _nameplate.color = Color.Lerp(ArtDecoTheme.Oxblood, Color.white, 0.32f);
                }
            }

            // The nameplate was switched on above for any non-missing state, so it is hidden again
            // while dialogue focus is active.
            if (_dialogueFocusActive && _nameplate != null)
                _nameplate.gameObject.SetActive(false);

            Debug.Log($"[NPC] {npcName} is now {StoryState} ({eventTitle ?? "story event"}).");
        }

        private void CachePresentation()
        {
            // The home pose is read only on the first successful find, so later calls cannot
            // record an injured or dead pose as home.
            if (_visual == null)
            {
                _visual = transform.Find("Visual");
                if (_visual != null)
                {
                    _visualHome = _visual.localPosition;
                    _visualRotation = _visual.localRotation;
                }
            }
            if (_nameplate == null)
                _nameplate = GetComponentInChildren<TextMeshPro>(true);
            // Styling is reapplied on every call and resets the colour to ivory; ApplyStoryState
            // sets its state colours after calling this, so they persist.
            if (_nameplate != null)
            {
                _nameplate.fontStyle = FontStyles.Bold;
                _nameplate.color = ArtDecoTheme.Ivory;
                _nameplate.outlineColor = ArtDecoTheme.Ink;
                _nameplate.outlineWidth = 0.18f;
                ArtDecoTheme.StyleText(_nameplate);
            }
            if (_capsule == null)
                _capsule = GetComponent<CapsuleCollider>();
            if (_motion == null)
                _motion = GetComponent<ProceduralCharacterMotion>();
            if (_facialAnimator == null)
                _facialAnimator = GetComponentInChildren<CharacterFacialAnimator>(true);
        }

        /// <summary>
        /// Byte-backed; ApplyStoryState matches these names, and the declaration order fixes the
        /// numeric values 0 to 3.
        /// </summary>
        public enum NpcStoryState : byte
        {
            Alive,
            Injured,
            Missing,
            Dead,
        }
    }
}
