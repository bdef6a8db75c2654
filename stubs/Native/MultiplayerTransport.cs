// Stand-in for the multiplayer transport (the relay the lobby's rooms run on): rooms live in this
// process, keyed by the code the game server hands out.
using System;
using System.Collections.Generic;

namespace Native
{
    public static class MultiplayerTransport
    {
        sealed class Room
        {
            public int Host;
            public readonly HashSet<int> Connections = new HashSet<int>();
        }

        static readonly object Gate = new object();
        static readonly Dictionary<string, Room> Rooms = new Dictionary<string, Room>(StringComparer.OrdinalIgnoreCase);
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
                if (Rooms.ContainsKey(roomCode)) return -1;
                var room = new Room { Host = _nextConnection++ };
                room.Connections.Add(room.Host);
                Rooms.Add(roomCode, room);
                return room.Host;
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
                if (!Rooms.TryGetValue(roomCode, out Room room)) return -1;
                int connection = _nextConnection++;
                room.Connections.Add(connection);
                return connection;
            }
        }

        /// <summary>Drops a connection; the room closes when its host leaves.</summary>
        public static void Leave(string roomCode, int connection)
        {
            if (string.IsNullOrWhiteSpace(roomCode)) return;
            lock (Gate)
            {
                if (!Rooms.TryGetValue(roomCode, out Room room)) return;
                room.Connections.Remove(connection);
                if (connection == room.Host) Rooms.Remove(roomCode);
            }
        }

        /// <summary>Closes every room (for tests).</summary>
        public static void Reset()
        {
            lock (Gate) Rooms.Clear();
        }
    }
}
