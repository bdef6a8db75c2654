using System;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// The investigator's name and look. Only the fields of CharacterProfileDto are the player's
    /// choices; the remaining presentation indices are fixed by ApplyCanonicalPlayerDesign for the
    /// player and set freely for cast figures.
    /// </summary>
    public sealed class PlayerCharacterProfile
    {
        public const int MaxDisplayNameLength = 24;
        /// <summary>PlayerPrefs key of the local copy, stored as CharacterProfileDto JSON.</summary>
        const string PrefsKey = "PlayerCharacterProfile";

        /// <summary>Index 1 is the blouse-and-skirt silhouette (MascotGarmentRig).</summary>
        public static readonly string[] SilhouetteNames = { "Jacket & Trousers", "Blouse & Skirt" };
        /// <summary>Index 0 is no hat; the order matches HatGlyph's drawings.</summary>
        public static readonly string[] HatNames = { "None", "Fedora", "Cloche", "Boater", "Top Hat", "Bowler" };
        public static readonly string[] HatColorNames = { "Onyx", "Camel", "Burgundy", "Ivory", "Midnight", "Dove" };
        public static readonly string[] OutfitNames = { "Petrol", "Coral", "Jade", "Ochre", "Plum", "Cream" };
        public static readonly string[] TrouserNames = { "Ink", "Slate", "Oxblood", "Pine", "Umber", "Graphite" };

        static readonly Color[] OutfitColors =
        {
            new Color(.09f, .29f, .33f), new Color(.85f, .42f, .36f), new Color(.16f, .52f, .42f),
            new Color(.78f, .56f, .18f), new Color(.42f, .2f, .38f), new Color(.9f, .85f, .72f)
        };
        static readonly Color[] TrouserColors =
        {
            new Color(.07f, .08f, .12f), new Color(.29f, .33f, .38f), new Color(.36f, .08f, .1f),
            new Color(.11f, .24f, .18f), new Color(.35f, .24f, .15f), new Color(.2f, .2f, .21f)
        };
        static readonly Color[] AccessoryColors =
        {
            new Color(.06f, .06f, .07f), new Color(.7f, .54f, .36f), new Color(.45f, .09f, .14f),
            new Color(.9f, .87f, .78f), new Color(.1f, .14f, .27f), new Color(.58f, .58f, .56f)
        };
        static readonly Color[] SkinColors =
        {
            new Color(.96f, .8f, .69f), new Color(.92f, .74f, .6f), new Color(.8f, .6f, .45f),
            new Color(.66f, .46f, .32f), new Color(.5f, .33f, .22f), new Color(.36f, .23f, .16f)
        };
        static readonly Color[] HairColors =
        {
            new Color(.06f, .05f, .05f), new Color(.2f, .12f, .08f), new Color(.4f, .22f, .12f),
            new Color(.52f, .2f, .1f), new Color(.78f, .62f, .36f), new Color(.62f, .6f, .58f)
        };

        public bool OnboardingCompleted { get; set; }
        public string DisplayName { get; set; }
        public int SilhouetteIndex { get; set; }
        public int HatIndex { get; set; }
        public int HatColorIndex { get; set; }
        public int OutfitIndex { get; set; }
        public int TrouserIndex { get; set; }
        /// <summary>0 lean, 1 default, 2 broad, 3 longline.</summary>
        public int BodyTypeIndex { get; set; }
        public int FaceIndex { get; set; }
        public int HairStyleIndex { get; set; }
        public int HairColorIndex { get; set; }
        public int SkinToneIndex { get; set; }
        /// <summary>0 none, 1 fedora, 2 glasses, 3 monocle, 4 headband, 5 earrings.</summary>
        public int AccessoryIndex { get; set; }
        public int JacketStyleIndex { get; set; }

        public Color OutfitColor => GetOutfitColor(OutfitIndex);
        public Color TrouserColor => GetTrouserColor(TrouserIndex);
        public Color SkinColor => SkinColors[Mathf.Clamp(SkinToneIndex, 0, SkinColors.Length - 1)];
        public Color HairColor => HairColors[Mathf.Clamp(HairColorIndex, 0, HairColors.Length - 1)];
        /// <summary>The hat colour, also used for the other head accessories.</summary>
        public Color AccessoryColor => GetAccessoryColor(HatColorIndex);
        public Color AccessoryBrimColor => Color.Lerp(AccessoryColor, Color.black, .3f);
        public Color AccessoryBandColor => Color.Lerp(AccessoryColor, Color.white, .35f);

        public static Color GetOutfitColor(int index) => OutfitColors[NormalizeOutfitIndex(index)];
        public static Color GetTrouserColor(int index) => TrouserColors[Mathf.Clamp(index, 0, TrouserColors.Length - 1)];
        public static Color GetAccessoryColor(int index) => AccessoryColors[Mathf.Clamp(index, 0, AccessoryColors.Length - 1)];
        public static int NormalizeOutfitIndex(int index) => Mathf.Clamp(index, 0, OutfitNames.Length - 1);

        /// <summary>
        /// Trims the name, folds runs of whitespace into single spaces and cuts it to
        /// MaxDisplayNameLength; a blank name becomes empty.
        /// </summary>
        public static string NormalizeDisplayName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;
            string folded = string.Join(" ", name.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return folded.Length > MaxDisplayNameLength ? folded.Substring(0, MaxDisplayNameLength).TrimEnd() : folded;
        }

        /// <summary>A new investigator with the wire shape's defaults, not yet onboarded.</summary>
        public static PlayerCharacterProfile CreateDefault() => new CharacterProfileDto().ToProfile();

        /// <summary>The saved local profile, or the default one when none is saved or it cannot be read.</summary>
        public static PlayerCharacterProfile Load()
        {
            string json = PlayerPrefs.GetString(PrefsKey, "");
            if (string.IsNullOrWhiteSpace(json)) return CreateDefault();
            try { return JsonUtility.FromJson<CharacterProfileDto>(json)?.ToProfile() ?? CreateDefault(); }
            catch (Exception ex) { Debug.LogWarning("[PlayerCharacterProfile] " + ex.Message); return CreateDefault(); }
        }

        /// <summary>Keeps this profile as the local copy that Load returns.</summary>
        public void Save()
        {
            PlayerPrefs.SetString(PrefsKey, JsonUtility.ToJson(CharacterProfileDto.FromProfile(this)));
            PlayerPrefs.Save();
        }

        /// <summary>Clamps every index into its option table.</summary>
        public void Validate()
        {
            SilhouetteIndex = Mathf.Clamp(SilhouetteIndex, 0, SilhouetteNames.Length - 1);
            HatIndex = Mathf.Clamp(HatIndex, 0, HatNames.Length - 1);
            HatColorIndex = Mathf.Clamp(HatColorIndex, 0, HatColorNames.Length - 1);
            OutfitIndex = NormalizeOutfitIndex(OutfitIndex);
            TrouserIndex = Mathf.Clamp(TrouserIndex, 0, TrouserNames.Length - 1);
            BodyTypeIndex = Mathf.Clamp(BodyTypeIndex, 0, 3);
            FaceIndex = Mathf.Clamp(FaceIndex, 0, 5);
            HairStyleIndex = Mathf.Clamp(HairStyleIndex, 0, 5);
            HairColorIndex = Mathf.Clamp(HairColorIndex, 0, HairColors.Length - 1);
            SkinToneIndex = Mathf.Clamp(SkinToneIndex, 0, SkinColors.Length - 1);
            AccessoryIndex = Mathf.Clamp(AccessoryIndex, 0, 5);
            JacketStyleIndex = Mathf.Clamp(JacketStyleIndex, 0, 5);
        }

        /// <summary>
        /// Sets the presentation that is not the player's to choose (and is never stored) to the
        /// investigator's fixed design; the hat comes from HatIndex, so no head accessory is added.
        /// </summary>
        public void ApplyCanonicalPlayerDesign()
        {
            BodyTypeIndex = 1;
            FaceIndex = 0;
            HairStyleIndex = 0;
            HairColorIndex = 1;
            SkinToneIndex = 1;
            AccessoryIndex = 0;
            JacketStyleIndex = 0;
        }
    }
}
