namespace MurderMystery.Core
{
    /// <summary>Persists the published account's opaque continuation token for one API origin.</summary>
    public interface IAccountSessionStore
    {
        /// <summary>
        /// Each call is keyed by the API origin, so tokens for different origins are stored
        /// separately.
        /// </summary>
        string Read(string api);
        void Save(string api, string token);
        void Delete(string api);
    }
}
