/*
 * Builds a three-level Venetian palazzo into the scene and records where the player and ambient
 * NPCs start. The basement floor tops out at y -6, the main floor at y 0 and the upper floor at y
 * 7. Materials are created first, then canals, floors, ceilings, walls with doorways, props and
 * lights. A local stair builder joins the levels. The method writes the shared `_playerSpawn`
 * field and appends to the shared `_environmentNpcSpawns` list, which the rest of the partial
 * class works from.
 */
namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Geometry is created purely by helper calls in one fixed sequence. `_playerSpawn` is
        /// overwritten, but `_environmentNpcSpawns` is only appended to with `AddRange` and never
        /// cleared here, so running this method twice on the same instance doubles every NPC spawn
        /// entry.
        /// </summary>
        private void BuildVenetianPalazzo()
        {
            // y 0 is the top face of the main floor slabs: centre -0.13 plus half of 0.26
            // thickness. x -4, z -24 lies inside the arrival area covered by `ArrivalCeiling`,
            // which spans x -14..14 and z -40..-14.
            _playerSpawn = V(-4f, 0f, -24f);
            var ochre = Mat(new UnityEngine.Color(0.61f, 0.31f, 0.22f));
            var stucco = Mat(new UnityEngine.Color(0.8f, 0.73f, 0.59f));
            var marbleMat = Mat(new UnityEngine.Color(0.72f, 0.72f, 0.67f));
            var chapelGreen = Mat(new UnityEngine.Color(0.12f, 0.3f, 0.27f));
            var lacquer = Mat(new UnityEngine.Color(0.16f, 0.29f, 0.42f));
            var crimson = Mat(new UnityEngine.Color(0.37f, 0.035f, 0.05f));
            // Glass and water are the only colours here with alpha below 1. Their alpha is meant
            // to show only after `MakeTransparent` runs on them further down.
            var glass = Mat(new UnityEngine.Color(0.018f, 0.045f, 0.075f, 0.62f));
            var water = Mat(new UnityEngine.Color(0.02f, 0.19f, 0.24f, 0.68f));
            var dark = Mat(new UnityEngine.Color(0.28f, 0.31f, 0.3f));
            var wood = Mat(new UnityEngine.Color(0.40f, 0.25f, 0.14f));
            var copper = Mat(new UnityEngine.Color(0.18f, 0.24f, 0.25f));
            var safetyBrass = Mat(new UnityEngine.Color(0.69f, 0.47f, 0.14f));

            // Local stair builder that closes over `safetyBrass`, so guard posts are brass
            // whatever `material` the caller passes. Each step is a solid block rising from a
            // common support level, flanked by two guard posts; a ramp is then laid along the same
            // line.
            void BuildPalazzoStair(string prefix, UnityEngine.Vector3 from, UnityEngine.Vector3 to,
                float width, UnityEngine.Material material)
            {
                // Only the horizontal distance sets how many treads there are and how deep they
                // are. The vertical change is spread over the treads by interpolation below.
                var horizontal = V(to.x - from.x, 0f, to.z - from.z);
                var length = horizontal.magnitude;
                var direction = horizontal.normalized;
                // `side` is the travel direction turned 90 degrees in the XZ plane. For travel
                // along +z it is (-1, 0, 0); it is used to push the guard posts left and right of
                // the treads.
                var side = V(-direction.z, 0f, direction.x);
                // At least 12 treads, otherwise one per 0.70 units of run. Example:
                // `FamilyCryptStair` runs 19.8 horizontally, so ceil(19.8 / 0.70) = ceil(28.29) =
                // 29 treads.
                var steps = UnityEngine.Mathf.Max(12, UnityEngine.Mathf.CeilToInt(length / 0.70f));
                // Atan2 with x first gives 0 degrees for travel toward +z and 90 for travel toward
                // +x. All three stairs in this method run along z, so their yaw is 0 or 180.
                var yaw = UnityEngine.Mathf.Atan2(direction.x, direction.z) * UnityEngine.Mathf.Rad2Deg;
                // Every tread extends down to 0.18 below the lower endpoint, so treads are stacked
                // solid columns with no gap underneath. For the crypt stair from y 0 to y -6 this
                // is -6.18.
                var supportTop = UnityEngine.Mathf.Min(from.y, to.y) - 0.18f;
                // Adding 0.05 to the per-step depth makes neighbouring treads overlap slightly, so
                // no seam opens between them after rotation. Crypt stair example: 19.8 / 29 + 0.05
                // ≈ 0.733.
                var depth = length / steps + 0.05f;
                for (var step = 0; step < steps; step++)
                {
                    // `start` and `end` are this tread's fractions of the run. For step 0 of 29
                    // they are 0 and 1/29.
                    float start = (float)step / steps, end = (step + 1f) / steps;
                    var middle = (start + end) * 0.5f;
                    var center = UnityEngine.Vector3.Lerp(from, to, middle);
                    // The upper face takes the height at the tread's far end along from→to. For
                    // the descending crypt stair, step 0 gets top = Lerp(0, -6, 1/29) ≈ -0.207.
                    var top = UnityEngine.Mathf.Lerp(from.y, to.y, end);
                    // The 0.18 floor keeps the lowest tread from collapsing to zero height. On the
                    // crypt stair's last step, top is -6, so -6 - (-6.18) = 0.18 exactly.
                    var height = UnityEngine.Mathf.Max(0.18f, top - supportTop);
                    // Centring at `supportTop` plus half the height makes the block span exactly
                    // from `supportTop` up to `top`.
                    var tread = Box(prefix + "_Step_" + step,
                        V(center.x, supportTop + height * 0.5f, center.z),
                        V(width, height, depth), material, true);
                    tread.transform.rotation = UnityEngine.Quaternion.Euler(0f, yaw, 0f);
                    foreach (var guardSide in new[] { -1f, 1f })
                    {
                        // The post centre sits half the tread width plus 0.08 out, which equals
                        // half the 0.16 post thickness, so each post's inner face touches the
                        // tread edge. With width 3.8 the offset is 1.98.
                        var guardCenter = center + side * guardSide * (width * 0.5f + 0.08f);
                        // A centre of top + 0.62 with height 1.25 makes the post run from 0.005
                        // below the tread top to 1.245 above it. Post names combine the step
                        // number with the side sign so they stay distinct.
                        var guard = Box(prefix + "_Guard_" + step + "_" + guardSide,
                            V(guardCenter.x, top + 0.62f, guardCenter.z), V(0.16f, 1.25f, depth + 0.08f),
                            safetyBrass, true);
                        guard.transform.rotation = UnityEngine.Quaternion.Euler(0f, yaw, 0f);
                    }
                }
                // The ramp endpoints are lifted 0.05 above the tread line and made 0.24 narrower
                // than the treads. With width 3.8 the ramp gets 3.56.
                Ramp(prefix + "_Ramp", from + UnityEngine.Vector3.up * 0.05f,
                    to + UnityEngine.Vector3.up * 0.05f, width - 0.24f);
            }

            var veronese = Mat(new UnityEngine.Color(0.10f, 0.48f, 0.58f));
            Mat(new UnityEngine.Color(0.57f, 0.05f, 0.045f));
            // `glass` and `water` are shared material objects, so converting them here affects
            // every box below that uses them.
            MakeTransparent(glass);
            MakeTransparent(water);

            // The four canal slabs ring the building outside its walls. Centre -0.45 and thickness
            // 0.35 put their surface at -0.275, just under the floor's y 0. They pass `false` to
            // `Box` like the other thin overlays in this method, while walls and floors pass
            // `true`.
            Box("CanalWest", V(-50, -0.45f, 0), V(20, 0.35f, 110), water, false);
            Box("CanalEast", V(50, -0.45f, 0), V(20, 0.35f, 110), water, false);
            Box("CanalNorth", V(0, -0.45f, 50), V(80, 0.35f, 20), water, false);
            Box("CanalSouth", V(0, -0.45f, -50), V(80, 0.35f, 20), water, false);
            EpisodeGondola("OuterGondolaWest", V(-47, -0.1f, -12), darkWood, 8f);
            EpisodeGondola("OuterGondolaEast", V(47, -0.1f, BEAM), darkWood, -10f);

            // Floor pieces leave deliberate gaps rather than one slab. `MainFloorNorthFarWest`
            // covers x -14..-11, stopping just short of the `FamilyCryptStair` treads at x
            // -10.9..-7.1. Likewise `MainFloorNorthFarEast` begins at x 11, beside the
            // `LoggiaStair` treads at x 7.1..10.9.
            Box("MainFloorWest", V(-27, -0.13f, 0), V(26, 0.26f, 80), marble, true);
            Box("MainFloorCenterSouth", V(0, -0.13f, -13), V(28, 0.26f, 54), marble, true);
            Box("MainFloorNorthFarWest", V(-12.5f, -0.13f, 27), V(3, 0.26f, 26), marble, true);
            Box("MainFloorNorthCenter", V(0, -0.13f, 27), V(SUN, 0.26f, 26), marble, true);
            Box("MainFloorNorthFarEast", V(12.5f, -0.13f, 27), V(3, 0.26f, 26), marble, true);
            Box("MainFloorEastWestStrip", V(21, -0.13f, 0), V(SUN, 0.26f, 80), marble, true);
            Box("MainFloorEastFarStrip", V(37, -0.13f, 0), V(6, 0.26f, 80), marble, true);
            Box("MainFloorEastNorthLanding", V(31, -0.13f, 14), V(6, 0.26f, 52), marble, true);
            Box("MainFloorEastSouthLanding", V(31, -0.13f, -34), V(6, 0.26f, 12), marble, true);

            // Ceiling slabs at 7.02 with 0.24 thickness span 6.90..7.14. That sits right on the
            // 7-high exterior walls, which are centred at 3.5.
            Box("BallroomSouthCeiling", V(-27, 7.02f, -15.5f), V(26, 0.24f, 27), ochre, true);
            Box("ChapelCeiling", V(-27, 7.02f, -34.5f), V(26, 0.24f, 11), ochre, true);
            Box("ArrivalCeiling", V(0, 7.02f, -27), V(28, 0.24f, 26), ochre, true);
            Box("EastSouthCeiling", V(27, 7.02f, -14.5f), V(26, 0.24f, 51), ochre, true);

            // Exterior shell.
            Box("PalazzoWestWall", V(INT_STERN, 3.5f, 0f), V(0.35f, 7f, 80), ochre, true);
            Box("PalazzoEastWall", V(SS_FWD, 3.5f, 0f), V(0.35f, 7f, 80), ochre, true);
            Box("PalazzoSouthWall", V(0, 3.5f, INT_STERN), V(80, 7f, 0.35f), ochre, true);
            Box("PalazzoNorthWall", V(0, 3.5f, SS_FWD), V(80, 7f, 0.35f), ochre, true);
            // The door relief is a 0.08-thin panel set just inside the south wall, with its 4.8
            // height centred at 2.4 so it stands on the floor.
            Box("ArrivalDoorRelief", V(0, 2.4f, -39.78f), V(6, 4.8f, 0.08f), darkWood, false);

            // Free-standing divisions, each with authored doorway apertures.
            // West wing divide: doorway centered z=0.
            EpisodeWallX("WestWingDivide", -14f, INT_STERN, SS_FWD, 0f, 6.8f, 4.4f, 4.2f,
                new[] { -21f, 0f, 24f, 34f }, stucco, 0.24f);
            // East wing divide: doorways at z=0 and z=16.
            EpisodeWallX("EastWingDivide", SUN, INT_STERN, SS_FWD, 0f, 6.8f, 4.4f, 4.2f,
                new[] { -21f, 0f, BEAM, 29f }, stucco, 0.24f);
            // Ballroom/map divide.
            EpisodeWallZ("BallroomMapDivide", 15f, INT_STERN, -14f, 0f, 6.8f, 4f, 4.2f,
                new[] { -27f }, stucco, 0.24f);
            // Chapel divide.
            EpisodeWallZ("ChapelDivide", -29f, INT_STERN, -14f, 0f, 6.5f, 4f, 4.2f,
                new[] { -26f }, stucco, 0.24f);
            // Authentication/registry divide on east wing.
            EpisodeWallZ("AuthenticationSalonDivide", 11f, SUN, SS_FWD, 0f, 6.8f, 4f, 4.2f,
                new[] { 26f }, stucco, 0.24f);
            // Salon/vault divide.
            EpisodeWallZ("SalonVaultDivide", 21f, SUN, SS_FWD, 0f, 6.8f, 4f, 4.2f,
                new[] { 25f }, glass, 0.24f);
            // Loading/logistics divide.
            EpisodeWallZ("LoadingBayDivide", -29f, SUN, SS_FWD, 0f, 6.5f, LD_H, 4.2f,
                new[] { 22f, 36f }, copper, 0.24f);

            // The mosaic is 0.05 thick and centred at 0.025, so it lies flush on the floor's y 0
            // surface.
            Box("CourtyardMosaic", V(0, 0.025f, 0), V(27, 0.05f, 27), lacquer, false);
            // Twelve columns stand on a circle of radius 14.6, 30 degrees apart. For example, i =
            // 3 gives angle π/2 and a column at (0, 3.1, 14.6); its 6.2 height centred at 3.1 puts
            // the base at 0.
            for (var i = 0; i < 12; i++)
            {
                var a = i * UnityEngine.Mathf.PI * 2 / 12f;
                Cyl("CourtyardColumn_" + i, V(UnityEngine.Mathf.Cos(a) * 14.6f, 3.1f,
                    UnityEngine.Mathf.Sin(a) * 14.6f), 0.48f, 6.2f, stucco, true, true);
            }
            // The fountain basin tops out at 0.48 + 0.475 = 0.955. The water disc centred at 0.98
            // rests just above that, and the figure rises from the basin's centre.
            Cyl("CourtyardFountain", V(0, 0.48f, 0), 2.6f, 0.95f, stucco, true, true);
            Cyl("CourtyardFountainWater", V(0, 0.98f, 0), 2.25f, 0.06f, water, false, false);
            Cyl("CourtyardFigure", V(0, 2.05f, 0), 0.48f, 2.2f, chapelGreen, true, true);
            Box("AccountingDesk", V(5, 0.82f, -7), V(5.2f, 1.64f, 1.2f), darkWood, true);
            Box("ReceiptPrinter", V(2.9f, 1.85f, -7), V(0.8f, 0.55f, 0.7f), copper, true);
            Box("StylusTelemetry", V(4.6f, 1.75f, -6.35f), V(1.1f, 0.16f, 0.06f),
                Glow(new UnityEngine.Color(0.22f, 0.72f, 0.72f)), false);
            // The mask panel is placed 0.42 behind the chair position, at 2.0 height, so it reads
            // as resting against the chair back.
            EpisodeBench("EmptyAccountingChair", V(7.7f, 0f, -7f), crimson, 0f);
            Box("LuciaMaskOnChair", V(7.7f, 2f, -7.42f), V(1, 0.7f, 0.08f), glass, false);

            Box("SponsorBackdrop", V(-25f, 2.4f, -12.8f), V(SS_X, 4.8f, 0.3f), glass, true);
            Box("SponsorDaisRail", V(-25f, 0.55f, -13.2f), V(SS_X, 1.1f, 0.16f), safetyBrass, true);
            // Three camera stations at x -33, -26.5 and -20, each with a 2-high tripod centred at
            // y 1. The camera box centred at 2.1 overlaps the tripod top.
            for (var i = 0; i < 3; i++)
            {
                var p = V(-33f + i * 6.5f, 2.1f, -4);
                Box("LivestreamCamera_" + i, p, V(0.7f, 0.7f, 1), copper, true);
                Box("LivestreamTripod_" + i, V(-33f + i * 6.5f, 1f, -4), V(0.12f, 2f, 0.12f), copper, true);
            }

            Box("AuctionRostrum", V(-32f, 1.15f, -20), V(1.5f, 2.3f, 1.2f), darkWood, true);
            Box("LotSeventeenSpeaker", V(-33.5f, 3.3f, -18), V(1f, 1.4f, 0.7f), copper, true);

            Box("BallroomBar", V(-37f, 0.95f, 5), V(1.2f, 1.9f, 11), darkWood, true);
            Box("BallroomBottleMirror", V(-37.7f, 2.8f, 5), V(0.06f, 2.5f, 10), glass, false);
            // `i % 2` picks the x column and integer `i / 2` picks the z row, giving a 2×2 grid:
            // (-20, -1), (-29, -1), (-20, 8), (-29, 8).
            for (var i = 0; i < 4; i++)
                EpisodeDesk("BallroomLotPlinth_" + i, V(-20f - (i % 2) * 9f, 0f, -1f + (i / 2) * 9f), crimson, 0f);

            Box("MapRoomFloorInlay", V(-27, 0.025f, 27), V(24, 0.05f, 22), marbleMat, false);
            EpisodeDesk("MapTable", V(-32, 0, 30), darkWood, 0f);
            Box("MapTableCharts", V(-32, 0.96f, 30), V(2.8f, 0.04f, 1.1f), stucco, false);
            // The drape is 0.7 tall centred at 0.35, so it spans 0..0.7. The compression marker at
            // 0.76 lies just above it, and the head sphere sits at the drape's east end.
            Box("MatteoBodyDrape", V(-31, 0.35f, 22), V(4.8f, 0.7f, 1.5f), crimson, true);
            var body = Mat(new UnityEngine.Color(0.68f, 0.55f, 0.44f));
            Sph("MatteoBodyHead", V(-28.3f, 0.55f, 22), 0.48f, body);
            Box("DrySlingCompressionMarker", V(-31, 0.76f, 22), V(2.8f, 0.05f, 1.55f),
                safetyBrass, false);
            for (var i = 0; i < 4; i++) EpisodeShelf("MapArchiveShelf_" + i,
                V(-37.8f, 0, 19 + i * 5), darkWood, 90f);

            // Names are built from each position's x and z, for example
            // `AuthenticationPlinth_18_-20`, so the five plinths stay distinct without an index.
            foreach (var pos in new[] { V(18, 0, -20), V(25, 0, -20), V(33, 0, -20),
                V(18, 0, -5), V(33, 0, -5) })
                EpisodeDesk("AuthenticationPlinth_" + pos.x + "_" + pos.z, pos, crimson, 90f);
            Box("AuthenticationAssayBench", V(34.5f, 0.9f, 5), V(1.1f, 1.8f, 8),
                marbleMat, true);
            Box("MirroredSalonWall", V(39.7f, 3, 16), V(0.06f, 5.4f, 8), glass, false);
            EpisodeBench("MirroredSalonBanquette", V(18f, 0f, 16f), crimson, 90f);

            Box("NotaryDesk", V(21.5f, 0.82f, 5), V(4, 1.64f, 1.2f), darkWood, true);
            Box("RegisterVaultGlass", V(15.1f, 3, 29), V(0.08f, 5.8f, 12), glass, false);
            Box("RegisterBiometricPlate", V(15, 1.7f, 25), V(0.1f, 1.4f, 0.8f),
                Glow(new UnityEngine.Color(0.65f, 0.06f, 0.04f)), false);
            EpisodeDesk("PalimpsestMasterRegister", V(29.5f, 0f, 24.5f), copper, 0f);
            Box("RegisterProjection", V(29.5f, 2.2f, 24.5f), V(4.2f, 1.7f, 0.06f),
                Glow(new UnityEngine.Color(0.1f, 0.54f, 0.66f)), false);
            Box("WriteOnceMirror", V(18, 1.6f, 34.5f), V(1.2f, 3.2f, 4.5f), copper, true);
            Box("ModernFreightLiftShaft", V(36f, 3.4f, 28), V(WALL_H, 6.8f, 7), glass, true);
            Box("ModernFreightLiftDoor", V(33.2f, 2.2f, 28), V(0.12f, 4.4f, 3.5f), copper, true);
            Box("M17DryCrate", V(36, 0.8f, 24), V(2.8f, 1.6f, 2.2f), stucco, true);
            Box("M17CrateBand", V(36, 1.1f, 22.88f), V(1.3f, 0.35f, 0.05f), veronese, false);
            // The chapel archive shelves step 2.4 along z, from -36 to -28.8.
            for (var i = 0; i < 4; i++) EpisodeShelf("ChapelArchive_" + i, V(-37.6f, 0, -36 + i * 2.4f), darkWood, 90f);
            Box("ChapelTable", V(-26, 0.8f, -36.8f), V(5, 1.6f, 1.2f), darkWood, true);
            // Even-indexed wardrobes use `darkWood` and odd ones `crimson`, alternating along x at
            // 4.2 spacing from -11.5 to 1.1.
            for (var i = 0; i < 4; i++) EpisodeShelf("MaskWardrobe_" + i, V(-11.5f + i * 4.2f, 0, -36.8f),
                i % 2 == 0 ? darkWood : crimson, 0);
            Box("LoadingCrateA", V(20, 0.8f, LD_STERN), V(3.2f, 1.6f, 2.4f), stucco, true);
            Box("LoadingCrateB", V(36.5f, 0.9f, LD_STERN), V(3, 1.8f, 2.8f), copper, true);
            Box("DryFreightLiftLoadingDoor", V(39.7f, 2.3f, -34f), V(0.08f, 4.6f, 5), glass, false);

            // The basement slabs are centred at -6.14 with 0.28 thickness, so their walkable top
            // is y -6. This matches the lower ends of the crypt and water-gate stairs.
            Box("BasementNorthFloor", V(-13, -6.14f, 27), V(54, 0.28f, 26), dark, true);
            Box("BasementMachineConnector", V(19, -6.14f, 27), V(SS_X, 0.28f, 6), dark, true);
            Box("BasementServiceTunnel", V(26, -6.14f, -0.5f), V(4, 0.28f, BOW_Z), dark, true);
            Box("WaterGateWalkway", V(32, -6.14f, -34), V(BEAM, 0.28f, SS_X), dark, true);
            Box("BasementWestWall", V(INT_STERN, -3, 27), V(0.3f, 6, 26), dark, true);
            Box("BasementNorthWall", V(-13, -3, SS_FWD), V(54, 6, 0.3f), dark, true);
            // Crypt/machinery division: two authored doorway bays on the mechanical line.
            EpisodeWallX("CryptMachineryDivide", -13.5f, SUN, SS_FWD, -6f, 5.7f, 3.6f, 3.8f,
                new[] { 22f, 34f }, marbleMat, 0.24f);
            EpisodeWallZ("CryptSouthWall", SUN, INT_STERN, -13.5f, -6f, 5.7f, 3.6f, 3.8f,
                new[] { -25f }, dark, 0.24f);
            EpisodeWallZ("MachinerySouthWall", SUN, -13.5f, SUN, -6f, 5.7f, 3.6f, 3.8f,
                new[] { 0f }, copper, 0.24f);
            // The crypt water sheet sits at -5.94 with 0.05 thickness, just above the basement
            // floor's -6 top.
            Box("CryptWaterWash", V(-27, -5.94f, 27), V(24, 0.05f, 23), water, false);
            // Six niches along the crypt's west side at z 18, 21.6, 25.2, 28.8, 32.4 and 36.
            for (var i = 0; i < 6; i++)
            {
                var z = 18 + i * 3.6f;
                Box("FamilyCryptNiche_" + i, V(-38.5f, -3.8f, z), V(2.6f, 2.7f, 2.8f), marbleMat, true);
            }
            Box("CryptInnerGrille", V(-20, -3.6f, 15.1f), V(11, 4.4f, 0.18f), safetyBrass, true);
            Box("CryptHighWaterLine", V(-27, -2.6f, 39.7f), V(22, 0.12f, 0.05f), wood, false);
            Box("CutRescueSling", V(-23, -5.78f, 31), V(4.5f, 0.06f, 1.2f), crimson, false);
            Box("CopperSiltPatch", V(-30, -5.88f, 21), V(5, 0.04f, 3), wood, false);

            // Legacy gate machinery.
            Box("LegacyFloodConsole", V(7.8f, -3.8f, 29), V(1, 4, 8), copper, true);
            // Each tuple gives a control's name part, its z position and its glow colour. The
            // three panels line up on x 7.22 at 2.4 spacing, just in front of the flood console
            // face.
            foreach (var c in new[] { ("Gate", 31.4f, new UnityEngine.Color(0.14f, 0.7f, 0.44f)),
                ("Pump", 29f, new UnityEngine.Color(0.75f, .12f, .08f)),
                ("Lock", 26.6f, new UnityEngine.Color(.75f, .48f, .1f)) })
                Box("Legacy" + c.Item1 + "Control", V(7.22f, -3.8f, c.Item2), V(.08f, .75f, 1.3f), Glow(c.Item3), false);
            // Pumps sit at x -4, 0 and 4. Their 2.4 height centred at -4.7 runs from -5.9, just
            // above the basement floor.
            for (var i = 0; i < 3; i++) Box("FloodPump_" + i, V(-4 + i * 4, -4.7f, 35), V(2.6f, 2.4f, 3.2f), copper, true);
            Box("LegacyTokenReader", V(7.15f, -2.15f, 29), V(0.08f, 1.0f, 1.5f), safetyBrass, false);
            // The lift stack is centred on (-15.7, 26) through both levels: the platform on the
            // basement floor, the drum at 0.8 above ground, and the hatch at 0.08 over the
            // map-room floor.
            Box("OldArtLiftPlatform", V(-15.7f, -5.85f, 26f), V(4.4f, 0.25f, 5), darkWood, true);
            // The posts stand at ±2.1 in x and ±2.4 in z around the lift centre, just inside the
            // 4.4×5 platform edges. Their 6.5 height centred at -2.7 spans -5.95..0.55, linking
            // the two levels.
            foreach (var pos in new[]
            {
                V(-17.8f, -2.7f, 23.6f), V(-13.6f, -2.7f, 23.6f),
                V(-17.8f, -2.7f, 28.4f), V(-13.6f, -2.7f, 28.4f)
            })
                Box("OldArtLiftPost_" + pos.x + "_" + pos.z, pos,
                    V(.22f, 6.5f, .22f), safetyBrass, true);
            Cyl("OldArtLiftDrum", V(-15.7f, 0.8f, 26f), 1.1f, 3.8f,
                darkWood, true, true);
            Box("OldArtLiftWeightDial", V(-13.35f, -1.7f, 26f), V(.08f, 1.2f, 1.2f),
                stucco, false);
            Box("OldArtLiftSilkTrace", V(-13.28f, -1.7f, 26f), V(.04f, .2f, .55f),
                crimson, false);
            Box("MapRoomLiftHatch", V(-15.7f, .08f, 26f), V(4.4f, .16f, 5),
                safetyBrass, true);
            Box("ServiceCanal", V(19, -6f, -34), V(10, 0.08f, 12), water, false);
            // Three 1.45-high guards fence the water-gate walkway on its west, south and east
            // edges. Centred at -5.28, they rise from about -6 to -4.55.
            Box("WaterEdgeGuard", V(24f, -5.28f, -34f), V(0.18f, 1.45f, 12f), safetyBrass, true);
            Box("WaterGateOuterGuard", V(32f, -5.28f, -39.8f), V(16f, 1.45f, 0.18f), safetyBrass, true);
            Box("WaterGateEastGuard", V(39.8f, -5.28f, -34f), V(0.18f, 1.45f, 12f), safetyBrass, true);
            Box("IronWaterGate", V(19, -3.8f, -36.5f), V(10, 4.2f, 0.22f), copper, true);
            EpisodeGondola("BellandiServiceLaunch", V(19f, -5.65f, -31.5f), darkWood, 0f);
            Box("WaterGateControl", V(38.8f, -4.1f, -30), V(0.5f, 3.6f, 2.2f), copper, true);
            Box("WaterGateEmergencyPlate", V(38.48f, -3.6f, -30f), V(0.05f, 0.9f, 0.8f), Glow(new UnityEngine.Color(0.75f, .07f, .04f)), false);
            // These three stairs are the only links built here between levels. The crypt stair
            // runs 0 down to -6, the loggia stair 0 up to 7, and the return stair -6 up to 0. Each
            // covers 19.8 or 15.8 of run; the loggia stair's 29 treads each rise 7 / 29 ≈ 0.24.
            BuildPalazzoStair("FamilyCryptStair",
                V(-9f, 0f, 14.2f), V(-9f, -6f, 34f), 3.8f, marbleMat);
            BuildPalazzoStair("LoggiaStair",
                V(9f, 0f, 14.2f), V(9f, 7f, 34f), 3.8f, marbleMat);
            BuildPalazzoStair("WaterGateReturnStair",
                V(31f, -6f, -28f), V(31f, 0f, -12.2f), 3.8f, dark);

            // Upper slabs centred at 6.86 with 0.28 thickness put the walkable top at y 7,
            // matching the loggia stair's upper end and the y 7 used for upper furniture and
            // spawns.
            Box("UpperNorthWestFloor", V(-16.5f, 6.86f, 28), V(47, 0.28f, 24), marbleMat, true);
            Box("UpperNorthEastFloor", V(21.5f, 6.86f, 28), V(21, 0.28f, 24), marbleMat, true);
            Box("UpperNorthLanding", V(9f, 6.86f, 37), V(4, 0.28f, 6), marbleMat, true);
            Box("UpperMusiciansGallery", V(-27f, 6.86f, 6), V(26, 0.28f, 16), darkWood, true);
            Box("UpperGalleryBridge", V(-27f, 6.86f, 15), V(26, 0.28f, 2), marbleMat, true);
            EpisodeWallX("ManuscriptLoggiaDivide", -8f, 18f, 36f, 7f, LD_H, 4f, 3.7f,
                new[] { 26f }, stucco, 0.24f);
            EpisodeWallZ("ManuscriptSouthWall", 18f, -34f, -8f, 7f, LD_H, 4f, 3.7f,
                new[] { SS_AFT }, stucco, 0.24f);
            Box("UpperWestWall", V(INT_STERN, 9.25f, 28), V(0.28f, LD_H, 24), ochre, true);
            Box("UpperNorthWall", V(-4, 9.25f, SS_FWD), V(72, LD_H, 0.28f), ochre, true);
            // Upper guards are 1.55 high centred at 7.65, spanning about 6.88..8.43 above the y 7
            // floor. They line the open loggia and gallery edges.
            Box("LoggiaEastGuard", V(32f, 7.65f, 28f), V(0.18f, 1.55f, 24f), safetyBrass, true);
            Box("LoggiaSouthGuard", V(12f, 7.65f, 16f), V(40f, 1.55f, 0.18f), safetyBrass, true);
            Box("GalleryWestGuard", V(-40f, 7.65f, 6f), V(0.18f, 1.55f, 16f), safetyBrass, true);
            Box("GalleryEastGuard", V(-14f, 7.65f, 6f), V(0.18f, 1.55f, 16f), safetyBrass, true);
            Box("GallerySouthGuard", V(-27f, 7.65f, -2f), V(26f, 1.55f, 0.18f), safetyBrass, true);
            // Five manuscript shelves at x -36, -29.8, -23.6, -17.4 and -11.2, placed at y 7 on
            // the upper floor.
            for (var i = 0; i < 5; i++) EpisodeShelf("ManuscriptShelf_" + i, V(-36f + i * 6.2f, 7, 35.5f), darkWood, 0f);
            Box("ManuscriptReadingTable", V(-25, 7.82f, 22), V(5, 1.64f, 1.3f), darkWood, true);
            EpisodeBench("LoggiaBench", V(15, 7, 21), crimson, 0);
            Box("RoofTideConsole", V(28.5f, 8, 30), V(2.5f, 2.0f, 4), copper, true);
            Cyl("RoofTideGauge", V(28.2f, 9.6f, 30), 0.65f, 0.16f, veronese, false, true);
            for (var i = 0; i < 3; i++) EpisodeBench("MusiciansBench_" + i, V(-37, 7, 1 + i * 4.8f), crimson, 90);

            // Each light sits a few units above its room's floor level: around 5 on the main
            // floor, around -1.5 to -2 in the basement and around 10.5 upstairs, with warm or cool
            // colour per room.
            PtLight("ArrivalPractical", V(0, 5.2f, -24), 0.09f, new UnityEngine.Color(1, 0.68f, 0.34f), 2.1f, 17);
            PtLight("CourtyardPracticalA", V(-7, 5.3f, -5), 0.08f, new UnityEngine.Color(1, 0.67f, 0.31f), 2, 15);
            PtLight("CourtyardPracticalB", V(8, 5.3f, 6), 0.08f, new UnityEngine.Color(1, 0.67f, 0.31f), 2, 15);
            PtLight("BallroomPracticalA", V(-28, 5.4f, -13), 0.09f, new UnityEngine.Color(1, 0.58f, 0.26f), 2.2f, 17);
            PtLight("BallroomPracticalB", V(-27, 5.4f, 6), 0.09f, new UnityEngine.Color(1, 0.58f, 0.26f), 2.2f, 17);
            PtLight("MapRoomForensic", V(-27, 5.1f, 26), 0.09f, new UnityEngine.Color(0.76f, 0.88f, 1), 2.5f, 16);
            PtLight("AuthenticationPractical", V(26, 5.2f, -8), 0.08f, new UnityEngine.Color(0.74f, 0.88f, 1),
                2.1f, 17);
            PtLight("RegisterVaultPractical", V(27, 5, 29), 0.09f, new UnityEngine.Color(0.42f, 0.78f, 1), 2.4f, 16);
            PtLight("CryptWaterPractical", V(-27, -1.5f, 26), 0.09f, new UnityEngine.Color(0.25f, 0.65f, 0.67f), 2.3f, 17);
            PtLight("FloodMachineryPractical", V(1, -1.5f, 28), 0.09f, new UnityEngine.Color(0.34f, 0.7f, 0.74f), 2.1f, 15);
            PtLight("FloodAlarm", V(8, -2f, 22), 0.08f, new UnityEngine.Color(1, 0.12f, 0.07f), 1.8f, 10);
            PtLight("WaterGatePractical", V(32, -2f, -34), 0.09f, new UnityEngine.Color(0.48f, 0.72f, 1), 2.2f, 17);
            PtLight("ManuscriptPractical", V(-22, 10.7f, 27), 0.08f, new UnityEngine.Color(1, 0.72f, 0.4f), 1.8f, 14);
            PtLight("LoggiaMoonPractical", V(17, 10.5f, 28), 0.08f, new UnityEngine.Color(0.5f, 0.66f, 1), 1.7f, 18);
            PtLight("MusiciansGalleryPractical", V(-28, 10.5f, 6), 0.08f, new UnityEngine.Color(1, 0.6f, 0.3f), 1.8f, 15);

            // Spawn y values are only 0, 7 or -6, the tops of the main, upper and basement floors,
            // so each point lands on a walkable slab.
            _environmentNpcSpawns.AddRange(new[]
            {
                V(-27, 0, -10), V(26, 0, -8),
                V(-27, 0, 25),
                V(28, -6, -33),
                V(7, 0, -4), V(-23, 0, -10), V(7, 0, -18), V(3, 0, -4),
                V(20, 0, 27), V(-24, 7, 27), V(0, 0, -18), V(24, 7, 30), V(-21, 7, 31), V(-14, 7, 27),
                V(-34, 0, 5), V(-18, 0, 10), V(19, 0, 8),
                V(-29, 0, -34), V(-23, 0, -34), V(-21, 0, 4),
                V(25, 0, 16), V(27, 0, 29),
                V(34, -6, -34), V(5, -6, 28), V(24, 0, 8),
                V(32, 0, 29), V(29, 0, -34), V(-28, 7, 6), V(-29, 0, -20),
                V(-7, 0, -29),
            });
        }
    }
}
