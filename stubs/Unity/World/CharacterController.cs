// Stand-in for the Unity engine: CharacterController (an upright capsule moved by Move: slides along walls,
// climbs steps and walkable slopes, stays on floors, decks and ramps) and CollisionFlags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        CollidedSides = 1,
        Above = 2,
        CollidedAbove = 2,
        Below = 4,
        CollidedBelow = 4
    }

    public class CharacterController : Collider
    {
        Vector3 m_Center;
        float m_Height = 2f;
        float m_Radius = 0.5f;
        float m_SkinWidth = 0.08f;
        float m_StepOffset = 0.3f;
        float m_SlopeLimit = 45f;
        float m_MinMoveDistance = 0.001f;
        bool m_Grounded;
        Vector3 m_P0, m_P1;

        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }
        public float height { get => m_Height; set { m_Height = value; Invalidate(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Invalidate(); } }
        public float skinWidth { get => m_SkinWidth; set => m_SkinWidth = value; }
        public float stepOffset { get => m_StepOffset; set => m_StepOffset = value; }
        public float slopeLimit { get => m_SlopeLimit; set => m_SlopeLimit = value; }
        public float minMoveDistance { get => m_MinMoveDistance; set => m_MinMoveDistance = value; }

        /// <summary>Whether the last Move ended standing on something.</summary>
        public bool isGrounded => m_Grounded;

        float Half => Math.Max(m_Height * 0.5f, m_Radius);

        internal override Bounds ComputeShape()
        {
            Vector3 c = m_LocalToWorld.MultiplyPoint3x4(Vector3.zero) + m_Center;
            float segment = Half - m_Radius;
            m_P0 = c - Vector3.up * segment;
            m_P1 = c + Vector3.up * segment;
            return new Bounds(c, new Vector3(2f * m_Radius, 2f * Half, 2f * m_Radius));
        }

        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit, out bool overlapping) =>
            SweepCapsule(m_P0, m_P1, m_Radius, origin, dir, radius, maxDistance, out hit, out overlapping);

        static readonly List<Collider> s_Near = new List<Collider>();

        /// <summary>
        /// Moves by <paramref name="motion"/> in three passes: up (stopped by ceilings), sideways (the capsule is
        /// swept and slides along what it meets above stepOffset), then down onto the highest walkable ground under
        /// the feet within stepOffset above and the fall (plus stepOffset when walking while grounded, so ramps
        /// and steps are followed down). Stops skinWidth short of surfaces, like Unity's controller.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive || motion.sqrMagnitude < m_MinMoveDistance * m_MinMoveDistance) return CollisionFlags.None;
            float skin = Math.Max(m_SkinWidth, 0.001f);
            float half = Half;
            float step = Math.Max(m_StepOffset, 0f);
            Vector3 start = transform.position;
            Vector3 position = start;
            Vector3 side = new Vector3(motion.x, 0f, motion.z);
            bool moveSide = side.sqrMagnitude > 1e-12f;
            var flags = CollisionFlags.None;

            // Everything the capsule could meet during this move.
            var reach = new Bounds(start + m_Center, new Vector3(2f * m_Radius, 2f * half, 2f * m_Radius));
            reach.Encapsulate(new Bounds(start + m_Center + motion, reach.size));
            reach.Expand(2f * (skin + step + m_Radius));
            s_Near.Clear();
            foreach (var c in s_All)
            {
                if (ReferenceEquals(c, this) || c.isTrigger || !c.IsLive) continue;
                c.Refresh();
                if (Geometry.BoxesOverlap(c.m_Bounds, reach)) s_Near.Add(c);
            }

            if (motion.y > 0f)
            {
                float rise = motion.y;
                Vector3 top = position + m_Center + Vector3.up * (half - m_Radius);
                if (Physics.Closest(s_Near, top, Vector3.up, m_Radius, rise + skin, out var ceiling))
                {
                    rise = Math.Max(0f, ceiling.m_Distance - skin);
                    flags |= CollisionFlags.Above;
                }
                position.y += rise;
            }

            Vector3 beforeSide = position;
            if (moveSide) position = Slide(position, side, half, skin, step, ref flags);

            if (motion.y <= 0f)
            {
                float fall = -motion.y;
                float feet = position.y + m_Center.y - half;
                float startFeet = start.y + m_Center.y - half;
                float below = fall + (m_Grounded && moveSide ? step : 0f);
                // Resting ground is skinWidth under the feet; another skinWidth of reach keeps it found.
                if (FindGround(position, feet, step, below + 2f * skin, out float ground, out bool walkable))
                {
                    if (moveSide && !walkable && ground + skin > startFeet + 1e-4f)
                    {
                        // Too steep to climb: the sideways part is given up.
                        position = beforeSide;
                        flags |= CollisionFlags.Sides;
                        if (!FindGround(position, feet, step, fall + 2f * skin, out ground, out _))
                        {
                            position.y -= fall;
                            ground = float.NaN;
                        }
                    }
                    if (!float.IsNaN(ground))
                    {
                        position.y += ground + skin - feet;
                        flags |= CollisionFlags.Below;
                    }
                }
                else position.y -= fall;
            }

            transform.position = position;
            m_Grounded = (flags & CollisionFlags.Below) != 0;
            Invalidate();
            s_Near.Clear();
            return flags;
        }

        Vector3 Slide(Vector3 position, Vector3 motion, float half, float skin, float step, ref CollisionFlags flags)
        {
            for (int i = 0; i < 4 && motion.sqrMagnitude > 1e-12f; i++)
            {
                float distance = motion.magnitude;
                Vector3 dir = motion / distance;
                if (!SweepBody(position, dir, distance + skin, half, step, out var hit))
                {
                    position += motion;
                    break;
                }
                float travel = Math.Max(0f, hit.m_Distance - skin);
                position += dir * travel;
                flags |= CollisionFlags.Sides;
                Vector3 normal = new Vector3(hit.m_Normal.x, 0f, hit.m_Normal.z);
                if (normal.sqrMagnitude < 1e-8f) break;
                normal.Normalize();
                Vector3 rest = dir * (distance - travel);
                motion = rest - normal * Vector3.Dot(rest, normal);
            }
            return position;
        }

        /// <summary>
        /// Sweeps the capsule as a stack of spheres. Contacts lower than stepOffset above the feet are steps or
        /// slopes left to the ground pass, so they do not block.
        /// </summary>
        bool SweepBody(Vector3 position, Vector3 dir, float distance, float half, float step, out RaycastHit best)
        {
            best = default;
            bool found = false;
            Vector3 c = position + m_Center;
            float feet = c.y - half;
            float top = c.y + half - m_Radius;
            float spacing = Math.Max(m_Radius * 0.5f, 0.01f);
            for (float y = feet + m_Radius; ; y = Math.Min(y + spacing, top))
            {
                if (Physics.Closest(s_Near, new Vector3(c.x, y, c.z), dir, m_Radius, found ? best.m_Distance : distance, out var hit, feet + step)
                    && (!found || hit.m_Distance < best.m_Distance))
                {
                    best = hit;
                    found = true;
                }
                if (y >= top) break;
            }
            return found;
        }

        /// <summary>
        /// Casts rays down over the footprint, from stepOffset above the feet to <paramref name="depth"/> below them.
        /// Each hit gives the height the feet would rest at if the capsule's bottom sphere touched it; ground is the
        /// highest of these among walkable hits (or among all hits when none is walkable).
        /// </summary>
        bool FindGround(Vector3 position, float feet, float step, float depth, out float ground, out bool walkable)
        {
            float limit = Mathf.Cos(Mathf.Clamp(m_SlopeLimit, 0f, 90f) * Mathf.Deg2Rad) - 1e-3f;
            float bestWalk = float.NegativeInfinity, bestAny = float.NegativeInfinity;
            float ring = m_Radius * 0.7f;
            // Drop of the sphere's surface at the ring's distance from its lowest point.
            float sag = m_Radius - (float)Math.Sqrt(Math.Max(m_Radius * m_Radius - ring * ring, 0f));
            Vector3 c = position + m_Center;
            for (int i = -1; i < 8; i++)
            {
                Vector3 origin = new Vector3(c.x, feet + step, c.z);
                if (i >= 0)
                {
                    float a = i * Mathf.PI / 4f;
                    origin.x += Mathf.Cos(a) * ring;
                    origin.z += Mathf.Sin(a) * ring;
                }
                if (!Physics.Closest(s_Near, origin, Vector3.down, 0f, step + depth, out var hit)) continue;
                float y = hit.m_Point.y - (i >= 0 ? sag : 0f);
                if (y > bestAny) bestAny = y;
                if (hit.m_Normal.y >= limit && y > bestWalk) bestWalk = y;
            }
            walkable = !float.IsNegativeInfinity(bestWalk);
            ground = walkable ? bestWalk : bestAny;
            return !float.IsNegativeInfinity(ground);
        }
    }
}
