/*
 * Hides static architectural renderers lying wholly beneath a level solid deck while the main
 * camera is above that deck; shadow casters keep their shadows. Configure groups eligible
 * renderers into cells; while enabled, the pipeline's per-camera callbacks drive ApplyForCamera,
 * which tests each cell against the usable decks with IsCovered and hides or restores it. Cells
 * keep the original values they changed, and Restore writes them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace MurderMystery.Core
{
    public sealed class DeckSurfaceVisibility : MonoBehaviour
    {
        sealed class Cell
        {
            public Bounds bounds;
            public bool hidden;
            public readonly List<MeshRenderer> renderers = new List<MeshRenderer>();
            /// <summary>
            /// One entry per renderer actually altered: the renderer, its original shadow mode and
            /// its original forceRenderingOff, written back and cleared by RestoreCell.
            /// </summary>
            public readonly List<(MeshRenderer, ShadowCastingMode, bool)> changed =
                new List<(MeshRenderer, ShadowCastingMode, bool)>();
        }

        readonly List<Cell> _cells = new List<Cell>();
        readonly Stack<Camera> _cameras = new Stack<Camera>();
        BoxCollider[] _decks = Array.Empty<BoxCollider>();
        readonly List<Bounds> _activeDecks = new List<Bounds>();

        public int LastHiddenRendererCount { get; private set; }
        public int RegisteredRendererCount { get; private set; }

        /// <summary>
        /// Anything hidden under the old cells is restored first, since clearing _cells would drop
        /// the records needed to undo it.
        /// </summary>
        public void Configure(BoxCollider[] solidDecks, MeshRenderer[] surfaces)
        {
            Restore();
            _cells.Clear();
            RegisteredRendererCount = 0;
            _decks = solidDecks;
            var index = new Dictionary<Vector3Int, Cell>();
            foreach (var surface in surfaces)
            {
                // A renderer is registered only if it is enabled and part of a static batch, its
                // top is below 12.1, and its shadow mode is plain On or Off. Those are the only
                // two modes ApplyForCamera can hide and restore.
                if (surface == null || !surface.enabled || !IsStaticSurface(surface)
                    || surface.bounds.max.y >= 12.1f
                    || (surface.shadowCastingMode != ShadowCastingMode.On
                        && surface.shadowCastingMode != ShadowCastingMode.Off))
                    continue;
                Bounds bounds = surface.bounds;
                if (bounds.size.x > 100f || bounds.size.z > 150f)
                    continue;
                Cell cell;
                // A renderer over 12 on any axis gets its own cell, so its size does not enlarge a
                // shared cell's box and stop smaller neighbours from counting as covered.
                if (bounds.size.x > 12f || bounds.size.y > 12f || bounds.size.z > 12f)
                {
                    cell = new Cell { bounds = bounds };
                    _cells.Add(cell);
                }
                else
                {
                    Vector3 c = bounds.center;
                    // Smaller renderers are bucketed by centre into 6 by 4 by 6 blocks: centre (7,
                    // 2, -1) gives key (1, 0, -1), and one cell's box grows to enclose every
                    // renderer there.
                    Vector3Int key = new Vector3Int(Mathf.FloorToInt(c.x / 6f),
                        Mathf.FloorToInt(c.y / 4f), Mathf.FloorToInt(c.z / 6f));
                    if (!index.TryGetValue(key, out cell))
                    {
                        cell = new Cell { bounds = bounds };
                        index.Add(key, cell);
                        _cells.Add(cell);
                    }
                    else cell.bounds.Encapsulate(bounds);
                }
                cell.renderers.Add(surface);
                RegisteredRendererCount++;
            }
        }

        static bool IsStaticSurface(MeshRenderer renderer)
        {
            // Only the immutable architectural pass is eligible. Do not use
            // gameObject.isStatic: the environment module intentionally marks
            // later vignettes static for ship batching, so that flag also
            // describes moved props and removable characters.
            return renderer.isPartOfStaticBatch;
        }

        void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += BeginCamera;
            RenderPipelineManager.endCameraRendering += EndCamera;
        }

        void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= BeginCamera;
            RenderPipelineManager.endCameraRendering -= EndCamera;
            Restore();
            _cameras.Clear();
        }

        void BeginCamera(ScriptableRenderContext context, Camera camera)
        {
            _cameras.Push(camera);
            // Only the main camera hides surfaces; any other camera restores
            // them while it renders.
            ApplyForCamera(camera == Camera.main ? camera : null);
        }

        void EndCamera(ScriptableRenderContext context, Camera camera)
        {
            // Ends that do not pair with the latest begin leave the stack untrustworthy, so
            // everything is restored and tracking starts over.
            if (_cameras.Count == 0 || _cameras.Peek() != camera)
            {
                Restore();
                _cameras.Clear();
                return;
            }
            _cameras.Pop();
            // When an inner camera finishes, the outer camera's state is reapplied; once the stack
            // empties, the last state stays until the next begin.
            if (_cameras.Count > 0)
                ApplyForCamera(_cameras.Peek() == Camera.main
                    ? _cameras.Peek() : null);
        }

        public void ApplyForCamera(Camera camera)
        {
            LastHiddenRendererCount = 0;
            if (camera == null)
            {
                Restore();
                return;
            }
            Vector3 eye = camera.transform.position;
            // An eye at or below about 14.1 plus the near clip distance restores everything
            // instead of testing decks.
            if (eye.y <= 14.1f + camera.nearClipPlane + 0.05f)
            {
                Restore();
                return;
            }
            _activeDecks.Clear();
            foreach (BoxCollider deck in _decks)
            {
                if (deck == null || !deck.enabled || !deck.gameObject.activeInHierarchy
                    || Quaternion.Angle(deck.transform.rotation, Quaternion.identity) > 0.01f)
                    continue;
                Renderer r = deck.GetComponent<Renderer>();
                if (r != null && r.enabled) _activeDecks.Add(deck.bounds);
            }
            foreach (var cell in _cells)
            {
                bool covered = false;
                foreach (Bounds deck in _activeDecks)
                    if (IsCovered(eye, camera.nearClipPlane, cell.bounds, deck))
                    {
                        covered = true; break;
                    }
                if (!covered)
                {
                    RestoreCell(cell);
                    continue;
                }
                // Already-hidden cells keep their records and only add to the count, so the saved
                // originals are never overwritten by hidden values.
                if (cell.hidden)
                {
                    LastHiddenRendererCount += cell.changed.Count;
                    continue;
                }
                cell.hidden = true;
                foreach (MeshRenderer r in cell.renderers)
                {
                    if (r == null || !r.enabled || !r.gameObject.activeInHierarchy
                        || !IsStaticSurface(r)) continue;
                    ShadowCastingMode original = r.shadowCastingMode;
                    if (original != ShadowCastingMode.On
                        && original != ShadowCastingMode.Off) continue;
                    cell.changed.Add((r, original, r.forceRenderingOff));
                    // A shadow-casting surface becomes ShadowsOnly, vanishing from view while
                    // still casting; a non-casting one is forced off.
                    if (original == ShadowCastingMode.On)
                        r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                    else r.forceRenderingOff = true;
                    LastHiddenRendererCount++;
                }
            }
        }

        public void Restore()
        {
            foreach (var cell in _cells) RestoreCell(cell);
        }

        static void RestoreCell(Cell cell)
        {
            if (!cell.hidden) return;
            foreach (var change in cell.changed)
                if (change.Item1 != null)
                {
                    change.Item1.shadowCastingMode = change.Item2;
                    change.Item1.forceRenderingOff = change.Item3;
                }
            cell.changed.Clear();
            cell.hidden = false;
        }

        /// <summary>
        /// True when all eight corners of target, projected from eye onto solid's top plane, land
        /// inside its x-z footprint inset by 0.03, so the box hides behind that deck.
        /// </summary>
        public static bool IsCovered(Vector3 eye, float nearClip, Bounds target, Bounds solid)
        {
            // Only geometry below the solid, seen from an eye above it, can be
            // covered; any other configuration returns false and restores.
            if (eye.y <= solid.max.y + nearClip + 0.05f ||
                target.max.y >= solid.min.y - 0.02f) return false;
            Vector3 min = target.min, max = target.max;
            float planeY = solid.max.y;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = new Vector3((i & 1) == 0 ? min.x : max.x,
                    (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                // The corner is below the plane and the eye above it, so t lies between 0 and 1:
                // eye (0, 20, 0), top 14 and corner (5, 10, 0) give t = 0.6 and a hit at x = 3.
                float t = (eye.y - planeY) / (eye.y - p.y);
                Vector3 hit = eye + (p - eye) * t;
                if (hit.x <= solid.min.x + 0.03f || hit.x >= solid.max.x - 0.03f ||
                    hit.z <= solid.min.z + 0.03f || hit.z >= solid.max.z - 0.03f)
                    return false;
            }
            return true;
        }

    }
}
