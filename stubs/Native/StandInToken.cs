// Stand-in for the store's native side: the signed-looking strings the store stand-ins hand out.
using System;
using System.Text;
using System.Text.Json;

namespace Native
{
    /// <summary>
    /// Builds JWS-shaped strings (header.payload.signature, base64url) whose header says
    /// "alg":"none" and whose signature is empty: nothing here can sign like Apple or Google,
    /// so a server reads the payload and knows it came from the stand-in.
    /// </summary>
    internal static class StandInToken
    {
        static readonly string Header = Encode("{\"alg\":\"none\",\"typ\":\"JWT\",\"kid\":\"stand-in\"}");

        public static string Jws(object payload) =>
            Header + "." + Encode(JsonSerializer.Serialize(payload)) + ".";

        static string Encode(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
