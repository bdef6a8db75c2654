using System.Collections.Generic;
using MurderMystery.Core;
using MurderMystery.Mobile;
using MurderMystery.NPC;
using TMPro;
using UnityEngine;

namespace MurderMystery.UI
{
    /// <summary>
    /// Names the room of the active venue the player stands in on the HUD and, in that room, the
    /// nearest thing to inspect with the way to its approach point. It only points the way: the
    /// player walks there.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ExplorationWayfinding : MonoBehaviour
    {
        /// <summary>Closer than this to an approach point, the player is there and needs no pointer.</summary>
        const float ArrivedDistance = 1.2f;
        /// <summary>How far from its approach point an item must be inspectable to be pointed at.</summary>
        const float InspectRange = 4f;

        static readonly EnvironmentRoomCatalog.Room[] NoRooms = new EnvironmentRoomCatalog.Room[0];

        IReadOnlyList<EnvironmentRoomCatalog.Room> _rooms = NoRooms;
        EnvironmentRoomCatalog.Room _room;
        GameState _state;
        Camera _view;
        GameObject _card;
        TextMeshProUGUI _roomName;
        TextMeshProUGUI _hint;
        float _nextHint;

        public void Configure(string environmentKey)
        {
            _rooms = string.IsNullOrEmpty(environmentKey)
                ? NoRooms
                : EnvironmentRoomCatalog.ForEnvironment(environmentKey);
            _room = null;
            if (_card == null) Build();
        }

        void LateUpdate()
        {
            if (_card == null) return;
            if (_state == null) _state = FindFirstObjectByType<GameState>();
            bool roaming = _state != null
                ? _state.IsFreeRoaming
                : !(NPCDialogueUI.IsOpen || InventoryUI.IsOpen || CaseFlowUI.IsModalOpen);
            // The root stands one unit above the floor (a 2-tall controller, centred).
            var room = roaming ? RoomAt(_rooms, transform.position + Vector3.down * 0.7f) : null;
            if (_card.activeSelf != (room != null)) _card.SetActive(room != null);
            if (room == null) { _room = null; return; }
            if (room != _room)
            {
                _room = room;
                _roomName.text = room.Name;
                _nextHint = 0f;
            }
            if (Time.unscaledTime < _nextHint) return;
            _nextHint = Time.unscaledTime + 0.25f;
            _hint.text = Hint(room);
        }

        /// <summary>The smallest of the rooms holding the point, or null between rooms.</summary>
        internal static EnvironmentRoomCatalog.Room RoomAt(IReadOnlyList<EnvironmentRoomCatalog.Room> rooms, Vector3 point)
        {
            EnvironmentRoomCatalog.Room best = null;
            foreach (var room in rooms)
            {
                if (!room.Bounds.Contains(point)) continue;
                if (best == null || room.Bounds.size.x * room.Bounds.size.z < best.Bounds.size.x * best.Bounds.size.z)
                    best = room;
            }
            return best;
        }

        /// <summary>
        /// The nearest item in this room that can be inspected from its approach point (a shut
        /// compartment's contents are not given away), with its distance and side.
        /// </summary>
        string Hint(EnvironmentRoomCatalog.Room room)
        {
            EnvironmentInteractable nearest = null;
            float nearestDistance = float.PositiveInfinity;
            Vector3 here = transform.position;
            foreach (var item in EnvironmentInteractable.Active)
            {
                Transform approach = item.ApproachPoint;
                if (approach == null || !room.Bounds.Contains(approach.position)) continue;
                Vector3 offset = approach.position - here;
                offset.y = 0f;
                float distance = offset.magnitude;
                if (distance < ArrivedDistance || distance >= nearestDistance) continue;
                if (!item.CanReach(approach.position + Vector3.up * 0.35f, transform, InspectRange)) continue;
                nearest = item;
                nearestDistance = distance;
            }
            if (nearest == null) return string.Empty;
            return $"Nearby: {nearest.DisplayName} · {Mathf.Max(1, Mathf.RoundToInt(nearestDistance))} m " +
                   Side(nearest.ApproachPoint.position - here);
        }

        /// <summary>Ahead, behind, left or right as the camera looks.</summary>
        string Side(Vector3 offset)
        {
            if (_view == null) _view = Camera.main;
            Vector3 forward = _view != null ? _view.transform.forward : transform.forward;
            forward.y = 0f;
            offset.y = 0f;
            if (forward.sqrMagnitude < 0.0001f || offset.sqrMagnitude < 0.0001f) return "ahead";
            // Positive turns clockwise seen from above, i.e. to the right.
            float angle = Mathf.Atan2(Vector3.Cross(forward, offset).y, Vector3.Dot(forward, offset)) * Mathf.Rad2Deg;
            if (Mathf.Abs(angle) <= 45f) return "ahead";
            if (Mathf.Abs(angle) >= 135f) return "behind you";
            return angle > 0f ? "to your right" : "to your left";
        }

        void Build()
        {
            // Under the interaction prompt (45) and the case HUD (220).
            CaseFlowUI.AddOverlayCanvas("WayfindingCanvas", transform, 40, raycasts: false,
                safeArea: true, portrait: false, out Transform layout);

            var card = ArtDecoTheme.CreateImage("Wayfinding", layout, ArtDecoTheme.Lacquer);
            card.raycastTarget = false;
            var rt = card.rectTransform;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            // Below the case identity card of the HUD.
            rt.anchoredPosition = IosExperience.Enabled ? new Vector2(12, -70) : new Vector2(30, -140);
            rt.sizeDelta = IosExperience.Enabled ? new Vector2(260, 46) : new Vector2(440, 70);
            ArtDecoTheme.StyleCard(card, false);
            _roomName = Text("RoomName", rt, IosExperience.Enabled ? 15 : 22, ArtDecoTheme.Ivory,
                new Vector2(0, .45f), Vector2.one, new Vector2(20, 0), new Vector2(-16, -4));
            ArtDecoTheme.Display(_roomName);
            _hint = Text("Guidance", rt, IosExperience.Enabled ? 10 : 13, ArtDecoTheme.MutedIvory,
                Vector2.zero, new Vector2(1, .45f), new Vector2(20, 6), new Vector2(-16, 0));
            _card = card.gameObject;
            _card.SetActive(false);
        }

        static TextMeshProUGUI Text(string name, Transform parent, float size, Color color,
            Vector2 min, Vector2 max, Vector2 from, Vector2 to)
        {
            var t = CaseFlowUI.UIText(name, parent, string.Empty, size, color, TextAlignmentOptions.MidlineLeft);
            t.raycastTarget = false;
            t.overflowMode = TextOverflowModes.Ellipsis;
            CaseFlowUI.SetRect(t.rectTransform, min, max, from, to);
            return t;
        }
    }
}
