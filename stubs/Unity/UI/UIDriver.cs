// Stand-in for the Unity engine: UnityStandIn.UIDriver, the host's eyes and hands on the UI (print the screen, click, type, drag, tap).
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStandIn
{
    /// <summary>
    /// Reads and operates the UI of every active root Canvas (world-space canvases first, then screen canvases by
    /// sortingOrder), walking each hierarchy in order and skipping inactive objects and disabled components.
    /// Screen lines: a text as its plain lines; a Button as [label] (label = its texts, joined by " | ", or its
    /// object's name; " (disabled)" when not interactable); a Toggle as [label] (on|off); a TMP_InputField as
    /// {name: text} (password fields masked); what a CanvasGroup fades out entirely is not seen. What lies under a later full-screen graphic of a screen canvas is
    /// hidden when that graphic is at least half opaque, and cannot be clicked or typed into when it is a
    /// raycast target.
    /// </summary>
    public static class UIDriver
    {
        private enum Kind { Text, Button, Toggle, Input }

        private sealed class Entry
        {
            public Kind kind;
            public string line;
            public string label;
            public Selectable control;
            public Transform transform;
            public int seq;
        }

        private sealed class Cover
        {
            public Transform transform;
            public int seq;
            public bool opaque;
            public bool raycast;
        }

        private sealed class Scan
        {
            public readonly List<Entry> entries = new List<Entry>();
            public readonly List<Cover> covers = new List<Cover>();
            public int seq;
        }

        private static GameObject s_Hovered;

        /// <summary>The lines of text the player sees, top canvas last.</summary>
        public static IEnumerable<string> Screen()
        {
            Scan scan = Take();
            return scan.entries.Where(e => !Covered(scan, e, false) && GroupAlpha(e.transform) > 0f).Select(e => e.line).ToList();
        }

        /// <summary>
        /// Clicks the first visible, interactable Button (or Toggle) whose label equals <paramref name="label"/>
        /// (ignoring case), else the first whose label contains it: pointer enter, down, up and click go through
        /// ExecuteEvents to its handlers (the Button's own handler invokes onClick). False when none matches.
        /// </summary>
        public static bool Click(string label)
        {
            if (string.IsNullOrWhiteSpace(label)) return false;
            Scan scan = Take();
            var candidates = scan.entries.Where(e => (e.kind == Kind.Button || e.kind == Kind.Toggle)
                && e.control.IsInteractable() && RaycastsAllowed(e.transform) && !Covered(scan, e, true)).ToList();
            Entry target = Best(candidates, label, e => new[] { e.label }.Concat(e.label.Split(new[] { " | " }, StringSplitOptions.None)));
            if (target == null) return false;
            Press(target.control);
            return true;
        }

        /// <summary>
        /// Focuses the visible TMP_InputField named <paramref name="field"/> (its object's name or its placeholder's
        /// text; equal first, else containing, ignoring case) through the EventSystem and sets its text, which fires
        /// onValueChanged. False when none matches.
        /// </summary>
        public static bool Type(string field, string text)
        {
            TMP_InputField input = FindInput(field);
            if (input == null) return false;
            Focus(input);
            input.text = text ?? string.Empty;
            return true;
        }

        // ---- scanning ----

        private static Scan Take()
        {
            var scan = new Scan();
            IEnumerable<Canvas> roots = Canvas.All.Where(c => c.isActiveAndEnabled && c.isRootCanvas)
                .OrderBy(c => c.renderMode == RenderMode.WorldSpace ? 0 : 1)
                .ThenBy(c => c.sortingOrder)
                .ToList();
            foreach (Canvas canvas in roots)
            {
                var rect = (RectTransform)canvas.transform;
                Rect? screen = canvas.renderMode == RenderMode.WorldSpace ? (Rect?)null : WorldRect(rect);
                Walk(canvas.transform, false, screen, scan);
            }
            return scan;
        }

        private static void Walk(Transform t, bool insideLabel, Rect? screen, Scan scan)
        {
            if (!t.gameObject.activeSelf) return;
            if (screen.HasValue)
                foreach (Graphic graphic in t.GetComponents<Graphic>())
                    if (graphic.isActiveAndEnabled && graphic.rectTransform != null && Covers(WorldRect(graphic.rectTransform), screen.Value))
                        scan.covers.Add(new Cover
                        {
                            transform = t,
                            seq = scan.seq++,
                            opaque = graphic.color.a * GroupAlpha(t) >= 0.5f,
                            raycast = graphic.raycastTarget && RaycastsAllowed(t),
                        });

            TMP_InputField input = Enabled(t.GetComponent<TMP_InputField>());
            if (input != null)
            {
                scan.entries.Add(new Entry
                {
                    kind = Kind.Input, control = input, transform = t, seq = scan.seq++,
                    label = t.gameObject.name,
                    line = "{" + t.gameObject.name + ": " + input.DisplayedText + "}",
                });
                return;
            }

            Selectable clickable = Enabled<Selectable>(t.GetComponent<Button>()) ?? Enabled<Selectable>(t.GetComponent<Toggle>());
            if (clickable != null)
            {
                string label = Label(t);
                var entry = new Entry { control = clickable, transform = t, seq = scan.seq++, label = label };
                string state = clickable.IsInteractable() ? string.Empty : " (disabled)";
                if (clickable is Toggle toggle)
                {
                    entry.kind = Kind.Toggle;
                    entry.line = "[" + label + "] (" + (toggle.isOn ? "on" : "off") + ")" + state;
                }
                else
                {
                    entry.kind = Kind.Button;
                    entry.line = "[" + label + "]" + state;
                }
                scan.entries.Add(entry);
                insideLabel = true;
            }
            else if (!insideLabel)
            {
                foreach (string line in TextsOn(t).SelectMany(Lines))
                    scan.entries.Add(new Entry { kind = Kind.Text, line = line, label = line, transform = t, seq = scan.seq++ });
            }

            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), insideLabel, screen, scan);
        }

        private static T Enabled<T>(T component) where T : Behaviour => component != null && component.enabled ? component : null;

        private static IEnumerable<string> TextsOn(Transform t)
        {
            foreach (TMP_Text text in t.GetComponents<TMP_Text>())
                if (text.enabled) yield return text.DisplayedText();
            foreach (Text text in t.GetComponents<Text>())
                if (text.enabled) yield return text.text;
        }

        private static IEnumerable<string> Lines(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;
            foreach (string line in text.Replace("\r", string.Empty).Split('\n'))
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0) yield return trimmed;
            }
        }

        /// <summary>The texts under a control, without those of controls nested in it.</summary>
        private static string Label(Transform t)
        {
            var parts = new List<string>();
            CollectLabel(t, true, parts);
            return parts.Count > 0 ? string.Join(" | ", parts) : t.gameObject.name;
        }

        private static void CollectLabel(Transform t, bool self, List<string> parts)
        {
            if (!t.gameObject.activeSelf) return;
            if (!self && (Enabled(t.GetComponent<Button>()) != null || Enabled(t.GetComponent<Toggle>()) != null
                || Enabled(t.GetComponent<TMP_InputField>()) != null)) return;
            foreach (string text in TextsOn(t))
            {
                string line = string.Join(" ", Lines(text));
                if (line.Length > 0) parts.Add(line);
            }
            for (int i = 0; i < t.childCount; i++) CollectLabel(t.GetChild(i), false, parts);
        }

        private static bool Covered(Scan scan, Entry entry, bool forRaycast)
        {
            foreach (Cover cover in scan.covers)
            {
                if (cover.seq < entry.seq || (forRaycast ? !cover.raycast : !cover.opaque)) continue;
                if (entry.transform.IsChildOf(cover.transform) || cover.transform.IsChildOf(entry.transform)) continue;
                return true;
            }
            return false;
        }

        private static Rect WorldRect(RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float minX = corners.Min(c => c.x), maxX = corners.Max(c => c.x);
            float minY = corners.Min(c => c.y), maxY = corners.Max(c => c.y);
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        private static bool Covers(Rect outer, Rect screen) =>
            outer.xMin <= screen.xMin + 1f && outer.yMin <= screen.yMin + 1f && outer.xMax >= screen.xMax - 1f && outer.yMax >= screen.yMax - 1f;

        private static float GroupAlpha(Transform t)
        {
            float alpha = 1f;
            for (Transform up = t; up != null; up = up.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in up.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    alpha *= group.alpha;
                    if (group.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return alpha;
        }

        private static bool RaycastsAllowed(Transform t)
        {
            for (Transform up = t; up != null; up = up.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in up.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        private static T Best<T>(List<T> candidates, string wanted, Func<T, IEnumerable<string>> names) where T : class
        {
            string w = wanted.Trim();
            return candidates.FirstOrDefault(e => names(e).Any(n => string.Equals(n.Trim(), w, StringComparison.OrdinalIgnoreCase)))
                ?? candidates.FirstOrDefault(e => names(e).Any(n => n.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private static TMP_InputField FindInput(string field)
        {
            if (string.IsNullOrWhiteSpace(field)) return null;
            Scan scan = Take();
            var candidates = scan.entries.Where(e => e.kind == Kind.Input && e.control.IsInteractable()
                && RaycastsAllowed(e.transform) && !Covered(scan, e, true)).ToList();
            Entry byName = Best(candidates, field, e => new[] { e.label });
            if (byName != null) return (TMP_InputField)byName.control;
            Entry byPlaceholder = Best(candidates, field, e => new[] { Placeholder((TMP_InputField)e.control) });
            return byPlaceholder != null ? (TMP_InputField)byPlaceholder.control : null;
        }

        private static string Placeholder(TMP_InputField input) =>
            input.placeholder is TMP_Text text ? text.DisplayedText() : input.placeholder is Text legacy ? legacy.text ?? string.Empty : string.Empty;

        // ---- acting ----

        private static void Focus(TMP_InputField input)
        {
            EventSystem events = EventSystem.current;
            if (events != null) events.SetSelectedGameObject(input.gameObject);
            input.ActivateInputField();
        }

        private static void Press(Selectable control)
        {
            GameObject target = control.gameObject;
            var data = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                pointerId = -1,
                position = Centre(control.transform as RectTransform),
                clickCount = 1,
                clickTime = Time.unscaledTime,
                eligibleForClick = true,
            };
            data.pressPosition = data.position;
            if (s_Hovered != null && s_Hovered != target) ExecuteEvents.Execute(s_Hovered, data, ExecuteEvents.pointerExitHandler);
            if (s_Hovered != target)
            {
                data.pointerEnter = target;
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
                s_Hovered = target;
            }
            data.pointerPress = target;
            data.rawPointerPress = target;
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            if (target == null) return;
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            if (target != null && target.activeInHierarchy) ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
        }

        // ---- touch ----

        /// <summary>
        /// Drags a finger from the centre of the active object named <paramref name="name"/> (on a screen canvas; equal
        /// first, else containing, ignoring case) by <paramref name="delta"/> screen pixels over <paramref name="frames"/>
        /// frames, running a frame through <paramref name="step"/> after each move; the events go to what a raycast finds
        /// under the finger. False when no such object is on screen.
        /// </summary>
        public static bool Drag(string name, Vector2 delta, int frames, Action step)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            RectTransform start = Best(ScreenCanvases().SelectMany(c => c.GetComponentsInChildren<RectTransform>()).ToList(), name, r => new[] { r.name });
            if (start == null) return false;
            var touch = new Touch(Centre(start));
            frames = Math.Max(1, frames);
            for (int i = 0; i < frames; i++)
            {
                touch.Move(new Vector2(delta.x / frames, delta.y / frames));
                step();
            }
            touch.Up();
            return true;
        }

        /// <summary>Taps a screen point: a finger down for one frame (run through <paramref name="step"/>) and up again
        /// on what a raycast finds there. False when nothing there takes raycasts.</summary>
        public static bool Tap(Vector2 point, Action step)
        {
            var touch = new Touch(point);
            if (touch.hit == null) return false;
            step();
            touch.Up();
            return true;
        }

        /// <summary>One finger, in the order the Input System's UI module sends its events.</summary>
        private sealed class Touch
        {
            private const float DragThreshold = 10f;
            private readonly PointerEventData data;
            private readonly GameObject drag;
            public readonly GameObject hit;

            public Touch(Vector2 point)
            {
                RaycastResult result = Raycast(point);
                hit = result.gameObject;
                data = new PointerEventData(EventSystem.current)
                {
                    button = PointerEventData.InputButton.Left, pointerId = 0, position = point, pressPosition = point,
                    clickCount = 1, clickTime = Time.unscaledTime, eligibleForClick = true, useDragThreshold = true,
                    pointerCurrentRaycast = result, pointerPressRaycast = result,
                };
                GameObject press = Handler<IPointerDownHandler>(hit);
                if (press != null) ExecuteEvents.Execute(press, data, ExecuteEvents.pointerDownHandler);
                data.pointerPress = press ?? Handler<IPointerClickHandler>(hit);
                data.rawPointerPress = hit;
                drag = Handler<IDragHandler>(hit);
                ExecuteEvents.Execute<IInitializePotentialDragHandler>(drag, data, (h, d) => h.OnInitializePotentialDrag((PointerEventData)d));
            }

            public void Move(Vector2 delta)
            {
                data.position = new Vector2(data.position.x + delta.x, data.position.y + delta.y);
                data.delta = delta;
                if (drag == null) return;
                if (!data.dragging && (data.position - data.pressPosition).magnitude >= DragThreshold)
                {
                    ExecuteEvents.Execute<IBeginDragHandler>(drag, data, (h, d) => h.OnBeginDrag((PointerEventData)d));
                    data.dragging = true;
                    if (data.pointerPress != drag)
                    {
                        ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                        data.eligibleForClick = false;
                        data.pointerPress = null;
                    }
                }
                if (data.dragging) ExecuteEvents.Execute<IDragHandler>(drag, data, (h, d) => h.OnDrag((PointerEventData)d));
            }

            public void Up()
            {
                data.delta = Vector2.zero;
                GameObject over = Raycast(data.position).gameObject;
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                if (data.eligibleForClick && data.pointerPress != null && data.pointerPress == Handler<IPointerClickHandler>(over))
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                if (data.dragging) ExecuteEvents.Execute<IEndDragHandler>(drag, data, (h, d) => h.OnEndDrag((PointerEventData)d));
                data.dragging = false;
                data.pointerPress = null;
            }
        }

        /// <summary>The topmost raycast-target graphic under a screen point: screen canvases with a GraphicRaycaster,
        /// highest sortingOrder first, later in the hierarchy first; a RectMask2D clips its children.</summary>
        private static RaycastResult Raycast(Vector2 point)
        {
            foreach (Canvas canvas in ScreenCanvases().Reverse().OrderByDescending(c => c.sortingOrder))
            {
                GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled) continue;
                foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>().Reverse())
                    if (graphic.isActiveAndEnabled && graphic.raycastTarget && RaycastsAllowed(graphic.transform)
                        && Inside(graphic.rectTransform, point) && !Clipped(graphic.transform, point))
                        return new RaycastResult { gameObject = graphic.gameObject, module = raycaster };
            }
            return default;
        }

        private static IEnumerable<Canvas> ScreenCanvases() =>
            Canvas.All.Where(c => c.isActiveAndEnabled && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace);

        private static bool Inside(RectTransform rect, Vector2 point)
        {
            if (rect == null) return false;
            Rect r = WorldRect(rect);
            return point.x >= r.xMin && point.x <= r.xMax && point.y >= r.yMin && point.y <= r.yMax;
        }

        private static bool Clipped(Transform t, Vector2 point)
        {
            for (Transform up = t.parent; up != null; up = up.parent)
            {
                RectMask2D mask = up.GetComponent<RectMask2D>();
                if (mask != null && mask.isActiveAndEnabled && !Inside(up as RectTransform, point)) return true;
            }
            return false;
        }

        /// <summary>The object that handles T: the nearest one up from <paramref name="go"/> with an active handler.</summary>
        private static GameObject Handler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.GetComponents<Component>().Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)))
                    return t.gameObject;
            return null;
        }

        private static Vector2 Centre(RectTransform rect)
        {
            if (rect == null) return Vector2.zero;
            Rect r = WorldRect(rect);
            return new Vector2(r.center.x, r.center.y);
        }
    }
}
