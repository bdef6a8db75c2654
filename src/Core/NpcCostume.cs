/*
 * Picks a uniform from the role's wording and builds it as coloured ellipsoid pieces on a figure
 * that MascotWardrobe.Build has already dressed. Apply first destroys the pieces of the previous
 * call, then returns with nothing built when the role has no uniform or the visual carries no
 * MascotGarmentRig. Otherwise it finds bones by name, falling back to the visual, and adds a
 * jacket or coat, then each side's sleeve, hand and trouser, then the role's head or shirt detail.
 * Each piece is created by Add and recorded in _pieces so that the next Apply can remove it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// Work clothes for cast members whose role has a uniform. A uniform figure has its body
    /// emptied by MascotGarmentRig.ApplyUniformCore, so the costume supplies the whole outfit:
    /// jacket, sleeves, hands and trousers, plus the role's own detail (chef's toque, officer's
    /// cap and cuff rings, a white shirt front for service staff).
    /// </summary>
    public sealed class NpcCostume : MonoBehaviour
    {
        /// <summary>
        /// Own is the only value for which UsesUniform returns false.
        /// </summary>
        public enum Costume { Own, Chef, Officer, Crew, Service, Medical }

        static readonly Color Skin = new(0.92f, 0.74f, 0.6f), White = new(.93f, .92f, .88f), Gold = new(.78f, .6f, .24f);
        /// <summary>
        /// The pieces built by the last Apply; this component destroys them on the next Apply.
        /// </summary>
        readonly List<Transform> _pieces = new();

        /// <summary>The costume for a role by its wording; roles without a uniform wear their own clothes.</summary>
        public static Costume Resolve(string role)
        {
            // A null role becomes empty and resolves to Own; matching is a lower-case substring
            // test.
            string r = (role ?? "").ToLowerInvariant();
            // The first matching test wins, so the order matters: "engine officer" becomes
            // Officer, because "officer" is tested before "engine".
            if (r.Contains("chef") || r.Contains("cook")) return Costume.Chef;
            if (r.Contains("captain") || r.Contains("officer")) return Costume.Officer;
            if (r.Contains("deckhand") || r.Contains("engine") || r.Contains("crew") || r.Contains("oiler") || r.Contains("mechanic")) return Costume.Crew;
            if (r.Contains("doctor") || r.Contains("nurse") || r.Contains("medic")) return Costume.Medical;
            if (r.Contains("butler") || r.Contains("maid") || r.Contains("bartender") || r.Contains("steward") || r.Contains("waiter")
                || r.Contains("laundr") || r.Contains("porter") || r.Contains("conductor")) return Costume.Service;
            return Costume.Own;
        }

        public static bool UsesUniform(Costume costume) => costume != Costume.Own;

        /// <summary>
        /// Replaces the previous costume. Pieces are fitted through the figure's MascotGarmentRig,
        /// which MascotWardrobe.Build has already placed on the visual.
        /// </summary>
        public void Apply(Transform visual, string role, int layer)
        {
            foreach (var piece in _pieces)
            {
                if (piece == null) continue;
                // Destroy in play mode only takes effect later in the frame, so the piece is
                // hidden now to keep old and new pieces from showing together.
                piece.gameObject.SetActive(false);
                if (Application.isPlaying) Destroy(piece.gameObject); else DestroyImmediate(piece.gameObject);
            }
            // The list is cleared even when some entries were already destroyed (null).
            _pieces.Clear();
            var costume = Resolve(role);
            var rig = visual != null ? visual.GetComponent<MascotGarmentRig>() : null;
            // The old pieces are already gone here, so a role without a uniform, or a visual
            // without a rig, leaves the figure with no costume pieces.
            if (!UsesUniform(costume) || rig == null) return;

            Color jacket, trousers;
            switch (costume)
            {
                case Costume.Chef: jacket = White; trousers = new Color(.22f, .22f, .24f); break;
                case Costume.Officer: jacket = new Color(.08f, .11f, .2f); trousers = jacket; break;
                case Costume.Crew: jacket = new Color(.2f, .3f, .45f); trousers = jacket; break;
                case Costume.Medical: jacket = White; trousers = new Color(.3f, .33f, .38f); break;
                // Only Service reaches the default, because Own returned above.
                default: jacket = new Color(.07f, .07f, .08f); trousers = jacket; break;
            }
            // FindBone searches every descendant for each name in turn, so Spine2 is preferred
            // over Spine1 and Spine1 over Spine.
            var torso = MascotWardrobe.FindBone(visual, "Spine2", "Spine1", "Spine") ?? visual;
            var head = MascotWardrobe.FindBone(visual, "Head") ?? visual;
            var hips = MascotWardrobe.FindBone(visual, "Hips") ?? visual;
            // A medical coat is longer and falls over the hips.
            if (costume == Costume.Medical) Add(rig, visual, "UniformCoat", "uniform-coat", new Vector3(0, -.2f, 0), new Vector3(.35f, .48f, .27f), jacket, torso, layer);
            else Add(rig, visual, "UniformJacket", "uniform-jacket", new Vector3(0, -.06f, 0), new Vector3(.335f, .34f, .255f), jacket, torso, layer);
            // side is -1 for the left and +1 for the right and mirrors the x offsets; for example,
            // the sleeve centre lands at x -0.39 or +0.39.
            for (int side = -1; side <= 1; side += 2)
            {
                // The second name is an alternative bone name. A missing arm falls back to the
                // torso, and a missing leg falls back to the hips.
                var arm = MascotWardrobe.FindBone(visual, side < 0 ? "LeftArm" : "RightArm", side < 0 ? "ArmPivot_L" : "ArmPivot_R") ?? torso;
                var leg = MascotWardrobe.FindBone(visual, side < 0 ? "LeftUpLeg" : "RightUpLeg", side < 0 ? "LegPivot_L" : "LegPivot_R") ?? hips;
                // The side is part of the mesh key, because the two sides' ellipsoids have
                // different centres and each needs its own cached mesh.
                Add(rig, visual, "UniformSleeve" + side, "uniform-sleeve" + side, new Vector3(side * .39f, -.07f, 0), new Vector3(.125f, .25f, .13f), jacket, arm, layer);
                Add(rig, visual, "UniformHand" + side, "uniform-hand" + side, new Vector3(side * .42f, -.4f, .01f), new Vector3(.085f, .1f, .085f), Skin, arm, layer);
                Add(rig, visual, "UniformTrouser" + side, "uniform-trouser" + side, new Vector3(side * .17f, -.56f, 0), new Vector3(.145f, .3f, .15f), trousers, leg, layer);
                if (costume == Costume.Officer)
                    Add(rig, visual, "CuffRing" + side, "uniform-cuff" + side, new Vector3(side * .41f, -.28f, 0), new Vector3(.13f, .03f, .135f), Gold, arm, layer);
            }
            switch (costume)
            {
                case Costume.Chef:
                    Add(rig, visual, "ChefToqueBand", "toque-band", new Vector3(0, .88f, 0), new Vector3(.4f, .06f, .38f), White, head, layer);
                    Add(rig, visual, "ChefToque", "toque", new Vector3(0, 1.05f, 0), new Vector3(.36f, .2f, .34f), White, head, layer);
                    break;
                case Costume.Officer:
                    Add(rig, visual, "OfficerCap", "officer-cap", new Vector3(0, .92f, 0), new Vector3(.42f, .09f, .4f), White, head, layer);
                    Add(rig, visual, "OfficerCapBand", "officer-cap-band", new Vector3(0, .87f, 0), new Vector3(.36f, .05f, .34f), jacket, head, layer);
                    Add(rig, visual, "OfficerCapBadge", "officer-cap-badge", new Vector3(0, .88f, .34f), new Vector3(.05f, .04f, .02f), Gold, head, layer);
                    break;
                case Costume.Service:
                    Add(rig, visual, "ShirtFront", "service-shirt-front", new Vector3(0, .05f, .235f), new Vector3(.11f, .16f, .04f), White, torso, layer);
                    break;
            }
        }

        void Add(MascotGarmentRig rig, Transform visual, string name, string mesh, Vector3 center, Vector3 radii, Color color, Transform bone, int layer)
        {
            // Ellipsoid caches by key alone, so the centre and radii given the first time a key is
            // built are reused by every figure afterwards.
            var piece = MascotWardrobe.Part(visual, name, MascotWardrobe.Ellipsoid(mesh, center, radii), color, layer);
            rig.AttachToRest(piece, bone);
            _pieces.Add(piece);
        }
    }
}
