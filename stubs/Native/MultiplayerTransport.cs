// Stand-in for the multiplayer transport (the relay the lobby's rooms run on): rooms live in this
// process, keyed by the code the game server hands out.
using System;
using System.Collections.Generic;

namespace Native
{
    public static class MultiplayerTransport
    {
        static readonly object Gate = new object();
        /// <summary>The open rooms by code, each with its host's connection id.</summary>
        static readonly Dictionary<string, int> Hosts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static int _nextConnection = 1;

        /// <summary>
        /// Opens a room under the code and returns the host's connection id, or -1 when the code
        /// is blank or a room with that code is already open.
        /// </summary>
        public static int Host(string roomCode)
        {
            if (string.IsNullOrWhiteSpace(roomCode)) return -1;
            lock (Gate)
            {
                if (Hosts.ContainsKey(roomCode)) return -1;
                int host = _nextConnection++;
                Hosts.Add(roomCode, host);
                return host;
            }
        }

        /// <summary>
        /// Joins the room with that code and returns the new connection id, or -1 when no room has
        /// that code.
        /// </summary>
        public static int Join(string roomCode)
        {
            if (string.IsNullOrWhiteSpace(roomCode)) return -1;
            lock (Gate)
            {
                if (!Hosts.ContainsKey(roomCode)) return -1;
                return _nextConnection++;
            }
        }

        /// <summary>Drops a connection; the room closes when its host leaves.</summary>
        public static void Leave(string roomCode, int connection)
        {
            if (string.IsNullOrWhiteSpace(roomCode)) return;
            lock (Gate)
            {
                if (Hosts.TryGetValue(roomCode, out int host) && connection == host) Hosts.Remove(roomCode);
            }
        }
    }
}
