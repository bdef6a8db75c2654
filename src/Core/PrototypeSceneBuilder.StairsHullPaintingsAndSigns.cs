/*
 * Lays out part of a yacht scene as static geometry: crew-deck furniture, three staircases between
 * decks, the outer hull shell with a waterline stripe, ocean slabs around the hull, deck lighting,
 * framed paintings, two-sided brass signs, and the NPC cast. Most pieces are made through the
 * class's Box, PtLight, Bulb, Detail, Mat and Ramp helpers, while the builders here that create
 * their own GameObjects parent them under _root. Each stair run pairs 22 treads that have no
 * colliders with one walkable ramp, and flanks it with solid guard meshes. Positions are
 * hard-coded world coordinates: y near 0 is the main deck, 7 the upper deck and -7 the lower deck,
 * mixed with the shared constants BEAM, SUN, SS_X, DN_X, SS_AFT, SS_FWD and WALL_H.
 */
using System;
using MurderMystery.UI;
using TMPro;
using UnityEngine;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Furnishes the lower deck, whose floor sits near y = -7, with three areas: the crew mess,
        /// the bunk room and the laundry, each with its own point light.
        /// </summary>
        void BuildCrewQuarters()
        {
            Box("Mess_Table", V(-9, -6.28f, 28), V(4, 0.08f, 1.2f), wood);
            Box("Mess_TL1", V(-10.5f, -6.64f, 28), V(0.1f, 0.66f, 0.1f), wood);
            Box("Mess_TL2", V(-7.5f, -6.64f, 28), V(0.1f, 0.66f, 0.1f), wood);
            // Mess chairs pair up along the table at z = 26.5, 28 and 29.5. The left row is turned
            // 90 degrees and the right row -90, so both rows face the table at x = -9.
            for (int i = 0; i < 3; i++)
            {
                float z = 26.5f + i * 1.5f;
                Chair($"Mess_CL{i}", V(-11.5f, -7, z), 90f); Chair($"Mess_CR{i}", V(-6.5f, -7, z), -90f);
            }
            Box("Mess_Counter", V(-15.2f, -6.55f, 27), V(1.5f, 0.9f, 6), hull);
            Box("Mess_CounterTop", V(-15.2f, -6.08f, 27), V(1.6f, 0.04f, 6.1f), marble);
            PtLight("Mess_Light", V(-9.5f, -2.8f, 28), 0.06f, new Color(1, .9f, .75f), 1.2f, 8);

            // Both dividers share x, height and thickness, and differ only in z. One stands at
            // BEAM and the other at 26, bounding the crew-quarters block along z.
            Box("Land_Div", V(9.5f, -4.75f, BEAM), V(DN_X, LD_H, 0.15f), hull);
            Box("CQ_Div", V(9.5f, -4.75f, 26), V(DN_X, LD_H, 0.15f), hull);
            // Two bunk stacks sit at z = 19 and z = 23. Each has a lower and an upper berth 0.8
            // apart in height, plus one post at the inboard edge.
            for (int i = 0; i < 2; i++)
            {
                float z = 19f + i * 4f;
                Box($"Bunk_Lo_{i}", V(14.4f, -6.65f, z), V(3, 0.25f, 2), couch);
                Box($"Bunk_Hi_{i}", V(14.4f, -5.85f, z), V(3, 0.25f, 2), couch);
                Box($"Bunk_Post_{i}", V(12.95f, -6.25f, z), V(0.1f, 1.5f, 2), darkWood);
            }
            Box("CQ_Table", V(6, -6.4f, 21), V(1, 0.06f, 1), wood);
            Box("CQ_TableL", V(6, -6.7f, 21), V(0.1f, 0.55f, 0.1f), wood);
            PtLight("CQ_Light", V(9.5f, -2.8f, 21), 0.06f, new Color(1, .9f, .75f), 1.2f, 8);

            for (int i = 0; i < 3; i++)
                Box($"Washer_{i}", V(15.3f, -6.5f, 28 + i * 1.5f), V(1.2f, 1, 1.2f), chrome);
            Box("Laundry_Shelf", V(15.3f, -5, 33), V(1.2f, 0.06f, 1.5f), hull);
            Box("Basket1", V(SS_X, -6.7f, 33), V(0.8f, 0.6f, 0.8f), couch);
            Box("Basket2", V(10.5f, -6.7f, 33.5f), V(0.8f, 0.6f, 0.8f), couch);
            PtLight("Laundry_Light", V(SS_X, -2.8f, 30), 0.06f, new Color(.95f, .95f, 1), 1.2f, 8);

        }

        void BuildMainToUpperStairs()
        {
            // Climbs from the main deck (y 0.1) to the upper deck (y 7.1) while moving toward -z.
            // That gives 22 treads of about 0.318 rise and 0.555 run.
            BuildStairRun("US", "US_Ramp", V(-9, 0.1f, 1.1f), V(-9, 7.1f, -11.1f));
            BuildStairwellLining("US", -11, -7, -11, 1, 5f, 7f);
        }
        void BuildUpperToSunStairs()
        {
            // Runs the opposite way along z from the main-to-upper flight, climbing from the upper
            // deck at z = -11.1 to the sun deck at z = 1.1.
            BuildStairRun("SS_US", "SS_US_Ramp", V(9, 7.1f, -11.1f), V(9, 14.1f, 1.1f));
            BuildStairwellLining("SS_US", 7, 11, -11, 1, SS_X, SUN);
        }
        void BuildMainToLowerStairs()
        {
            // Here the ramp's low end is at y -6.9 and z 14.1, so this flight climbs toward -z and
            // lands on the main deck at z 3.9.
            BuildStairRun("DS", "DS_Ramp", V(DN_X, -6.9f, 14.1f), V(DN_X, 0.1f, 3.9f));
            BuildStairwellLining("DS", 10, BEAM, 4, SUN, -2.5f, 0f);

            // Guards around the stairwell opening on the main deck. The two entry pieces along z =
            // 3.92 cover the spans 9.845–11.025 and 14.975–BEAM, leaving a gap between them where
            // the flight's top end at z 3.9 comes in.
            GuardX("DnGuard_W", 9.92f, 4f, SUN, 0.1f);
            GuardX("DnGuard_E", 15.95f, 4f, SUN, 0.1f);
            GuardZ("DnGuard_N", 14.05f, 9.845f, BEAM, 0.1f);
            GuardZ("DnGuard_EntryWest", 3.92f, 9.845f, 11.025f, 0.1f);
            GuardZ("DnGuard_EntryEast", 3.92f, 14.975f, BEAM, 0.1f);
        }

        /// <summary>
        /// Builds one flight from its bottom landing point to its top landing point. Both points
        /// are centers of the 4-unit-wide tread line, and the flight is always split into 22
        /// treads.
        /// </summary>
        void BuildStairRun(string prefix, string rampName, Vector3 bottom, Vector3 top)
        {
            // Rise and run per tread. The run uses the absolute z difference, so flights heading
            // toward -z get positive depths too.
            float rise = (top.y - bottom.y) / 22f; float runW = Mathf.Abs(top.z - bottom.z) / 22f;
            for (int i = 0; i < 22; i++)
            {
                // Samples the slope line at each tread's midpoint, t = (i + 0.5) / 22. For
                // example, tread 0 is centered 1/44 of the way up.
                Vector3 c = Vector3.Lerp(bottom, top, (i + 0.5f) / 22f);
                // Each slab is lowered by half a rise so its top face touches the slope line. Its
                // depth gets 0.01 extra so neighbouring treads overlap and show no seams.
                var slab = Box($"{prefix}_{i}", c - Vector3.up * rise * 0.5f, V(4, rise, runW + 0.01f), darkWood);
                // Tread colliders are turned off, so walking collision comes only from the ramp
                // laid along the same line below.
                slab.GetComponent<Collider>().enabled = false;
            }
            Ramp(rampName, bottom, top, 4f);
            foreach (float side in new[] { -1f, 1f })
            {
                // A side offset of 2.05 puts each guard's center 0.05 outside the 2-unit
                // half-width of the treads.
                Vector3 off = Vector3.right * side * 2.05f;
                BuildStairGuard(prefix + (side < 0 ? "_Guard_West" : "_Guard_East"), bottom + off, top + off);
            }
        }

        /// <summary>
        /// Builds one solid sloped guard wall as a custom box mesh running between two points. Each
        /// end has a 0.15-wide cross-section reaching from 0.5 below to 1.2 above the stair line,
        /// and a chrome rail runs along the top.
        /// </summary>
        void BuildStairGuard(string name, Vector3 bottom, Vector3 top)
        {
            Vector3 center = (bottom + top) * 0.5f;
            var vertices = new Vector3[8];
            for (int end = 0; end < 2; end++)
            {
                // Vertices are stored relative to the midpoint so the object's transform can sit
                // at the center. Vertices 0–3 belong to the bottom end and 4–7 to the top end.
                Vector3 p = (end == 0 ? bottom : top) - center;
                vertices[end * 4] = p + V(-0.075f, -0.5f, 0f);
                vertices[end * 4 + 1] = p + V(0.075f, -0.5f, 0f);
                vertices[end * 4 + 2] = p + V(0.075f, 1.2f, 0f);
                vertices[end * 4 + 3] = p + V(-0.075f, 1.2f, 0f);
            }
            // Twelve triangles close the box: two for each end cap, then the bottom, top and two
            // long sides.
            var triangles = new[]
            {
                0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7,
                0, 1, 5, 0, 5, 4, 3, 7, 6, 3, 6, 2,
                0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5
            };
            // When the flight runs toward -z, the box is mirrored along z and the fixed winding
            // would face inward. Reversing the whole index array flips every triangle, so the
            // faces point outward again.
            if (top.z < bottom.z) System.Array.Reverse(triangles);
            // Each triangle gets its own copies of its three vertices, so RecalculateNormals gives
            // flat face normals instead of smoothing across the box's corners. Overwriting
            // triangles[i] with i is safe because that slot is read just before it is replaced.
            var expanded = new Vector3[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                expanded[i] = vertices[triangles[i]];
                triangles[i] = i;
            }
            Mesh mesh = new Mesh { name = name, vertices = expanded, triangles = triangles };
            mesh.RecalculateNormals(); mesh.RecalculateBounds();

            GameObject root = new GameObject(name);
            root.transform.SetParent(_root, false);
            root.transform.position = center;
            root.isStatic = true;
            root.AddComponent<MeshFilter>().sharedMesh = mesh;
            root.AddComponent<MeshRenderer>().sharedMaterial = hull;
            MeshCollider col = root.AddComponent<MeshCollider>();
            // Convex, so the guard acts as a solid volume that blocks the player along the stair
            // edge.
            col.sharedMesh = mesh; col.convex = true;

            // The rail is raised 1.22 so its 0.04-high bar rests on the guard's top at 1.2. It
            // spans the full distance between the two end points.
            GameObject rail = Box(name + "_Rail", center + Vector3.up * 1.22f,
                V(0.08f, 0.04f, Vector3.Distance(bottom, top)), chrome);
            // LookRotation turns the rail's long local z axis along the slope, whichever way along
            // z the flight runs.
            rail.transform.rotation = Quaternion.LookRotation(top - bottom);
            rail.GetComponent<Collider>().enabled = false;
        }


        /// <summary>
        /// Side plates at x = ±16.35 are 110 long around z = 7, so they span z -48 to 62. The stern
        /// and bow plates close the ends just past that at -48.25 and 62.25. All plates reach from
        /// y -9.5 to 0.
        /// </summary>
        void BuildExteriorHull()
        {
            var h = Mat(new Color(0.95f, 0.95f, 0.92f));
            Box("OH_P", V(-16.35f, -4.75f, 7), V(0.2f, 9.5f, 110), h);
            Box("OH_S", V(16.35f, -4.75f, 7), V(0.2f, 9.5f, 110), h);
            Box("OH_Stern", V(0, -4.75f, -48.25f), V(33, 9.5f, 0.2f), h);
            Box("OH_Bow", V(0, -4.75f, 62.25f), V(33, 9.5f, 0.2f), h);
            var stripe = Mat(new Color(0.1f, 0.15f, 0.3f));
            // The stripe is 0.06 thick at x = ±16.5, just outboard of the side plates' outer faces
            // at ±16.45. It is centered at y -4.5, the ocean surface height.
            Box("WL_P", V(-16.5f, -4.5f, 7), V(0.06f, 0.3f, 110), stripe);
            Box("WL_S", V(16.5f, -4.5f, 7), V(0.06f, 0.3f, 110), stripe);
        }

        /// <summary>
        /// Surrounds the hull with four 0.22-thick water slabs whose tops sit at y -4.5. The slabs
        /// leave an open rectangle where the hull stands.
        /// </summary>
        void BuildYachtOcean()
        {
            var ocean = Mat(new Color(0.04f, 0.18f, 0.35f));
            // If the EveningWater shader cannot be loaded, the ocean keeps the plain dark-blue
            // material made above.
            var water = Resources.Load<Shader>("Presentation/Shaders/EveningWater");
            if (water != null)
            {
                ocean.shader = water;
                ocean.SetColor("_BaseColor", new Color(0.018f, 0.063f, 0.09f));
                ocean.SetColor("_HorizonColor", new Color(0.12f, 0.2f, 0.27f));
                ocean.SetColor("_DistantSkyColor", new Color(0.07f, 0.12f, 0.2f));
            }
            const float width = 333f;
            const float gap = 17f;
            // x = 17 + 166.5 = 183.5, so each side slab spans from ±17 out to ±350 and covers z
            // -350 to 350.
            float x = gap + width * 0.5f;

            Box("Ocean_Port", V(-x, -4.61f, 0f), V(width, .22f, 700f), ocean);
            Box("Ocean_Starboard", V(x, -4.61f, 0f), V(width, .22f, 700f), ocean);

            const float bowPart = 301f;
            const float bowZ = 287f;
            // Stern slab: centered at -350 + 150.5 = -199.5 and 301 long, so it spans z -350 to
            // -49. Bow slab: centered at 63 + 143.5 = 206.5 and 287 long, so it spans 63 to 350.
            // Both are 34 wide and fill x -17 to 17 between the side slabs.
            Box("Ocean_Stern", V(0f, -4.61f, -350f + bowPart * .5f), V(34f, .22f, bowPart), ocean);
            Box("Ocean_Bow", V(0f, -4.61f, 63f + bowZ * .5f), V(34f, .22f, bowZ), ocean);
        }

        void BuildInteriorLighting()
        {
            // Twelve sconce bulbs per side, from z = -36 to z = 52 in 8-unit steps.
            for (int i = 0; i < 12; i++)
            {
                float z = -36 + i * 8f;
                Bulb($"Sc_P_{i}", V(-15.5f, 3f, z), 0.04f, new Color(1, .9f, .75f));
                Bulb($"Sc_S_{i}", V(15.5f, 3f, z), 0.04f, new Color(1, .9f, .75f));
            }
            var warm = new Color(1, .92f, .78f);
            // Ceiling lights sit at y 4.4 on the main deck and at y 11.4 on the upper deck.
            PtLight("Salon_L1", V(0, 4.4f, 5), .06f, warm, 2.2f, SUN);
            PtLight("Salon_L2", V(0, 4.4f, 15), .06f, warm, 2.2f, SUN);
            PtLight("Dining_L", V(0, 4.4f, 27.5f), .06f, warm, 2.0f, SS_X);
            PtLight("Galley_L", V(11.5f, 4.4f, 27), .06f, new Color(1, .95f, .85f), 1.4f, 9);
            PtLight("Bar_L1", V(0, 4.4f, -8), .06f, new Color(1, .85f, .65f), 1.8f, DN_X);
            PtLight("Bar_L2", V(0, 4.4f, SS_AFT), .06f, new Color(1, .85f, .65f), 1.8f, DN_X);
            PtLight("Lib_L", V(-9, 4.4f, -33), .06f, warm, 1.4f, 10);
            PtLight("Smk_L", V(9, 4.4f, -33), .06f, new Color(1, .85f, .7f), 1.4f, 10);
            PtLight("Hall_L", V(0, 4.4f, -33), .06f, warm, 1.2f, 8);
            PtLight("Casino_L1", V(-6, 4.4f, 39), .06f, new Color(1, .8f, .6f), 1.8f, 11);
            PtLight("Casino_L2", V(6, 4.4f, 39), .06f, new Color(1, .8f, .6f), 1.8f, 11);
            PtLight("BowL_L", V(0, 4.4f, 50), .06f, warm, 1.8f, SS_X);
            PtLight("SL_L1", V(-4, 11.4f, -10), .06f, warm, 1.5f, 10);
            PtLight("SL_L2", V(4, 11.4f, -16), .06f, warm, 1.5f, 10);
            PtLight("Gym_L", V(-7, 11.4f, 10), .06f, new Color(.95f, .95f, 1), 1.5f, 10);
            PtLight("Spa_L", V(7, 11.4f, 10), .06f, new Color(.9f, .95f, 1), 1.5f, 10);
            PtLight("UC_L1", V(0, 11.4f, 10), .06f, warm, 1.2f, 7);
            PtLight("UC_L2", V(0, 11.4f, 24), .06f, warm, 1.2f, 7);
            PtLight("Study_L", V(-7, 11.4f, 24), .06f, warm, 1.4f, 9);
            PtLight("Cab_L", V(7, 11.4f, 24), .06f, warm, 1.4f, 9);
        }

        void BuildPaintings()
        {
            // Fourteen paintings draw from five canvas colors. Next() increments the captured
            // counter c each call, so painting k gets color k % 5, and the sixth painting repeats
            // the first color.
            var canvases = new[] { new Color(.16f, .28f, .42f), new Color(.65f, .4f, .18f), new Color(.2f, .34f, .22f), new Color(.38f, .24f, .3f), new Color(.5f, .45f, .32f) };
            int c = 0; Color Next() => canvases[c++ % canvases.Length];
            Painting("Ptg_Salon1", V(-15.85f, 2.4f, 4), 90, Next(), .6f);
            Painting("Ptg_Salon2", V(-15.85f, 2.4f, BEAM), 90, Next(), .6f);
            Painting("Ptg_Salon3", V(-10f, 3.075f, 19.9f), 180, Next());
            Painting("Ptg_Salon4", V(10f, 3.075f, 19.9f), 180, Next());
            Painting("Ptg_Dining1", V(-15.85f, 2.4f, 24), 90, Next(), .6f);
            Painting("Ptg_Dining2", V(-15.85f, 2.4f, 32), 90, Next(), .55f);
            Painting("Ptg_Bar1", V(-15.85f, 2.4f, -16), 90, Next(), .55f);
            Painting("Ptg_Bar2", V(-15.85f, 2.4f, -24), 90, Next(), .55f);
            Painting("Ptg_Casino", V(-15.85f, 2.4f, SS_FWD), 90, Next(), .55f);
            Painting("Ptg_BowL1", V(-10f, 3.075f, 44.1f), 0, Next());
            Painting("Ptg_BowL2", V(10f, 3.075f, 44.1f), 0, Next());
            Painting("Ptg_Smoke", V(2.65f, 3.075f, -28.5f), 90, Next());
            Painting("Ptg_SkyL1", V(-6, 9.5f, -19.85f), 0, Next());
            Painting("Ptg_SkyL2", V(6, 9.5f, -19.85f), 0, Next());
        }

        /// <summary>
        /// Builds a framed painting under an empty parent. frameScale scales the whole group
        /// evenly, and yRot turns it about the vertical axis.
        /// </summary>
        void Painting(string n, Vector3 p, float yRot, Color canvas, float frameScale = 1f)
        {
            var g = new GameObject(n); g.transform.SetParent(_root);
            g.transform.position = p; g.transform.rotation = Quaternion.Euler(0, yRot, 0);
            g.transform.localScale = Vector3.one * frameScale;
            var frame = GameObject.CreatePrimitive(PrimitiveType.Cube);
            frame.transform.SetParent(g.transform, false); frame.transform.localPosition = Vector3.zero;
            frame.transform.localScale = V(1.7f, 1.3f, 0.06f);
            frame.GetComponent<Renderer>().sharedMaterial = darkWood; frame.isStatic = true;
            var cv = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The canvas is 0.2 smaller than the frame in width and height, leaving a 0.1 border
            // on each side. Its +z face reaches 0.035, past the frame's 0.03, so it is visible on
            // the group's local +z side. Port-wall paintings at yRot 90 therefore show toward +x,
            // into the room.
            cv.transform.SetParent(g.transform, false); cv.transform.localPosition = V(0, 0, .02f);
            cv.transform.localScale = V(1.5f, 1.1f, 0.03f);
            cv.GetComponent<Renderer>().sharedMaterial = GalleryMaterial(canvas); cv.isStatic = true;
        }

        /// <summary>
        /// Many signs come in pairs placed 0.3 apart across the same cross-wall and facing opposite
        /// ways. For example, "THE BAR" faces +z at z 0.15 and "GRAND SALON" faces -z at z -0.15,
        /// so each side names the room beyond the wall.
        /// </summary>
        void BuildSigns()
        {
            Sign("THE BAR", V(0, 3.7f, .15f), 180);
            Sign("GRAND SALON", V(0, 3.7f, -.15f), 0);
            Sign("DINING ROOM", V(0, 3.7f, 19.85f), 0);
            Sign("GRAND SALON", V(0, 3.7f, 20.15f), 180);
            Sign("CASINO", V(0, 3.7f, 33.85f), 0);
            Sign("DINING ROOM", V(0, 3.7f, 34.15f), 180);
            Sign("OBSERVATION LOUNGE", V(0, 3.7f, 43.85f), 0);
            Sign("CASINO", V(0, 3.7f, 44.15f), 180);
            Sign("GALLEY", V(6.9f, 3.7f, 21), 90);
            Sign("LIBRARY", V(-2.4f, 3.7f, -33), -90);
            Sign("SMOKING ROOM", V(2.4f, 3.7f, -33), 90);
            Sign("STERN DECK", V(0, 3.7f, -39.85f), 180);
            Sign("UP: SKY LOUNGE", V(-9, 3.8f, .7f), 0);
            Sign("DOWN: CABINS", V(9.83f, 0.85f, WALL_H), 90);
            // upper deck
            Sign("SKY LOUNGE", V(0, 10.7f, 2.15f), 180);
            Sign("GYM · SPA · BRIDGE", V(0, 10.7f, 1.85f), 0);
            Sign("GYM", V(-1.9f, 10.7f, 10), -90);
            Sign("SPA", V(1.9f, 10.7f, 10), 90);
            Sign("STUDY", V(-1.9f, 10.7f, 24), -90);
            Sign("CAPTAIN'S CABIN", V(1.9f, 10.7f, 24), 90);
            Sign("BRIDGE", V(0, 10.7f, 29.85f), 0);
            Sign("SKY LOUNGE", V(0, 10.7f, -20.15f), 0);
            Sign("UP: SUN DECK", V(9f, 10.8f, -11.7f), 180);
            // lower deck
            Sign("MEDICAL BAY", V(-2.9f, -3.3f, 16.5f), -90);
            Sign("ENGINE ROOM", V(0, -3.3f, -23.85f), 180);
            Sign("CREW MESS", V(-2.9f, -3.3f, 28), -90);
            Sign("CREW QUARTERS", V(2.9f, -3.3f, 21), 90);
            Sign("LAUNDRY", V(2.9f, -3.3f, 30.5f), 90);
            Sign("STAIRS UP", V(2.9f, -3.3f, 10f), 90);
        }
        /// <summary>
        /// Builds a two-sided brass-and-enamel name plate. The plate is sized from the text length,
        /// with lettering on both faces and optional hanging rods or mounting posts chosen by the
        /// exact text.
        /// </summary>
        void Sign(string text, Vector3 pos, float yRot = 0)
        {
            var g = new GameObject("Sign_" + text);
            g.transform.SetParent(_root); g.transform.position = pos; g.transform.rotation = Quaternion.Euler(0, yRot, 0);
            var t = g.AddComponent<TextMeshPro>();
            t.text = text; t.fontSize = 1.85f; t.fontStyle = FontStyles.Bold; t.characterSpacing = 3.5f;
            t.color = new Color(.87f, .73f, .38f); t.alignment = TextAlignmentOptions.Center;
            t.rectTransform.sizeDelta = new Vector2(8, .7f);
            ArtDecoTheme.StyleText(t);
            // Plate width grows 0.115 per character plus 0.7, clamped to 2.35–7.5. "GALLEY" gives
            // 1.39, which becomes 2.35. "OBSERVATION LOUNGE" gives 18 × 0.115 + 0.7 = 2.77.
            float width = Mathf.Clamp(text.Length * .115f + .7f, 2.35f, 7.5f);
            Material enamel = Mat(new Color(.034f, .068f, .076f));
            // Layers from front to back: front text at z 0, front enamel, then the brass frame
            // between 0.05 and 0.15, and back enamel out to 0.19. The frame is 0.07 wider and
            // taller than the enamel, leaving a 0.035 brass border.
            Detail(g.transform, "BrassSignFrame", V(0, 0, .1f), V(width + .07f, .46f, .1f), Brass);
            Detail(g.transform, "EnamelSign", V(0, 0, .035f), V(width, .39f, .035f), enamel);
            Detail(g.transform, "BackEnamel", V(0, 0, .173f), V(width, .39f, .035f), enamel);
            // The lettering is legible from both sides rather than mirrored on the back.
            var back = new GameObject("BackLettering").AddComponent<TextMeshPro>();
            // Placed just behind the back enamel and turned 180 degrees so it reads from the rear.
            // It copies font and layout from the front text after ArtDecoTheme styling, so both
            // faces match.
            back.transform.SetParent(g.transform, false); back.transform.localPosition = V(0, 0, .211f);
            back.transform.localRotation = Quaternion.Euler(0, 180, 0);
            back.text = text; back.font = t.font; back.fontSize = t.fontSize;
            back.fontStyle = t.fontStyle; back.characterSpacing = t.characterSpacing;
            back.color = t.color; back.alignment = t.alignment; back.rectTransform.sizeDelta = t.rectTransform.sizeDelta;
            if (text.StartsWith("CAR ") || text == "COURTYARD")
            {
                // Two rods sit at ±30% of the plate width. Each is centered at 0.23 + hang / 2, so
                // its bottom meets the frame's top edge at 0.23. For "COURTYARD", with hang 0.7,
                // each rod spans y 0.23 to 0.93.
                float hang = text == "COURTYARD" ? .7f : 1.06f;
                foreach (float lug in new[] { -1f, 1f })
                    Detail(g.transform, "SignSuspension", V(lug * width * .3f, .23f + hang * .5f, .1f), V(.025f, hang, .025f), Brass);
            }
            // Two posts below the plate, spanning y -0.46 to -0.16 and overlapping the frame's
            // bottom edge at -0.23.
            if (text == "QASR ILYUN OPERATIONS")
                foreach (float lug in new[] { -1f, 1f })
                    Detail(g.transform, "SignMount", V(lug * width * .3f, -.31f, .1f), V(.04f, .3f, .04f), darkWood);
        }

        /// <summary>
        /// Spawns each named NPC from a fixed table. The y of each position picks the deck: 0 main,
        /// 7 upper, SUN sun deck, -7 lower.
        /// </summary>
        void SpawnNPCs()
        {
            // Null rows are placeholders that still hold a slot, so every later row keeps its
            // place in the numbering.
            var specs = new (string id, string role, Vector3 pos, Color col)[] {
                ("Reginald the Butler",     "Head Butler",      V(-6.5f,0,27),    new Color(.15f,.15f,.18f)),
                ("Maurice the Chef",        "Head Chef",        V(10.5f,0,24),    new Color(.95f,.95f,.95f)),
                ("Colette the Sous-Chef",   "Sous Chef",        V(8.5f,0,30),     new Color(.9f,.88f,.8f)),
                (null,null,Vector3.zero,Color.clear),
                ("Marco the Bartender",     "Bartender",        V(13.2f,0,-13),   new Color(.5f,.1f,.1f)),
                ("Professor Blackwood",     "Librarian",        V(-8,0,-31),      new Color(.3f,.15f,.1f)),
                ("Lord Ashworth",           "Guest",            V(5,0,-32),       new Color(.25f,.2f,.15f)),
                (null,null,Vector3.zero,Color.clear),
                ("Vivienne DuPont",         "Socialite",        V(5.3f,0,17),     new Color(.6f,.15f,.45f)),
                (null,null,Vector3.zero,Color.clear),
                ("Sal the Pit Boss",        "Pit Boss",         V(12.5f,0,39),    new Color(.35f,.35f,.38f)),
                ("\"Lucky\" Lou",           "Gambler",          V(-5.5f,0,39),    new Color(.7f,.55f,.15f)),
                (null,null,Vector3.zero,Color.clear),
                ("Mr. Katsura",             "Art Dealer",       V(7,0,48),        new Color(.12f,.18f,.35f)),
                (null,null,Vector3.zero,Color.clear),
                ("Tommy the Deckhand",      "Deckhand",         V(7,0,-45.5f),    new Color(.2f,.35f,.6f)),
                ("Captain Sterling",        "Captain",          V(0,7,34.5f),     new Color(.1f,.15f,.3f)),
                ("Elena Vasquez",           "First Officer",    V(-5,7,36.5f),    new Color(.2f,.28f,.45f)),
                ("Bruno the Trainer",       "Fitness Trainer",  V(-6,7,11),       new Color(.7f,.2f,.15f)),
                (null,null,Vector3.zero,Color.clear),
                (null,null,Vector3.zero,Color.clear),
                (null,null,Vector3.zero,Color.clear),
                ("Contessa Bianchi",        "Guest",            V(-4,7,-13),      new Color(.55f,.08f,.12f)),
                ("Rex the Bodyguard",       "Bodyguard",        V(7,7,-36),       new Color(.08f,.08f,.1f)),
                ("Pilot Hana",              "Helicopter Pilot", V(-7,7,-31),      new Color(.85f,.45f,.1f)),
                ("Aurelia the Heiress",     "Guest",            V(-3,SUN,SS_X),   new Color(.9f,.55f,.65f)),
                (null,null,Vector3.zero,Color.clear),
                ("Dr. Helena Marsh",        "Ship Doctor",      V(-8,-7,17),      new Color(.85f,.85f,.9f)),
                (null,null,Vector3.zero,Color.clear),
                ("Chief Griggs",            "Chief Engineer",   V(-2.5f,-7,-28),  new Color(.25f,.25f,.28f)),
                ("Yuri the Oiler",          "Engine Crew",      V(2.5f,-7,-31.5f),new Color(.35f,.38f,.2f)),
                ("Sasha the Maid",          "Maid",             V(0,-7,20),       new Color(.6f,.5f,.7f)),
                (null,null,Vector3.zero,Color.clear),
                ("Wanda the Laundress",     "Laundry Attendant",V(SS_X,-7,30),    new Color(.55f,.65f,.8f)),
                ("Noah Bellamy",            "Second Officer",   V(5,7,36.5f),     new Color(.93f,.93f,.86f)),
            };
            // The third NPC argument is the 1-based table index, with null rows counted. The row
            // at index 4 gets 5 because index 3 is a placeholder, and the last row gets 35.
            for (int i = 0; i < specs.Length; i++)
                if (specs[i].id != null) NPC(specs[i].id, specs[i].role, i + 1, specs[i].pos, specs[i].col);
        }
    }
}
