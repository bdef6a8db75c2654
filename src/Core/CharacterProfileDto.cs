/*
 * Converts between a snake_case serializable record and PlayerCharacterProfile. ToProfile copies
 * each field across, then runs the profile's Validate and then ApplyCanonicalPlayerDesign before
 * returning. FromProfile copies the values back, passing the display name through
 * NormalizeDisplayName. The field initializers set what a newly constructed record holds, such as
 * hat and trouser index 1.
 */
using System;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>Database wire shape only; presentation never becomes persisted game state.</summary>
    [Serializable]
    public sealed class CharacterProfileDto
    {
        public bool onboarding_completed;
        public string display_name = "Detective Deco";
        public int silhouette_index;
        public int hat_index = 1;
        public int hat_color_index;
        public int outfit_index;
        public int trouser_index = 1;

        public PlayerCharacterProfile ToProfile()
        {
            var profile = new PlayerCharacterProfile
            {
                OnboardingCompleted = onboarding_completed,
                DisplayName = display_name,
                SilhouetteIndex = silhouette_index,
                HatIndex = hat_index,
                HatColorIndex = hat_color_index,
                OutfitIndex = outfit_index,
                TrouserIndex = trouser_index
            };
            // Called in this order on the copied values, so the returned profile has passed
            // through both steps.
            profile.Validate();
            profile.ApplyCanonicalPlayerDesign();
            return profile;
        }

        public static CharacterProfileDto FromProfile(PlayerCharacterProfile profile) => new CharacterProfileDto
        {
            onboarding_completed = profile.OnboardingCompleted,
            display_name = PlayerCharacterProfile.NormalizeDisplayName(profile.DisplayName),
            silhouette_index = profile.SilhouetteIndex,
            hat_index = profile.HatIndex,
            hat_color_index = profile.HatColorIndex,
            outfit_index = profile.OutfitIndex,
            trouser_index = profile.TrouserIndex
        };
    }
}
