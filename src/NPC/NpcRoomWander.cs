using System.Collections.Generic;
using MurderMystery.Core;
using MurderMystery.UI;
using UnityEngine;

namespace MurderMystery.NPC
{
    /// <summary>
    /// Walks a character about the rooms of the active venue at its walking pace: a pause, then a
    /// straight walk to a spot in a room on the same floor, chosen only when nothing stands in the
    /// way and there is floor all along. It stands still while it is not Alive and while it is
    /// being interviewed, and for good once something else has moved it (a story event's
    /// placement).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class NpcRoomWander : MonoBehaviour
    {
        /// <summary>Metres per second; also the pace the walk cycle is told.</summary>
        const float WalkSpeed = 1.15f;
        /// <summary>Keeps chosen spots this far inside a room's walls.</summary>
        const float RoomInset = 1.2f;
        /// <summary>Spacing of the floor checks along a route.</summary>
        const float FloorStep = 1.25f;
        /// <summary>Largest floor height change a route may have (steps, sills).</summary>
        const float FloorTolerance = 0.6f;
        const float MinimumWalk = 1.5f;
        const int Attempts = 6;

        static readonly EnvironmentRoomCatalog.Room[] NoRooms = new EnvironmentRoomCatalog.Room[0];

        NPCController _npc;
        IReadOnlyList<EnvironmentRoomCatalog.Room> _rooms = NoRooms;
        readonly List<EnvironmentRoomCatalog.Room> _candidates = new List<EnvironmentRoomCatalog.Room>();
        System.Random _random = new System.Random();
        Vector3 _ownPosition;
        bool _placedElsewhere;
        bool _walking;
        Vector3 _from, _to;
        float _distance, _travelled;
        float _nextDecision;

        /// <summary>
        /// environmentKey names the venue whose rooms are walked; npcId only varies the rhythm, so
        /// characters do not all set off together.
        /// </summary>
        public void Configure(string environmentKey, int npcId)
        {
            _rooms = string.IsNullOrEmpty(environmentKey)
                ? NoRooms
                : EnvironmentRoomCatalog.ForEnvironment(environmentKey);
            _random = new System.Random(npcId * 7919 + 13);
            _npc = GetComponent<NPCController>();
            var motion = GetComponent<ProceduralCharacterMotion>();
            if (motion != null)
                motion.SetWalkReferenceSpeed(WalkSpeed);
            _ownPosition = transform.position;
            _placedElsewhere = false;
            _walking = false;
            _nextDecision = Time.time + Pause(2f, 8f);
        }

        void Update()
        {
            if (_placedElsewhere || _npc == null || _rooms.Count == 0) return;
            // The root moved without this component: a story event placed the character, and
            // that placement stands.
            if ((transform.position - _ownPosition).sqrMagnitude > 0.0001f)
            {
                _placedElsewhere = true;
                _walking = false;
                return;
            }
            if (_npc.StoryState != NPCController.NpcStoryState.Alive || _npc.DialogueFocused)
            {
                // Stops where it is, and does not walk off the moment an interview ends.
                _walking = false;
                _nextDecision = Mathf.Max(_nextDecision, Time.time + Pause(3f, 6f));
                return;
            }
            if (_walking)
                Walk();
            else if (Time.time >= _nextDecision)
                Decide();
        }

        void Walk()
        {
            _travelled = Mathf.Min(_distance, _travelled + WalkSpeed * Time.deltaTime);
            Vector3 heading = _to - _from;
            heading.y = 0f;
            if (heading.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                    Quaternion.LookRotation(heading), 360f * Time.deltaTime);
            transform.position = Vector3.Lerp(_from, _to, _distance > 0f ? _travelled / _distance : 1f);
            _ownPosition = transform.position;
            if (_travelled >= _distance)
            {
                _walking = false;
                _nextDecision = Time.time + Pause(4f, 12f);
            }
        }

        void Decide()
        {
            // The root stands one unit above the floor (the capsule is 2 tall, centred).
            Vector3 feet = transform.position + Vector3.down;
            EnvironmentRoomCatalog.Room current = ExplorationWayfinding.RoomAt(_rooms, feet + Vector3.up * 0.3f);
            _candidates.Clear();
            foreach (var room in _rooms)
                if (Mathf.Abs(room.Bounds.min.y + 0.2f - feet.y) < 0.75f)
                    _candidates.Add(room);
            for (int attempt = 0; attempt < Attempts && _candidates.Count > 0; attempt++)
            {
                // Often a spot in the same room, otherwise any room on this floor.
                var room = current != null && _random.NextDouble() < 0.4
                    ? current
                    : _candidates[_random.Next(_candidates.Count)];
                if (!TryRoute(feet, Spot(room), out Vector3 destination)) continue;
                _from = transform.position;
                _to = destination + Vector3.up;
                _distance = Vector3.Distance(_from, _to);
                _travelled = 0f;
                _walking = true;
                return;
            }
            _nextDecision = Time.time + Pause(3f, 8f);
        }

        Vector3 Spot(EnvironmentRoomCatalog.Room room)
        {
            Bounds b = room.Bounds;
            float x = b.size.x > RoomInset * 2f
                ? Mathf.Lerp(b.min.x + RoomInset, b.max.x - RoomInset, (float)_random.NextDouble())
                : b.center.x;
            float z = b.size.z > RoomInset * 2f
                ? Mathf.Lerp(b.min.z + RoomInset, b.max.z - RoomInset, (float)_random.NextDouble())
                : b.center.z;
            return new Vector3(x, b.min.y + 0.2f, z);
        }

        /// <summary>
        /// A route is a straight line clear of colliders at knee and chest height, with floor
        /// under it all the way at about the same height. destination is the floor point found
        /// under the spot.
        /// </summary>
        bool TryRoute(Vector3 feet, Vector3 spot, out Vector3 destination)
        {
            destination = spot;
            Vector3 flat = spot - feet;
            flat.y = 0f;
            float length = flat.magnitude;
            if (length < MinimumWalk) return false;
            Vector3 direction = flat / length;
            if (Blocked(feet + Vector3.up * 0.4f, direction, length) ||
                Blocked(feet + Vector3.up * 1.0f, direction, length))
                return false;
            for (float d = FloorStep; d < length; d += FloorStep)
                if (!FloorAt(feet + direction * d, feet.y, out _)) return false;
            if (!FloorAt(feet + flat, feet.y, out float floor)) return false;
            destination = new Vector3(feet.x + flat.x, floor, feet.z + flat.z);
            return true;
        }

        bool Blocked(Vector3 origin, Vector3 direction, float length)
        {
            // Reaches half a capsule past the spot, so it does not end up against a wall.
            foreach (RaycastHit hit in Physics.RaycastAll(origin, direction, length + 0.5f,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                if (!hit.transform.IsChildOf(transform))
                    return true;
            return false;
        }

        bool FloorAt(Vector3 point, float expected, out float floor)
        {
            floor = expected;
            float nearest = float.PositiveInfinity;
            Vector3 origin = new Vector3(point.x, expected + 1f, point.z);
            foreach (RaycastHit hit in Physics.RaycastAll(origin, Vector3.down, 2f,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                if (hit.transform.IsChildOf(transform) || hit.distance >= nearest) continue;
                nearest = hit.distance;
                floor = hit.point.y;
            }
            return nearest < float.PositiveInfinity && Mathf.Abs(floor - expected) <= FloorTolerance;
        }

        float Pause(float min, float max) => min + (float)_random.NextDouble() * (max - min);
    }
}
