/*
 * Builds a fixed multi-level yacht set by placing named primitives, furniture and lights at
 * literal coordinates. The levels are open stern and foredecks at deck level, then the walkway,
 * superstructure shell, rooms and sun deck above, and cabins, engine room and medical bay below.
 * The Build methods take no arguments and return nothing; they work through the class's shared
 * shape helpers, material fields and layout constants. CorridorWall is the one method that derives
 * geometry from its inputs: it cuts doorways into a wall. Neighbouring pieces share boundary
 * values (floor edges, rail offsets, opening outlines), so moving one piece usually means moving
 * the pieces that meet it.
 */
using UnityEngine;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        // ---------------- STERN DECK @ y=0 ----------------
        private void BuildSternDeck()
        {
            // The floor spans x -16..16 and z -48..-40; the rails at x ±15.92 and z -47.92 sit
            // 0.08 inside those edges.
            Box("SD_Floor", V(0, 0, -44), V(32, 0.2f, 8), teak);
            GuardX("SD_Gun_P", -15.92f, STERN_Z, INT_STERN, 0.1f);
            GuardX("SD_Gun_S", 15.92f, STERN_Z, INT_STERN, 0.1f);
            GuardZ("SD_Gun_Stern", -47.92f, -16, 16, 0.1f);
            // Four posts stand at x ±14 and z -46 and -41.5; their centre height of 3.5 is half
            // the rise to the upper deck at y=7.
            Cyl("SD_Post1", V(-14f, 3.5f, -46), 0.15f, 7, hull);
            Cyl("SD_Post2", V(14f, 3.5f, -46), 0.15f, 7, hull);
            Cyl("SD_Post3", V(-14f, 3.5f, -41.5f), 0.15f, 7, hull);
            Cyl("SD_Post4", V(14f, 3.5f, -41.5f), 0.15f, 7, hull);
            // The chrome legs are 0.66 tall and centred at 0.36, so they span 0.03..0.69 and end
            // just under the top at 0.72.
            Box("SD_Table", V(0, 0.72f, -44), V(3.5f, 0.06f, 2), teak);
            Box("SD_TL1", V(-1.2f, 0.36f, -44), V(0.08f, 0.66f, 0.08f), chrome);
            Box("SD_TL2", V(1.2f, 0.36f, -44), V(0.08f, 0.66f, 0.08f), chrome);
            // Three chairs per side sit at z -45, -44 and -43 along the table, at x ±3 with
            // opposite yaws of 90 and -90.
            for (int i = 0; i < 3; i++) { Chair($"SD_CL{i}", V(-3f, 0, -45f + i), 90f); Chair($"SD_CR{i}", V(3f, 0, -45f + i), -90f); }
            Sofa("SD_Sofa_P", V(-10f, 0, -44), 0f);
            Sofa("SD_Sofa_S", V(10f,  0, -44), 0f);
        }

        // ---------------- FOREDECK @ y=0 ----------------
        private void BuildForedeck()
        {
            // The floor spans z 55..62; the bow rail at 61.92 again sits 0.08 inside the edge.
            Box("FD_Floor", V(0, 0, 58.5f), V(32, 0.2f, 7), teak);
            GuardX("FD_Gun_P", -15.92f, BOW_Z, FORE_Z, 0.1f);
            GuardX("FD_Gun_S", 15.92f, BOW_Z, FORE_Z, 0.1f);
            GuardZ("FD_Gun_Bow", 61.92f, -16, 16, 0.1f);
            Cyl("FD_Post1", V(-SUN, 3.5f, 57), 0.15f, 7, hull);
            Cyl("FD_Post2", V(SUN, 3.5f, 57), 0.15f, 7, hull);
            Cyl("FD_Post3", V(-SUN, 3.5f, 61), 0.15f, 7, hull);
            Cyl("FD_Post4", V(SUN, 3.5f, 61), 0.15f, 7, hull);
            // The capstan is on the centreline, with the two windlasses mirrored at x ±4.
            Cyl("FD_Capstan", V(0, 0.5f, 59.5f), 0.4f, 0.8f, chrome);
            Box("FD_Windlass_P", V(-4, 0.4f, 59), V(1.5f, 0.8f, 1.5f), accent);
            Box("FD_Windlass_S", V(4, 0.4f, 59), V(1.5f, 0.8f, 1.5f), accent);
            Box("FD_Bench", V(0, 0.35f, 56), V(4, 0.3f, 1.2f), teak);
        }

        // ---------------- UPPER DECK WALKWAY (lattice, end-capped guardrails) @ y=7 ----------------
        private void BuildUpperDeck()
        {
            // OW equals the outer floor edges below: 5.25 + 24.5/2 = 17.5 and -14.25 - 6.5/2 =
            // -17.5.
            const float OW = 17.5f;                 // outer half-width of the walkway
            // The east piece covers x -7..17.5 and the west piece x -17.5..-11 over z -48..62. The
            // middle strips at x -11..-7 stop at z -11 and resume at z 1, so x -11..-7, z -11..1
            // stays open; the SL_SG rails fence that gap.
            Box("UD_Floor_E", V(5.25f, 7f, 7f), V(24.5f, 0.2f, 110), teak);
            Box("UD_Floor_W", V(-14.25f, 7f, 7f), V(6.5f, 0.2f, 110), teak);
            Box("UD_Floor_MidBow", V(-9, 7f, 31.5f), V(4, 0.2f, 61), teak);
            Box("UD_Floor_MidStern", V(-9, 7f, -29.5f), V(4, 0.2f, 37), teak);
            // The side rails at ±17.42 and the end rails at -47.92 and 61.92 sit 0.08 inside the
            // floor edges at ±17.5, -48 and 62.
            GuardX("UD_Gun_P", -17.42f, STERN_Z, FORE_Z, 7.1f);
            GuardX("UD_Gun_S", 17.42f, STERN_Z, FORE_Z, 7.1f);
            GuardZ("UD_Gun_Bow", 61.92f, -OW, OW, 7.1f);
            GuardZ("UD_Gun_Stern", -47.92f, -OW, OW, 7.1f);
        }

        // ---------------- SUPERSTRUCTURE OUTER SHELL ----------------
        private void BuildSuperstructure()
        {
            // Y is the centre height shared by both side walls.
            const float Y = 9.75f;
            // Port/starboard hull walls with window bands
            Box("SS_Wall_P", V(-SS_X, Y, 10f), V(0.2f, WALL_H, 60f), hull);
            Box("SS_Wall_S", V(SS_X,  Y, 10f), V(0.2f, WALL_H, 60f), hull);
            // Fifteen windows per side sit at z -18, -14, ... 38 (-18 + 14*4). At 2.2 wide they
            // span z -19.1..39.1, inside the 60-long wall centred at z 10 (z -20..40).
            for (int i = 0; i < 15; i++)
            {
                float wz = -18f + i * 4f;
                // Each pane is inset 0.12 toward the interior from its wall at ±SS_X.
                Box($"SSWin_P_{i}", V(-SS_X + 0.12f, 9.3f, wz), V(0.02f, 2f, 2.2f), glass, participatesInCover: false);
                Box($"SSWin_S_{i}", V( SS_X - 0.12f, 9.3f, wz), V(0.02f, 2f, 2.2f), glass, participatesInCover: false);
            }
            // Aft wall across the full width
            WallZ("SS_Aft", SS_AFT, -SS_X, SS_X, 7f, WALL_H, 4f, 3.3f, new float[] { 0f }, 0.2f);
            // Aft windows either side of the door
            Box("SSWin_Aft_P", V(-7f, 9.3f, SS_AFT - 0.12f), V(2.2f, 2f, 0.02f), glass, participatesInCover: false);
            Box("SSWin_Aft_S", V(7f, 9.3f, SS_AFT - 0.12f), V(2.2f, 2f, 0.02f), glass, participatesInCover: false);
            // Roof pieces
            Box("SS_Ceil_W",       V(-2.5f, UPPER + CEIL_H, 10f), V(19f, 0.2f, 60), hull);
            Box("SS_Ceil_E",       V(11.5f, UPPER + CEIL_H, 10f), V(1f, 0.2f, 60), hull);
            Box("SS_Ceil_MidBow",  V(9f, UPPER + CEIL_H, 20.5f), V(4f, 0.2f, 39), hull);
            Box("SS_Ceil_MidStern",V(9f, UPPER + CEIL_H, -15.5f), V(4f, 0.2f, 9), hull);
            // Solid hull trim band above the window line
            Box("SS_Band_P", V(-SS_X, 13.2f, 10f), V(0.2f, 1.4f, 60), hull);
            Box("SS_Band_S", V( SS_X, 13.2f, 10f), V(0.2f, 1.4f, 60), hull);
            // The end bands are 2*SS_X + 0.2 wide, so they also cover the 0.2-thick side bands at
            // both corners.
            Box("SS_Band_Aft", V(0f, 13.2f, SS_AFT), V(SS_X * 2f + 0.2f, 1.4f, 0.2f), hull);
            Box("SS_Band_Fwd", V(0f, 13.2f, SS_FWD), V(SS_X * 2f + 0.2f, 1.4f, 0.2f), hull);
        }

        // ---------------- SKY LOUNGE interior (y=7, z -20..2) ----------------
        private void BuildSkyLounge()
        {
            // The lounge's forward wall at z 2 is where the corridor walls of BuildGymAndSpa
            // begin.
            WallZ("SL_Fwd", 2f, -SS_X, SS_X, 7f, WALL_H, 4f, 3.3f, new float[] { 0f }, 0.15f);
            // Guardrails on exposed opening edges
            GuardX("SL_SG_East", -6.95f, -11f, 1f, 7.1f);
            GuardX("SL_SG_West", -11.05f, -11f, 1f, 7.1f);
            GuardZ("SL_SG_Bow", 1.05f, -11.1f, -6.9f, 7.1f);

            // The rug, coffee table and sofas all centre on x -1, z -16. Sofas stand at x -3 and x
            // 1 with yaws 90 and -90, and a third stands at z -13 turned 180.
            Box("SL_Rug", V(-1f, 7.11f, -16f), V(7f, 0.02f, 6f), carpet);
            Sofa("SL_Sofa1", V(-3f, 7f, -16f), 90f);
            Sofa("SL_Sofa2", V(1f, 7f, -16f), -90f);
            CoffeeTable("SL_CT", V(-1f, 7f, -16f));
            Sofa("SL_Sofa3", V(-1f, 7f, -13f), 180f);
            // Bar
            Box("SL_BarTop", V(9.5f, 8.1f, -16f), V(3f, 0.08f, 1.5f), darkWood);
            Box("SL_BarBase", V(9.5f, 7.55f, -16f), V(3f, 1f, 1.5f), accent);
        }

        // ---------------- GYM & SPA interior (y=7, z 2..18) ----------------
        private void BuildGymAndSpa()
        {
            // Central corridor walls with doors into each room
            WallX("UC_Wall_P", -2f, 2f, 30f, 7f, WALL_H, 2.5f, 3.3f, new float[] { 10f, 24f }, 0.15f);
            WallX("UC_Wall_S", 2f, 2f, 30f, 7f, WALL_H, 2.5f, 3.3f, new float[] { 10f, 24f }, 0.15f);
            // The runner spans z 2..30, the corridor's full length.
            Box("UC_Runner", V(0, 7.11f, 16f), V(3.5f, 0.02f, 28f), carpet);
            // The z 18 dividers split the gym and spa from the study and captain's cabin.
            Box("UD_Div_P18", V(-7f, 9.75f, 18f), V(10f, WALL_H, 0.15f), hull);
            Box("UD_Div_S18", V(7f, 9.75f, 18f), V(10f, WALL_H, 0.15f), hull);
            // Gym floor (dark rubber)
            Box("Gym_Floor", V(-7f, 7.105f, 10f), V(10f, 0.01f, BEAM), Mat(new Color(0.25f,0.28f,0.30f)));
            // Treadmills
            for (int i = 0; i < 2; i++)
            {
                float z = -5f - i * 2f;
                Box($"Tread_{i}", V(z, 7.25f, LD_H), V(0.9f, 0.3f, 2.2f), Mat(new Color(0.15f,0.15f,0.17f)));
                Box($"TreadCon_{i}", V(z, 8.15f, 3.6f), V(0.9f, 0.5f, 0.2f), Mat(new Color(0.15f,0.15f,0.17f)));
            }
            // Weight bench + dumbbell rack
            Box("GymBench1", V(-9.5f, 7.35f, 8f), V(0.6f, 0.3f, 1.8f), velvet);
            Box("GymBench2", V(-9.5f, 7.35f, 11f), V(0.6f, 0.3f, 1.8f), velvet);
            Box("GymRack", V(-11.4f, 7.5f, SUN), V(1f, 0.8f, 3f), Mat(new Color(0.15f,0.15f,0.17f)));
            // Big mirror wall
            Box("GymMirror", V(-7f, 8.5f, 17.9f), V(8f, 2.5f, 0.02f), glass, participatesInCover: false);
            // Spa (east room)
            Box("Spa_Floor", V(7f, 7.105f, 10f), V(10f, 0.01f, BEAM), tile);
            for (int i = 0; i < 2; i++)
            {
                // There are two spa tables, at x 7 and 10. Each has a white top at 7.55 over a
                // chrome base.
                Box($"SpaTable_{i}", V(7f + i * 3f, 7.55f, 6f), V(1.2f, 0.12f, 2.5f), Mat(new Color(0.9f,0.9f,0.95f)));
                Box($"SpaTableB_{i}", V(7f + i * 3f, 7.3f, 6f), V(1.2f, 0.4f, 2.5f), chrome);
            }
            // The tub top reaches 7.9 (7.5 + 0.4), so the water at 7.92 lies just above it, inset
            // 0.2 from each side of the 3x3 tub.
            Box("SpaTub", V(9f, 7.5f, 15f), V(3f, 0.8f, 3f), tile);
            Box("SpaWater", V(9f, 7.92f, 15f), V(2.6f, 0.02f, 2.6f), poolMat, participatesInCover: false);
            Box("SpaShelf", V(11.3f, 8f, 4f), V(1f, 1.6f, 2f), hull);
        }

        // ---------------- UPPER-DECK STUDY + CAPTAIN'S CABIN ----------------
        private void BuildStudyAndCaptainsCabin()
        {
            // The z 30 divider closes the far end of the corridor walls and separates these rooms
            // from the wheelhouse.
            WallZ("UD_Div_30", 30f, -SS_X, SS_X, 7f, WALL_H, 4f, 3.3f, new float[] { 0f }, 0.15f);

            Box("Study_Floor", V(-7f, 7.105f, 24f), V(10f, 0.01f, SS_X), darkWood);
            // The top at 7.78 rests on two pedestals at x -8.9 and -7.1, 0.9 either side of the
            // desk centre.
            Box("Study_Desk", V(-8f, 7.7799997f, 24f), V(2.2f, 0.06f, 1.2f), darkWood);
            Box("Study_DeskL1", V(-8.9f, 7.4f, 24f), V(0.4f, 0.7f, 1.1f), darkWood);
            Box("Study_DeskL2", V(-7.1f, 7.4f, 24f), V(0.4f, 0.7f, 1.1f), darkWood);
            Chair("Study_Chair", V(-8f, 7f, 22.5f), 0f);
            for (int i = 0; i < 2; i++)
            {
                // Two bookcases stand at z 21 and 27. Each case is 3.2 tall and centred at 8.8
                // (7.2..10.4) and holds boards at y 7.8, 8.5, 9.2 and 9.9.
                float z = 21f + i * 6;
                Box($"StShelf_{i}", V(-11f, 8.8f, z), V(1.8f, 3.2f, 3f), darkWood);
                for (int s = 0; s < 4; s++) Box($"StS_{i}_{s}", V(-11f, 7.8f + s * 0.7f, z), V(1.6f, 0.03f, 2.8f), darkWood);
            }
            // The globe centre at 8.1 sits just above the 0.45-tall stand centred at 7.5.
            Sph("Study_Globe", V(-4f, 8.1f, 20.5f), 0.35f, Mat(new Color(0.3f,0.45f,0.55f)));
            Cyl("Study_GlobeStd", V(-4f, 7.5f, 20.5f), 0.04f, 0.45f, chrome);

            // Captain's cabin (east side)
            Box("Cab_Floor", V(7f, 7.105f, 24f), V(10f, 0.01f, SS_X), darkWood);
            // The bed is built in layers: frame, then mattress, then a pillow pushed to x 10.2 at
            // one end.
            Box("Cab_Bed", V(9f, 7.35f, 21f), V(3f, 0.3f, 2.5f), couch);
            Box("Cab_BedFrame", V(9f, 7.2f, 21f), V(3.1f, 0.15f, 2.6f), darkWood);
            Box("Cab_Pillow", V(10.2f, 7.5f, 21f), V(0.7f, 0.12f, 2f), Mat(new Color(0.85f,0.85f,0.9f)));
            Box("Cab_Wardrobe", V(11.2f, 8.1f, 27f), V(1.5f, 2.2f, 0.8f), darkWood);
            Box("Cab_Desk", V(5f, 7.7799997f, 28f), V(1.8f, 0.06f, 1f), darkWood);
            Box("Cab_DeskL", V(5f, 7.40f, 28f), V(1.6f, 0.7f, 0.8f), darkWood);
            Chair("Cab_Chair", V(5f, 7f, 26.8f), 0f);
        }

        // ---------------- THE WHEELHOUSE (forward end of the Upper Deck) ----------------
        private void BuildWheelhouse()
        {
            // Forward bulkhead with two doors
            WallZ("WH_Fwd", SS_FWD, -SS_X, SS_X, 7f, WALL_H, 2.5f, 3.3f, new float[] { -9f, 9f }, 0.2f);
            // Glass windshield
            Box("WH_Windshield", V(0f, 9.3f, SS_FWD - 0.12f), V(15f, 2.2f, 0.04f), glass, participatesInCover: false);
            // Pilot area floor
            Box("WH_Floor", V(0f, 7.105f, LD_BOW), V(24f, 0.01f, 10f), darkWood);
            // The console top at 7.9 sits on the base centred at 7.45. The wheel and radar screens
            // sit just around z 38, and the seats stand behind it at z 35.5.
            Box("WH_Console", V(0f, 7.9f, 38f), V(14f, 0.06f, 1.5f), darkWood);
            Box("WH_CBase", V(0f, 7.45f, 38f), V(SUN, 0.85f, 1.5f), accent);
            Cyl("WH_Wheel", V(0f, 8.3f, 38.5f), 0.3f, 0.02f, chrome, participatesInCover: false);
            Box("WH_Radar1", V(-5f, 8.15f, 37.7f), V(0.8f, 0.5f, 0.2f), Glow(new Color(0.2f, 0.9f, 0.4f)));
            Box("WH_Radar2", V(5f, 8.15f, 37.7f), V(0.8f, 0.5f, 0.2f), Glow(new Color(0.3f, 0.7f, 1f)));
            Box("WH_Seat1", V(-2f, 7.55f, 35.5f), V(0.8f, 0.06f, 0.8f), velvet);
            Box("WH_Seat2", V(2f, 7.55f, 35.5f), V(0.8f, 0.06f, 0.8f), velvet);
            Box("WH_ChartTable", V(-8f, 7.9f, 32.5f), V(2f, 0.06f, 1.2f), darkWood);
            Box("WH_ChartBase", V(-8f, 7.45f, 32.5f), V(2f, 0.85f, 1.2f), darkWood);
            // Overhead light
            PtLight("WH_Light", V(0f, 11.6f, LD_BOW), 0.08f, new Color(1f, 0.9f, 0.7f), 1.4f, 10f);
        }

        // ---------------- AFT DECK (y=7, aft of the superstructure) ----------------
        private void BuildAftDeck()
        {
            // Helipad + H marking
            Cyl("Heli_Ring", V(0f, 7.108f, -34f), 5.4f, 0.01f, Mat(new Color(0.95f, 0.95f, 0.95f)), participatesInCover: false);
            Cyl("Heli_Pad", V(0f, 7.115f, -34f), 5f, 0.02f, Mat(new Color(0.25f, 0.27f, 0.3f)), participatesInCover: false);
            // The H is two 2.4-long uprights at x ±0.8 joined by a 1.3-wide crossbar.
            Box("Heli_H_L", V(-0.8f, 7.13f, -34f), V(0.3f, 0.005f, 2.4f), Mat(new Color(0.95f, 0.95f, 0.95f)), participatesInCover: false);
            Box("Heli_H_R", V(0.8f, 7.13f, -34f), V(0.3f, 0.005f, 2.4f), Mat(new Color(0.95f, 0.95f, 0.95f)), participatesInCover: false);
            Box("Heli_H_C", V(0f, 7.13f, -34f), V(1.3f, 0.005f, 0.3f), Mat(new Color(0.95f, 0.95f, 0.95f)), participatesInCover: false);

            // Sofa and coffee table
            Sofa("AD_Sofa", V(-14.5f, 7, -26), 90);
            CoffeeTable("AD_CT", V(-13.2f, 7, -26));
        }

        // ---------------- UPPER FOREWARD DECK (y=7, bow) ----------------
        private void BuildUpperForedeck()
        {
            for (int i = 0; i < 4; i++)
            {
                // There are four loungers, at x -6, -2, 2 and 6. Each back sits 1 unit aft of its
                // seat and is tilted 25 degrees about x through the transform of the returned
                // object.
                float x = -6f + i * 4f;
                Box($"UFLounge_{i}", V(x, 7.25f, 54f), V(1.2f, 0.08f, 2.5f), couch);
                Box($"UFLBack_{i}", V(x, 7.45f, 53f), V(1.2f, 0.35f, 0.6f), couch).transform.rotation = Quaternion.Euler(25, 0, 0);
            }
            // The bench spans z 59.25..60.75, so its back at 60.65 lines its bow edge.
            Box("UF_Bench", V(0, 7.35f, 60), V(6, 0.3f, 1.5f), teak);
            Box("UF_BenchBack", V(0, 7.75f, 60.65f), V(6, 0.4f, 0.15f), teak);
        }

        // ---------------- SUN DECK (y=14) ----------------
        private void BuildSunDeck()
        {
            // Floor in four pieces around the stair opening
            Box("SunD_W", V(-2.5f, SUN, 10f), V(19f, 0.2f, 60), teak);
            Box("SunD_E", V(11.5f, SUN, 10f), V(1f, 0.2f, 60), teak);
            Box("SunD_MidBow", V(9f, SUN, 20.5f), V(4f, 0.2f, 39), teak);
            Box("SunD_MidStern", V(9f, SUN, -15.5f), V(4f, 0.2f, 9), teak);

            // Perimeter guardrails
            GuardX("SunG_P", -SS_X + 0.08f, SS_AFT, SS_FWD, 14.1f);
            GuardX("SunG_S", SS_X - 0.08f, SS_AFT, SS_FWD, 14.1f);
            GuardZ("SunG_Aft", SS_AFT + 0.08f, -12, SS_X, 14.1f);
            GuardZ("SunG_Fwd", SS_FWD - 0.08f, -12, SS_X, 14.1f);
            // These rails sit 0.05 outside the opening's edges at x 7, x 11 and z -11; its bow
            // edge at z 1 gets no rail.
            GuardX("SunSG_West", 6.95f, -11, 1f, 14.1f);
            GuardX("SunSG_East", 11.05f, -11, 1f, 14.1f);
            GuardZ("SunSG_Stern", -11.05f, 6.9f, 11.1f, 14.1f);
            // Hot tub
            Box("HT_Rim", V(-7, 14.5f, 8), V(5, 0.8f, 5), hull);
            Box("HT_Inner", V(-7, 14.35f, 8), V(4, 0.6f, 4), tile);
            Box("HT_Water", V(-7, 14.65f, 8), V(3.8f, 0.02f, 3.8f), poolMat, participatesInCover: false);
            for (int i = 0; i < 4; i++)
            {
                // The loungers are spaced 4 apart in z, and each back sits 1 unit aft of its seat
                // with a -25 tilt.
                float z = BEAM + i * 4f;
                Box($"SunLounge_{i}", V(-9f, 14.25f, z), V(1.2f, 0.08f, 2.5f), couch);
                Box($"SunLBack_{i}", V(-9f, 14.45f, z - 1f), V(1.2f, 0.35f, 0.6f), couch).transform.rotation = Quaternion.Euler(-25, 0, 0);
            }
            // Tiki bar
            Box("SunBar", V(1f, 15.1f, 34f), V(7f, 0.08f, 1.5f), teak);
            Box("SunBarBase", V(1f, 14.55f, 34f), V(7f, 1f, 1.5f), accent);
            for (int i = 0; i < 4; i++) {
                Cyl($"SunStool_{i}", V(-2f + i * 2, 14.72f, 32.5f), 0.17f, 0.03f, couch);
                Cyl($"SunSLeg_{i}", V(-2f + i * 2, 14.4f, 32.5f), 0.04f, 0.6f, chrome); }
            // Radar mast
            Cyl("Radar_PostP", V(-10, 15.6f, 37f), 0.15f, 3.0f, hull);
            Cyl("Radar_PostS", V(10, 15.6f, 37f), 0.15f, 3.0f, hull);
            Box("Radar_Bar", V(0, 17.2f, 37f), V(20.5f, 0.3f, 0.4f), hull);
            Sph("Radar_Dome", V(0, 17.75f, 37f), 0.5f, chrome);
            // String lights along the centerline
            for (int i = 0; i < 7; i++) Bulb($"SunBulb_{i}", V(0, 16.2f, -16f + i * 8f), 0.04f, new Color(1f, 0.95f, 0.8f));
            for (int l = 0; l < 2; l++) PtLight($"Sun_L{l + 1}", V(0, 16.2f, l * 24f), 0.04f, new Color(1f, 0.95f, 0.8f), 1, 10);
        }

        // ---------------- LOWER DECK (length 70, beam 32) ----------------
        private void BuildLowerDeck()
        {
            // Y is the wall centre height and CY the ceiling height; lights hang 0.3 below CY.
            const float Y = -4.75f;
            const float CY = -2.5f;

            // The floor spans x -16..16 and z -35..35.
            Box("LD_Floor", V(0, -7f, 0), V(32, 0.2f, 70), floor);
            // Full-length hull walls
            Box("LD_Wall_P", V(-16, Y, 0), V(0.2f, LD_H, 70), hull);
            Box("LD_Wall_S", V(BEAM, Y, 0), V(0.2f, LD_H, 70), hull);
            Box("LD_Wall_Bow", V(0, Y, LD_BOW), V(32, LD_H, 0.2f), hull);
            Box("LD_Wall_Stern", V(0, Y, LD_STERN), V(32, LD_H, 0.2f), hull);
            // Ceiling in three pieces
            Box("LD_Ceil_W", V(-3f, CY, 0), V(26, 0.2f, 70), hull);
            Box("LD_Ceil_E_Bow", V(DN_X, CY, 24.5f), V(6, 0.2f, 21), hull);
            Box("LD_Ceil_E_Stern", V(DN_X, CY, -15.5f), V(6, 0.2f, 39), hull);
            // The carpet spans z -24..35, starting at the engine-room divider at z -24.
            Box("LD_Carpet", V(0, -6.89f, 5.5f), V(5.5f, 0.02f, 59f), carpet);
            // Nineteen bulbs run at z -21, -18, ... 33 along the corridor.
            for (int i = 0; i < 19; i++)
                Bulb($"LD_CB_{i}", V(0, CY - 0.3f, -21f + i * 3f), 0.06f, new Color(1f, 0.9f, 0.75f));
            for (int i = 0; i < 7; i++)
                PtLight($"LD_CL_{i}", V(0, CY - 0.3f, SS_AFT + i * 9f), 0.06f, new Color(1f, 0.9f, 0.75f), 1.2f, 9f);
            // Portholes along both hull sides
            for (int i = 0; i < 23; i++)
            {
                float pz = -33f + i * 3f;
                Cyl($"PH_P_{i}", V(-15.88f, -4.5f, pz), 0.3f, 0.01f, glass, false, false);
                Cyl($"PH_S_{i}", V(15.88f, -4.5f, pz), 0.3f, 0.01f, glass, false, false);
            }
        }

        // ---------------- 9 GUEST CABINS (5 port, 4 starboard) ----------------
        private void BuildGuestCabins()
        {
            const float Y = -4.75f;
            const float CY = -2.5f;

            // The slot centres are 7 apart: five cabins on the port side and four on the starboard
            // side.
            float[] slotCenters = { -20.5f, -13.5f, -6.5f, 0.5f, 7.5f };
            float[] slotCenters2 = { -20.5f, -13.5f, -6.5f, 0.5f };
            // Each door list begins with the cabin slot centres, so every cabin gets a doorway.
            // The later entries (16.5 and 28 on port; 10, 21 and 30.5 on starboard) open the walls
            // further forward.
            CorridorWall(-3f, new float[] { -20.5f, -13.5f, -6.5f, 0.5f, 7.5f, 16.5f, 28f }, "PCW", -24f, LD_BOW);
            CorridorWall( 3f, new float[] { -20.5f, -13.5f, -6.5f, 0.5f, 10f, 21f, 30.5f }, "SCW", -24f, LD_BOW);
            for (int i = 0; i < slotCenters.Length; i++)
            {
                float z = slotCenters[i];
                // Dividers go only between neighbouring slots. z + 3.5 is halfway to the next
                // centre, for example -20.5 + 3.5 = -17 between -20.5 and -13.5, so port gets four
                // dividers and starboard three.
                if (i < slotCenters.Length - 1)
                    Box($"PC_Div_{i}", V(-9.5f, Y, z + 3.5f), V(DN_X, LD_H, 0.15f), hull);
                Box($"PC_Bed_{i}", V(-13, -6.65f, z), V(3, 0.3f, 2.5f), couch);
                Box($"PC_BedFrame_{i}", V(-13, -6.8f, z), V(3.1f, 0.15f, 2.6f), darkWood);
                Box($"PC_Pillow_{i}", V(-14.2f, -6.5f, z), V(0.7f, 0.12f, 2f), Mat(new Color(0.85f, 0.85f, 0.9f)));
                Box($"PC_Night_{i}", V(-11f, -6.65f, z + 1.8f), V(0.6f, 0.5f, 0.6f), darkWood);
                Box($"PC_Dresser_{i}", V(-5f, -6.4f, z + 2.6f), V(1.2f, 1.2f, 0.5f), darkWood);
                PtLight($"PC_Light_{i}", V(-9.5f, CY - 0.3f, z), 0.05f, new Color(1f, 0.9f, 0.75f), 0.8f, 5f);
            }
            Box("PC_EndBow", V(-9.5f, Y, LD_BOW - 24f), V(DN_X, LD_H, 0.15f), hull);

            for (int i = 0; i < slotCenters2.Length; i++)
            {
                float z = slotCenters2[i];
                if (i < slotCenters2.Length - 1)
                    Box($"SC_Div_{i}", V(9.5f, Y, z + 3.5f), V(DN_X, LD_H, 0.15f), hull);
                Box($"SC_Bed_{i}", V(DN_X, -6.65f, z), V(3, 0.3f, 2.5f), couch);
                Box($"SC_BedFrame_{i}", V(DN_X, -6.8f, z), V(3.1f, 0.15f, 2.6f), darkWood);
                Box($"SC_Pillow_{i}", V(14.2f, -6.5f, z), V(0.7f, 0.12f, 2f), Mat(new Color(0.85f, 0.85f, 0.9f)));
                Box($"SC_Night_{i}", V(11f, -6.65f, z + 1.8f), V(0.6f, 0.5f, 0.6f), darkWood);
                Box($"SC_Dresser_{i}", V(5f, -6.4f, z + 2.6f), V(1.2f, 1.2f, 0.5f), darkWood);
                PtLight($"SC_Light_{i}", V(9.5f, CY - 0.3f, z), 0.05f, new Color(1f, 0.9f, 0.75f), 0.8f, 5f);
            }
            Box("SC_EndBow", V(9.5f, Y, LD_BOW - 31f), V(DN_X, LD_H, 0.15f), hull);
        }

        /// <summary>
        /// Builds a corridor wall at x from zStart to zEnd with a 2.5-wide doorway centred on each
        /// doorZ entry. The entries must be ascending and at least 2.5 apart for every gap to get a
        /// segment. A gap of 0.05 or less, including a negative one from overlapping or unsorted
        /// entries, is skipped rather than built with a bad size.
        /// </summary>
        private void CorridorWall(float x, float[] doorZ, string prefix, float zStart, float zEnd)
        {
            // cursor is the z where the next solid segment starts; after each door it jumps to
            // that door's far edge.
            float cursor = zStart;
            for (int i = 0; i < doorZ.Length; i++)
            {
                float dzA = doorZ[i] - 1.25f, dzB = doorZ[i] + 1.25f;
                // For example, with zStart -24 and a first door at -20.5, dzA is -21.75 and sh is
                // 2.25. The segment is then centred at -22.875, and cursor becomes -19.25.
                float sh = dzA - cursor;
                if (sh > 0.05f)
                    Box($"{prefix}_Seg{i}", V(x, -4.75f, (cursor + dzA) / 2f), V(0.15f, LD_H, sh), hull);
                // A 1-tall lintel centred at y -3 spans each doorway and is created even when the
                // preceding segment is skipped.
                Box($"{prefix}_DH{i}", V(x, -3f, doorZ[i]), V(0.15f, 1f, 2.5f), hull);
                cursor = dzB;
            }
            // The last segment runs from the final door's far edge to zEnd; for a last door at 28,
            // it starts at 29.25.
            float seg = zEnd - cursor;
            if (seg > 0.05f) Box($"{prefix}_SegEnd", V(x, -4.75f, (cursor + zEnd) / 2f), V(0.15f, LD_H, seg), hull);
        }

        // ---------------- ENGINE ROOM (aft station) ----------------
        private void BuildEngineRoom()
        {
            const float CY = -2.5f;

            // This divider at z -24 is where the corridor walls and carpet begin.
            WallZ("ER_Div", -24f, -BEAM, BEAM, -7f, LD_H, 3f, 3.4f, new float[] { 0f }, 0.15f);
            Material engine = Mat(new Color(0.30f, 0.30f, 0.32f));
            // Four engines stand in a 2x2 grid at x ±7 and z -28 and -32.5, sharing the single
            // material created above.
            Box("Engine1", V(-7, -6.1f, -28), V(4, 1.8f, 3.5f), engine);
            Box("Engine2", V(7, -6.1f, -28), V(4, 1.8f, 3.5f), engine);
            Box("Engine3", V(-7, -6.1f, -32.5f), V(4, 1.8f, 3.5f), engine);
            Box("Engine4", V(7, -6.1f, -32.5f), V(4, 1.8f, 3.5f), engine);
            Box("Generator_P", V(-13, -6.25f, -26f), V(2, 1.5f, 2), engine);
            Box("Generator_S", V(DN_X, -6.25f, -26f), V(2, 1.5f, 2), engine);
            // Five vertical pipes run at x -6, -3, 0, 3 and 6, close to the stern at z -34.5.
            for (int i = 0; i < 5; i++)
                Cyl($"Pipe_V_{i}", V(-6f + i * 3f, -4.7f, -34.5f), 0.08f, 4.4f, chrome);
            // The red light at z -29.5 hangs between the two engine rows, and the white light at z
            // -25.5 nearer the divider.
            PtLight("ER_Light_Red", V(0, CY - 0.5f, -29.5f), 0.1f, new Color(1f, 0.2f, 0.1f), 1.2f, 10f);
            PtLight("ER_Light_White", V(0, CY - 0.3f, -25.5f), 0.08f, new Color(0.9f, 0.9f, 1f), 1f, 8f);
        }

        // ---------------- MEDICAL BAY ----------------
        private void BuildMedicalBay()
        {
            // DIV_X is the same x as the port cabin dividers.
            const float DIV_X = -9.5f;
            // z 11 is 7.5 + 3.5, the forward edge of the last port cabin slot, so the medical bay
            // starts where the cabins end.
            Box("Med_Div_Stern", V(DIV_X, -4.75f, 11f), V(DN_X, LD_H, 0.15f), hull);
            Box("Med_Div_Bow", V(DIV_X, -4.75f, LD_BOW - 13f), V(DN_X, LD_H, 0.15f), hull);
            Box("Med_Bed", V(-12f, -6.45f, BEAM), V(3, 0.12f, 1.5f), Mat(new Color(0.9f, 0.9f, 0.95f)));
            Box("Med_BBase", V(-12f, -6.7f, BEAM), V(3, 0.4f, 1.5f), chrome);
            Box("Med_Cab", V(-4.5f, -5.8f, 20f), V(1.5f, 2, 0.8f), hull);
            // The desk top at about -6.22 rests on the chrome base centred at -6.6.
            Box("Med_Desk", V(-8f, -6.2200003f, 12.8f), V(2.2f, 0.06f, 1.2f), Mat(new Color(0.9f, 0.9f, 0.95f)));
            Box("Med_DeskL", V(-8f, -6.6f, 12.8f), V(2, 0.7f, 1), chrome);
            PtLight("Med_Light", V(-9.5f, -3f, BEAM), 0.08f, new Color(0.9f, 0.95f, 1f), 1.2f, 8f);
        }
    }
}
