using System.Threading.Tasks;
using UnityEngine;

namespace MurderMystery.Network
{
    /// <summary>
    /// Puts the lobby on the multiplayer transport: the host opens a room under the code the game
    /// server gave its session, the others join that room by its code. One room at a time.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class NetworkBootstrap : MonoBehaviour
    {
        static NetworkBootstrap _instance;
        int _connection = -1;

        /// <summary>The scene's bootstrap, or a lasting one made on first use when the scene has none.</summary>
        public static NetworkBootstrap Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("NetworkBootstrap");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<NetworkBootstrap>();
                }
                return _instance;
            }
        }

        /// <summary>The code of the room this client is in, or null.</summary>
        public string RoomCode { get; private set; }

        void Awake()
        {
            if (_instance != null && _instance != this) { Destroy(this); return; }
            _instance = this;
        }

        public Task CreateRoom(string roomCode)
        {
            LeaveRoom();
            int connection = Native.MultiplayerTransport.Host(roomCode);
            if (connection < 0)
                Debug.LogWarning($"[Network] Room {roomCode} could not be opened.");
            else
                Enter(roomCode, connection, "Hosting");
            return Task.CompletedTask;
        }

        /// <summary>A code no room has leaves this client where it was.</summary>
        public Task JoinRoom(string roomCode)
        {
            if (RoomCode != null && string.Equals(RoomCode, roomCode, System.StringComparison.OrdinalIgnoreCase))
                return Task.CompletedTask;
            int connection = Native.MultiplayerTransport.Join(roomCode);
            if (connection < 0)
            {
                Debug.LogWarning($"[Network] No room has the code {roomCode}.");
                return Task.CompletedTask;
            }
            LeaveRoom();
            Enter(roomCode, connection, "Joined");
            return Task.CompletedTask;
        }

        void Enter(string roomCode, int connection, string verb)
        {
            RoomCode = roomCode;
            _connection = connection;
            Debug.Log($"[Network] {verb} room {roomCode}.");
        }

        void LeaveRoom()
        {
            if (RoomCode == null) return;
            Native.MultiplayerTransport.Leave(RoomCode, _connection);
            RoomCode = null;
            _connection = -1;
        }

        void OnDestroy()
        {
            if (_instance != this) return;
            LeaveRoom();
            _instance = null;
        }
    }
}
