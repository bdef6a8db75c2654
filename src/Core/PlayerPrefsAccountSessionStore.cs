using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// Keeps the account token in PlayerPrefs, one key per API origin. Used on every platform but
    /// macOS, where MacAccountSessionStore keeps it in the keychain.
    /// </summary>
    public sealed class PlayerPrefsAccountSessionStore : IAccountSessionStore
    {
        const string Prefix = "AccountSession.";

        public string Read(string api)
        {
            var token = PlayerPrefs.GetString(Prefix + api, "");
            return string.IsNullOrEmpty(token) ? null : token;
        }

        public void Save(string api, string token)
        {
            PlayerPrefs.SetString(Prefix + api, token);
            PlayerPrefs.Save();
        }

        public void Delete(string api)
        {
            PlayerPrefs.DeleteKey(Prefix + api);
            PlayerPrefs.Save();
        }
    }
}
