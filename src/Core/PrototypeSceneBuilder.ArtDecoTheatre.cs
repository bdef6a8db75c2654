/*
 * Builds the Art Deco theatre level from primitives placed by the class's shared helpers (Box,
 * Cyl, Ramp, EpisodeWallZ/X, EpisodeDesk, PtLight and others) at hard-coded coordinates.
 * BuildArtDecoTheatre first sets the player spawn in the lobby. It then makes a palette of
 * materials local to this level and uses it alongside class-wide materials such as marble, carpet
 * and darkWood. Geometry is laid out zone by zone, from the lobby in the south through the
 * auditorium, stage, sunken crossover and backstage rooms in the north, with loops generating
 * repeated seats, steps and bulbs. It ends by appending thirty NPC spawn points to the shared
 * _environmentNpcSpawns list rather than replacing its contents.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Writes _playerSpawn, appends to _environmentNpcSpawns and parents detail pieces to
        /// _root. Every position goes through V, so all coordinates below share one frame with y as
        /// height.
        /// </summary>
        private void BuildArtDecoTheatre()
        {
            // Art Deco Theatre. Stage is north (+z), audience house south.
            _playerSpawn = V(0f, 0f, -49f);

            // Each Mat call here creates a fresh material for this level only.
            var velvet = Mat(new Color(0.32f, 0.025f, 0.045f));
            var seat = Mat(new Color(0.46f, 0.045f, 0.065f));
            var gold = Mat(new Color(0.76f, 0.52f, 0.15f));
            var obsidian = Mat(new Color(0.025f, 0.025f, 0.035f));
            var marbleAlt = Mat(new Color(0.73f, 0.63f, 0.48f));
            var stageWood = Mat(new Color(0.28f, 0.12f, 0.065f));
            var catwalk = Mat(new Color(0.19f, 0.22f, 0.24f));
            var brass = Mat(new Color(0.48f, 0.32f, 0.08f));
            var safetySteel = Mat(new Color(0.19f, 0.21f, 0.23f));
            var archiveGreen = Mat(new Color(0.1f, 0.27f, 0.23f));
            var paleSage = Mat(new Color(0.78f, 0.83f, 0.8f));
            var reliquaryColor = Mat(new Color(0.08f, 0.46f, 0.5f));
            // fireGlass has alpha .24, and MakeTransparent is applied right after creation, before
            // the glass boxes below use the material.
            var fireGlass = Mat(new Color(0.46f, 0.66f, 0.72f, 0.24f));
            MakeTransparent(fireGlass);

            // ---------------------------------- Building Shell
            Box("LobbyFloor", V(0f, 0f, -45f), V(72f, .22f, BEAM), marble, true);
            Box("AuditoriumFloor", V(0f, 0f, -18f), V(54f, .22f, 38f), carpet, true);
            Box("PitApronWest", V(-20.5f, 0f, LD_H), V(DN_X, .22f, 7f), carpet, true);
            Box("PitApronEast", V(20.5f, 0f, LD_H), V(DN_X, .22f, 7f), carpet, true);
            Box("WestSideCorridorFloor", V(-31.5f, 0f, -.5f), V(9f, .22f, 73f), darkWood, true);
            Box("EastSideCorridorFloor", V(31.5f, 0f, -14.5f), V(9f, .22f, 45f), darkWood, true);
            Box("StageFloor", V(0f, .125f, 19.5f), V(48f, .25f, 23f), stageWood, true);
            Box("FlyRailFloor", V(-30.5f, .125f, 19.5f), V(11f, .25f, 23f), catwalk, true);
            Box("PropVaultFloor", V(30.5f, 0f, 14.5f), V(11f, .22f, DN_X), tile, true);
            Box("DressingCorridorFloor", V(30.5f, 0f, 28f), V(11f, .22f, SUN), darkWood, true);
            Box("ArchiveFloor", V(-29f, 0f, 42f), V(SUN, .22f, BEAM), archiveGreen, true);
            Box("DimmerRoomFloor", V(-15.5f, 0f, 42f), V(DN_X, .22f, BEAM), catwalk, true);
            Box("CostumeWorkroomFloor", V(26f, 0f, 42.5f), V(20f, .22f, 15f), darkWood, true);
            Box("BackstageCorridorFloor", V(0f, 0f, LD_BOW), V(32f, .22f, 8f), catwalk, true);
            Box("OrchestraPitFloor", V(0f, -1.3f, LD_H), V(28f, .20f, 7f), darkWood, true);
            Box("LowerCrossoverFloor", V(0f, -3.3f, 21f), V(48f, .20f, SUN), brass, true);
            Box("BasementRouteFloor", V(-28f, -3.3f, -4.5f), V(7f, .20f, 51f), brass, true);
            Box("ProjectionBoothFloor", V(0f, 4.48f, -30f), V(20f, .24f, 10f), darkWood, true);
            Box("BoxCAndDPlatform", V(-30f, 2.48f, -2f), V(6f, .24f, 20f), darkWood, true);
            Box("BoxAPlatform", V(30f, 2.48f, -2f), V(6f, .24f, 20f), darkWood, true);

            // The fourth argument matches the top of the floor each wall stands on: 0 at ground
            // level, 4.6 for the booth, .25 for the stage and -3.2 underground. The float array
            // holds positions along the wall's run, each inside its start and end, for example
            // -18, 0 and 18 within -36 to 36.
            EpisodeWallZ("LobbySouth", -53f, -36f, 36f, 0f, 7.5f, LD_H, 4f, new[] { -18f, 0f, 18f }, marbleAlt, .24f);
            EpisodeWallZ("LobbyAuditoriumDoors", -37f, -36f, 36f, 0f, 7.5f, LD_H, 4f, new[] { -16f, 0f, BEAM }, velvet, .24f);
            EpisodeWallX("TheatreWestOuter", -36f, -53f, 50f, 0f, 8f, 4f, 4f, new[] { -44f, 34f }, marbleAlt, .24f);
            EpisodeWallX("TheatreEastOuter", 36f, -53f, 50f, 0f, 8f, 4f, 4f, new[] { -44f, 34f }, marbleAlt, .24f);
            EpisodeWallZ("BackstageNorth", 50f, -36f, 36f, 0f, 8f, LD_H, 4f, new[] { -29f, 0f, 26f }, obsidian, .24f);

            // ---------------------------------- Lobby and foyer
            for (int i = 0; i < 8; i++)
            {
                // x runs from -31.5 to 31.5 in steps of 9. Even i gets gold and odd i gets
                // obsidian, so the bands alternate starting with gold.
                var x = -31.5f + i * 9f;
                Box($"LobbyTerrazzoBand_{i}", V(x, .13f, -45f), V(3.5f, .035f, SUN), i % 2 == 0 ? gold : obsidian, false);
            }
            for (int i = 0; i < 6; i++)
            {
                // Six pillars at x -27.5, -16.5, -5.5, 5.5, 16.5 and 27.5, placed symmetrically
                // about the centre line.
                var x = -27.5f + i * 11f;
                Box($"LobbyGoldPillar_{i}", V(x, 3.5f, -38f), V(.55f, 7f, .55f), gold, true);
            }

            EpisodeDesk("LobbyCustomsDesk", V(15f, 0f, -49f), darkWood, 0f);
            EpisodeDesk("LobbyMedicalStation", V(3f, 0f, -48.5f), paleSage, 0f);
            EpisodeDesk("LobbyBar", V(-31.5f, 0f, -45f), darkWood, 90f);
            EpisodeShelf("LobbyBackBar", V(-34.5f, 0f, -45f), darkWood, 90f);

            Cyl("LobbyChandelierRing", V(0f, 6.4f, -45f), 4.2f, .2f, gold, false, true);
            for (int i = 0; i < 12; i++)
            {
                // The bulbs sit on the same 4.2 radius as the ring, 30 degrees apart. For example,
                // i = 3 gives angle π/2, which puts the bulb at (0, 6, -40.8).
                var angle = i * Mathf.PI * 2f / 12f;
                Bulb($"LobbyChandelierBulb_{i}", V(Mathf.Cos(angle) * 4.2f, 6f, -45f + Mathf.Sin(angle) * 4.2f), .14f, new Color(1f, .67f, .25f));
            }
            Box("ChandelierReleaseAnchor", V(-8f, 3.2f, -51.5f), V(2.2f, 3.4f, .35f), safetySteel, true);
            EpisodeDesk("BrakeRecoveryTable", V(-8f, 0f, -49.8f), darkWood, 180f);

            // ---------------------------------- Auditorium, boxes and pit
            var columnZ = new[] { -21f, -16f, -11f, -6f, 6f, 11f, BEAM, 21f };
            // Rows sit at z -30, -24.4, -18.8, -13.2, -7.6 and -2. The values in columnZ are used
            // as x coordinates.
            for (int r = 0; r < 6; r++)
            {
                var z = -30f + r * 5.6f;
                for (int c = 0; c < columnZ.Length; c++)
                {
                    var x = columnZ[c];
                    // The skips compare exact literals taken from columnZ, so they match reliably.
                    // Because names keep the column index c, a skipped seat leaves a gap in the
                    // numbering: AuditoriumSeat_0_0 and AuditoriumSeat_0_1 are never created.
                    if (r == 0 && (x == -21f || x == -16f)) continue;
                    if (r == 1 && x == -6f) continue;
                    if (r == 2 && x == 6f) continue;
                    Box($"AuditoriumSeat_{r}_{c}", V(x, .55f, z), V(2.1f, 1f, 1.65f), seat, true);
                    Box($"AuditoriumSeatBack_{r}_{c}", V(x, 1.18f, z + .62f), V(2.1f, 1.25f, .25f), velvet, true);
                }
            }
            Box("CenterAisleRunner", V(0f, .13f, -17.5f), V(WALL_H, .035f, 37f), seat, false);
            Ramp("WestBoxRamp", V(-31f, 0f, -23f), V(-31f, 2.6f, -12f), 3.2f);
            Ramp("EastBoxRamp", V(31f, 0f, -23f), V(31f, 2.6f, -12f), 3.2f);
            for (int i = 0; i < 13; i++)
            {
                // t is i / 12, so the last of the 13 steps reaches the platform top.
                var t = i / 12f;
                var z = Mathf.Lerp(-23f, -12f, t);
                var rise = Mathf.Lerp(0f, 2.6f, t);
                // Each step is centred at half its rise with height equal to the rise, so it fills
                // from the floor up. For i = 0 the rise is 0 and Max gives a .12 slab. For i = 6,
                // t is .5, z is -17.5 and rise is 1.3.
                Box($"WestBoxStep_{i}", V(-31f, rise * .5f, z), V(3.2f, Mathf.Max(.12f, rise), .72f), darkWood, true);
                Box($"EastBoxStep_{i}", V(31f, rise * .5f, z), V(3.2f, Mathf.Max(.12f, rise), .72f), darkWood, true);
            }
            // The inner guards at ±27.1 and outer guards at ±33 bracket the box platforms, which
            // span 27 to 33. Centred at 3.35 with height 1.5, each guard runs from 2.6, the
            // platform top, up to 4.1.
            Box("WestBoxGuard", V(-27.1f, 3.35f, -2f), V(.18f, 1.5f, 20f), gold, true);
            Box("EastBoxGuard", V(27.1f, 3.35f, -2f), V(.18f, 1.5f, 20f), gold, true);
            Box("WestBoxOuterGuard", V(-33f, 3.35f, -2f), V(.18f, 1.5f, 20f), marbleAlt, true);
            Box("EastBoxOuterGuard", V(33f, 3.35f, -2f), V(.18f, 1.5f, 20f), marbleAlt, true);

            Ramp("ProjectionBoothRamp", V(SS_AFT, 0f, -36f), V(-10.5f, 4.6f, -30f), 3.4f);
            // Same fill-from-floor pattern as the box steps, but 18 steps with t = i / 17. The
            // last step's height is 4.6, so it meets the booth floor top at the ramp's upper end.
            for (int i = 0; i < 18; i++)
            {
                var t = i / 17f;
                var pos = Vector3.Lerp(V(SS_AFT, 0f, -36f), V(-10.5f, 4.6f, -30f), t);
                Box($"ProjectionStep_{i}", V(pos.x, pos.y * .5f, pos.z), V(3.4f, Mathf.Max(.12f, pos.y), .6f), darkWood, true);
            }
            EpisodeWallZ("ProjectionBoothBack", LD_STERN, -10f, 10f, 4.6f, 4.2f, 3.5f, 3.1f, new[] { -7f }, obsidian, .24f);
            EpisodeWallX("ProjectionBoothWest", -10f, LD_STERN, -25f, 4.6f, 4.2f, 3.5f, 3.1f, new[] { -30f }, obsidian, .24f);
            EpisodeWallX("ProjectionBoothEast", 10f, LD_STERN, -25f, 4.6f, 4.2f, 3.5f, 3.1f, new[] { -30f }, obsidian, .24f);
            // The glass spans y 4.6 to 8.8 and the guard spans 4.6 to 5.9, so both start at the
            // booth floor top.
            Box("ProjectionBoothGlass", V(0f, 6.7f, -25f), V(20f, 4.2f, .08f), fireGlass, false);
            Box("ProjectionBoothGuard", V(0f, 5.25f, -25.1f), V(20f, 1.3f, .16f), gold, true);
            EpisodeDesk("ProjectionConsole", V(0f, 4.6f, -26.7f), obsidian, 0f);
            Box("MaintenanceRepeaterMap", V(8.8f, 6.7f, -32f), V(.08f, 2.2f, 2.8f), Glow(new Color(.3f, .75f, 1f)), false);

            // ---------------------------------- Stage and cue vault
            Ramp("PitRampWest", V(-16f, 0f, 1.5f), V(-13f, -1.2f, LD_H), 3f);
            Ramp("PitRampEast", V(BEAM, 0f, 1.5f), V(DN_X, -1.2f, LD_H), 3f);
            Box("PitGuardFront", V(0f, .65f, 1.1f), V(28f, 1.3f, .18f), gold, true);
            var standX = new[] { -10f, -6f, 6f, 10f };
            for (int i = 0; i < standX.Length; i++)
            {
                EpisodeDesk($"MusicStand_{i}", V(standX[i], -1.2f, 5f), obsidian, 0f);
            }
            Box("ProsceniumTop", V(0f, 7f, 8.2f), V(52f, 2f, 1.3f), gold, true);
            Box("ProsceniumLeft", V(-25f, 3.6f, 8.2f), V(2.2f, 7.2f, 1.3f), gold, true);
            Box("ProsceniumRight", V(25f, 3.6f, 8.2f), V(2.2f, 7.2f, 1.3f), gold, true);
            Box("IronFireCurtainLeft", V(-12.25f, 3.25f, 8.65f), V(20.5f, 5.9f, .48f), safetySteel, true);
            Box("IronFireCurtainRight", V(12.25f, 3.25f, 8.65f), V(20.5f, 5.9f, .48f), safetySteel, true);
            Box("IronCurtainHazardLeft", V(-12.25f, .35f, 8.38f), V(20.5f, .22f, .08f), gold, false);
            Box("IronCurtainHazardRight", V(12.25f, .35f, 8.38f), V(20.5f, .22f, .08f), gold, false);
            // Two passes at +45 and -45 degrees rotate a pair of thin bars into an X at each mark.
            // The rotation is set on the object Detail returns, after creation. The blue mark
            // calls Mat inside the loop, so each pass creates its own material.
            foreach (var angle in new[] { 45f, -45f })
            {
                Detail(_root, "FatalGoldX", V(0f, .29f, 8.65f), V(1.8f, .025f, .13f), gold).transform.localRotation = Quaternion.Euler(0f, angle, 0f);
                Detail(_root, "ApprovedBlueMark", V(20f, .15f, 6.1f), V(1.8f, .025f, .13f), Mat(new Color(.15f, .52f, .85f))).transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            }
            // A body-shaped marker of a box plus a sphere head, placed just north of the fire
            // curtain line.
            Box("BeatriceBodyMark", V(0f, .42f, 9.3f), V(.72f, .18f, 2.1f), velvet, false);
            Sph("BeatriceBodyMarkHead", V(0f, .44f, 10.6f), .34f, velvet);
            Cyl("GhostLightStand", V(0f, 1.4f, 22f), .08f, 2.6f, chrome, false, true);
            PtLight("GhostLight", V(0f, 2.8f, 22f), .18f, new Color(.74f, .87f, 1f), 2.2f, DN_X);
            Box("StageProjectionScreenAnchor", V(0f, 5.7f, 30.5f), V(24f, 7f, .18f), Mat(new Color(.32f, .34f, .36f)), false);
            EpisodeDesk("AuditoriumListeningTable", V(-1.4f, 0f, -7f), darkWood, 0f);
            EpisodeDesk("PromptDesk", V(-22f, .25f, 15f), darkWood, 90f);
            Box("PromptMonitor", V(-23.2f, 1.55f, 15f), V(.22f, 1.3f, 1.8f), Glow(new Color(.18f, .68f, 1f)), false);
            // Base height .25 matches the stage floor top.
            EpisodeWallZ("StageBack", 31f, -24f, 24f, .25f, 6.5f, 4f, 3.5f, new[] { -17f, 0f, 17f }, obsidian, .24f);
            EpisodeWallZ("BackstageArchiveDivide", 38f, -22f, BEAM, 0f, 6f, 4f, 3.5f, new[] { -16f, 0f, SS_X }, catwalk, .24f);
            EpisodeWallZ("LowerCrossoverSouth", SUN, -24f, 24f, -3.2f, 3f, 3.4f, 2.5f, new[] { -22f, 22f }, brass, .24f);
            EpisodeWallZ("LowerCrossoverNorth", 28f, -24f, 24f, -3.2f, 3f, 3.4f, 2.5f, new[] { -22f, 22f }, brass, .24f);
            EpisodeWallX("BasementRouteWest", -31.5f, -29f, 20f, -3.2f, 3f, 3.4f, 2.5f, new[] { -21f }, brass, .24f);
            EpisodeWallX("BasementRouteEast", -24.5f, -29f, 20f, -3.2f, 3f, 3.4f, 2.5f, new[] { SS_AFT, 18f }, brass, .24f);
            // These ramps link upper levels to the crossover at -3.2. The fly rail ramp starts at
            // .25 because the fly rail floor is stage height.
            Ramp("ProjectionToBasementRamp", V(-32f, 0f, -29f), V(-28f, -3.2f, SS_AFT), 3.2f);
            Ramp("FlyRailToCrossoverRamp", V(-29f, .25f, 20f), V(-23f, -3.2f, 20f), 3.2f);
            Ramp("PropVaultToCrossoverRamp", V(29f, 0f, 20f), V(23f, -3.2f, 20f), 3.2f);
            // Centred at -.1 with height .2, it spans -.2 to 0, directly under the ground-level
            // floors above the crossover.
            Box("LowerCrossoverCeiling", V(0f, -.1f, 21f), V(48f, .2f, SUN), obsidian, true);
            Box("CrossoverGoldDustTrail", V(-12f, -3.17f, 21f), V(17f, .035f, 1.2f), gold, false);
            Box("LowerRepeaterLR2", V(-22.8f, -1.8f, 15f), V(.2f, 1.8f, 2.1f), safetySteel, true);
            Box("LowerRepeaterGlow", V(-22.65f, -1.7f, 15f), V(.05f, .8f, 1.1f), Glow(new Color(.34f, .75f, 1f)), false);

            for (int i = 0; i < 8; i++)
            {
                // Despite its name, x here feeds the z coordinate, giving lines from z 10.5 to
                // 29.4 every 2.7.
                var x = 10.5f + i * 2.7f;
                Cyl($"FlyLine_{i}", V(-34.2f, 4.1f, x), .045f, 7.6f, chrome, false, true);
                // i % 2 adds 0 or 1, so the counterweights alternate between heights 2.6 and 3.6.
                Box($"Counterweight_{i}", V(-32.7f, 2.6f + i % 2, x), V(.65f, 1.6f, .55f), safetySteel, true);
            }
            EpisodeDesk("FlyRailControl", V(-27f, .25f, SUN), safetySteel, 90f);
            Box("ManualF1Release", V(-25.4f, 1.9f, SUN), V(.22f, 2.8f, 1.4f), gold, true);
            Box("OpticalSafetyEmitter", V(-25.2f, 1f, 10.5f), V(.18f, .8f, .8f), safetySteel, false);
            Box("BridgedOpticalSensorAnchor", V(-25.05f, 1.05f, 10.5f), V(.08f, .18f, .65f), gold, false);
            Box("FlyRailFireAnchor", V(-29f, .35f, 26f), V(5f, .2f, 1f), Mat(new Color(.25f, .07f, .025f)), false);
            Cyl("BurnedCueReelAnchor", V(-26.2f, .85f, 26f), .55f, .25f, safetySteel, false, true);

            // These three walls, plus the east outer wall at x 36, frame x 25 to 36 and z 8 to 21.
            // The x range matches the prop vault floor, which is centred at 30.5 with width 11.
            EpisodeWallZ("PropVaultSouth", 8f, 25f, 36f, 0f, 6f, 3.5f, 3.4f, new[] { 30f }, paleSage, .24f);
            EpisodeWallZ("PropVaultNorth", 21f, 25f, 36f, 0f, 6f, 3.5f, 3.4f, new[] { 30f }, paleSage, .24f);
            EpisodeWallX("PropVaultWest", 25f, 8f, 21f, 0f, 6f, 3.5f, 3.4f, new[] { SUN }, paleSage, .24f);
            Box("PropVaultRollingRack", V(26.3f, 1.5f, 18f), V(1.8f, 3f, 4.2f), catwalk, true);
            Box("NellAttackAnchor", V(26.2f, .18f, 17.8f), V(1.2f, .1f, .6f), velvet, false);
            Box("ReliquaryDisplayBase", V(34f, .65f, 10.6f), V(2.7f, 1.2f, 2.7f), reliquaryColor, true);
            // The glass case spans y .75 to 3.05 and is .1 wider than the base, which spans .05 to
            // 1.25. The reliquary inside spans about .83 to 2.08, so it sits within both.
            Box("ReliquaryDisplayGlass", V(34f, 1.9f, 10.6f), V(2.8f, 2.3f, 2.8f), fireGlass, false);
            Box("SaintOrraReliquary", V(34f, 1.45f, 10.6f), V(.75f, 1.25f, .45f), gold, false);
            Box("MeridianCrateFoam", V(34f, .35f, 19f), V(2.8f, .35f, 2.1f), paleSage, false);

            // ---------------------------------- Dressing, archive and emergency route
            EpisodeWallZ("DressingCostumeDivide", LD_BOW, BEAM, 36f, 0f, 6f, 3.5f, 3.4f, new[] { 22f, 31f }, marbleAlt, .24f);
            for (int i = 0; i < 3; i++)
            {
                // Mirrors and bulbs share z 24, 28 and 32, one bulb per mirror.
                Box($"DressingMirror_{i}", V(35.82f, 2.1f, 24f + i * 4f), V(.05f, 2.5f, 2f), fireGlass, false);
                PtLight($"DressingBulb_{i}", V(35.5f, 3.8f, 24f + i * 4f), .1f, new Color(1f, .73f, .45f), 1f, 7f);
            }
            // Tables, racks and shelves line up at z 48, just inside the north wall at z 50.
            for (int i = 0; i < 3; i++) EpisodeDesk($"CostumeCuttingTable_{i}", V(18f + i * 7f, 0f, 48f), darkWood, 0f);
            for (int i = 0; i < 3; i++) Box($"DimmerRack_{i}", V(-20.2f + i * LD_H, 1.6f, 48f), V(3.2f, 3.2f, 1.5f), catwalk, true);
            for (int i = 0; i < 4; i++) EpisodeShelf($"TheatreArchiveShelf_{i}", V(-34f + i * 3.8f, 0f, 48f), darkWood, 0f);
            EpisodeDesk("ArchiveInquiryTable", V(-24f, 0f, 37f), archiveGreen, 90f);
            EpisodeDesk("StageDoorDesk", V(LD_BOW, 0f, 30.5f), darkWood, 90f);

            // ---------------------------------- Practical lighting
            PtLight("LobbyPracticalWest", V(-17f, 6.5f, -45f), .09f, new Color(1f, .64f, .26f), 2.3f, 18f);
            PtLight("LobbyPracticalEast", V(17f, 6.5f, -45f), .09f, new Color(1f, .64f, .26f), 2.3f, 18f);
            PtLight("AuditoriumHouseWest", V(-14f, 6.8f, -16f), .08f, new Color(.9f, .3f, .2f), 1.6f, 20f);
            PtLight("AuditoriumHouseEast", V(14f, 6.8f, -16f), .08f, new Color(.9f, .3f, .2f), 1.6f, 20f);
            PtLight("GoldXFollowSpot", V(0f, 7.2f, 3f), .12f, new Color(1f, .78f, .42f), 3f, 19f);
            PtLight("ProjectionPractical", V(0f, 8f, -30f), .08f, new Color(.72f, .8f, 1f), 1.8f, DN_X);
            PtLight("FlyRailPractical", V(-30f, 5.4f, 19f), .08f, new Color(1f, .58f, .22f), 2.1f, BEAM);
            PtLight("PropVaultPractical", V(31f, 5f, 15f), .08f, new Color(.82f, .94f, 1f), 2.1f, SUN);
            PtLight("ReliquaryPractical", V(34f, 4.2f, 10.5f), .07f, new Color(.55f, 1f, .92f), 1.4f, 8f);
            PtLight("DressingPractical", V(31f, 4.7f, 28f), .08f, new Color(1f, .72f, .46f), 1.8f, DN_X);
            PtLight("CostumePractical", V(26f, 5.2f, 42f), .08f, new Color(1f, .84f, .62f), 2f, BEAM);
            PtLight("ArchivePractical", V(-29f, 5.1f, 42f), .08f, new Color(.62f, .9f, .75f), 1.8f, SUN);
            PtLight("DimmerPractical", V(-15f, 5f, 42f), .08f, new Color(.45f, .72f, 1f), 1.8f, DN_X);
            PtLight("LowerCrossoverPracticalWest", V(-15f, -1f, 21f), .07f, new Color(1f, .55f, .18f), 1.4f, SS_X);
            PtLight("LowerCrossoverPracticalEast", V(15f, -1f, 21f), .07f, new Color(1f, .55f, .18f), 1.4f, SS_X);

            // The heights match the floor tops set above: 2.6 on the box platforms, 4.6 in the
            // booth, .25 on stage, -1.2 in the pit and 0 elsewhere. There are thirty points,
            // written as five rows of six.
            _environmentNpcSpawns.AddRange(new Vector3[]
            {
                V(-30f, 2.6f, -8f), V(-4f, 4.6f, -30f), V(4f, 4.6f, -30f), V(2f, 0.25f, DN_X), V(-6f, 0f, -25f), V(28f, 0f, DN_X),
                V(21f, 0f, 42f), V(SS_AFT, .25f, 11f), V(-16f, 0f, 42f), V(-30f, 2.6f, -2f), V(-7f, 0f, -45f), V(11f, 0f, -45f),
                V(33f, 0f, DN_X), V(-17f, 0.25f, BEAM), V(30f, 0f, 27f), V(0f, -1.2f, 4f), V(18f, 0f, -42f), V(30f, 2.6f, -8f),
                V(-27f, 0f, -45f), V(30f, 0f, 18f), V(33f, 0f, 34f), V(-8f, 4.6f, -26f), V(7f, 0f, -18f), V(-22f, 0f, -41f),
                V(30f, 0f, 43f), V(-29f, 0f, 42f), V(30f, 2.6f, -2f), V(-28f, 0f, -39f), V(3f, 0f, -41f), V(-30f, 2.6f, 5f)
            });
        }
    }
}
