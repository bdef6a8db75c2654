/*
 * Dresses the prototype's room sets with extra detail and, for two scene keys, swaps primitive
 * props for prefab models loaded from Resources under "Atelier/". The Refine methods hang box
 * details, props and prefab placements off _root or off named children of it. The Finish methods
 * first check that the prefabs they need load, and return before touching anything if one is
 * missing. Only when they pass do they hide or retire the old geometry, place the new models and
 * group, label and light them. All of them share _root, the shared materials (Brass, teak,
 * darkWood, couch, chrome) and the layout constants, and any Find lookup only works on children
 * already built under _root.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder
    {
        /// <summary>
        /// Adds detail to the theatre rooms: brass aisle borders, two rows of lamps and a costume
        /// rail holding five coats. Every part is positioned in local space under its own root or
        /// anchor.
        /// </summary>
        private void RefineTheatreRooms()
        {
            Material gold = Mat(new Color(.45f, .19f, .26f)), teal = Mat(new Color(.13f, .22f, .23f));
            // The two strips sit at x = ±2.81 and run 37 units along z, centred on z = -17.5.
            foreach (float side in new[] { -2.81f, 2.81f })
                Detail(_root, "AisleBorder", V(side, .155f, -17.5f), V(.065f, .018f, 37f), Brass);
            // Six lamps on each side at x = ±25.7, spaced 5.6 apart: z = -29, -23.4, … up to -29 +
            // 5 × 5.6 = -1, twelve lamps in all.
            foreach (float x in new[] { -25.7f, 25.7f })
                for (int lamp = 0; lamp < 6; lamp++)
                {
                    Transform g = SetRoot("AisleGuide", V(x, .15f, -29f + lamp * 5.6f), 0);
                    Detail(g, "AisleLampBase", V(0, .25f, 0), V(.38f, .5f, .3f), teal);
                    Detail(g, "AisleLampLens", V(0, .35f, -.16f), V(.23f, .09f, .025f), Glow(new Color(.66f, .4f, .18f)));
                }
            // The posts stand at local x = ±2, so the 4.1-wide hanging rail spans them with a
            // little overhang.
            Transform rail = SetRoot("CostumeRail", V(31.5f, .12f, 46f), 0);
            foreach (float x in new[] { -2f, 2f })
            {
                StagecraftMesh.Prop(rail, "WardrobeRailPost", V(x, 1.2f, 0), V(.09f, 2.4f, .09f), Brass);
                StagecraftMesh.Prop(rail, "WardrobeRailFoot", V(x, .08f, 0), V(.54f, .1f, .85f), teal);
            }
            Detail(rail, "HangingRail", V(0, 2.36f, 0), V(4.1f, .08f, .08f), Brass);
            // Five coats spaced 0.73 apart, centred on the rail, so the outer ones at ±1.46 stay
            // inside the posts at ±2.
            float[] hue = { -1.46f, -.73f, 0, .73f, 1.46f };
            for (int i = 0; i < hue.Length; i++)
            {
                Transform coat = Anchor(rail, "StageCostume", V(hue[i], 0, 0));
                // Even indices 0, 2 and 4 take the first fabric and 1 and 3 the second, so
                // neighbouring coats alternate.
                Material fabric = i % 2 == 0 ? gold : teal;
                Detail(coat, "CoatBody", V(0, 1.28f, 0), V(.53f, 1.2f, .28f), fabric);
                foreach (float side in new[] { -1f, 1f })
                    Detail(coat, "Sleeve", V(side * .34f, 1.51f, 0), V(.2f, .6f, .25f), fabric).transform.localRotation = Quaternion.Euler(0, 0, side * 18f);
                Detail(coat, "HangerStem", V(0, 2.16f, 0), V(.035f, .35f, .035f), Brass);
            }
        }

        /// <summary>
        /// Adds two supply crates and a field sieve to the dig site. The sieve is built from
        /// trestles, a canvas bed and a bone-coloured grid.
        /// </summary>
        private void RefineDigRooms()
        {
            Material canvas = Mat(new Color(.35f, .43f, .31f)), bone = Mat(new Color(.72f, .59f, .41f));
            // One crate sits at the INT_STERN z coordinate and the other at (11, 0, -36). Both get
            // the same crate, braces, slat seams and folded canvas.
            foreach (Vector3 position in new[] { V(-12f, 0, INT_STERN), V(11f, 0, -36f) })
            {
                Transform crate = SetRoot("ExcavationFieldSupplies", position, 0);
                StagecraftMesh.Prop(crate, "SlattedFieldCrate", V(0, .44f, 0), V(1.4f, .87f, .95f), teak);
                foreach (float x in new[] { -.56f, .56f })
                    Detail(crate, "CrateBrace", V(x, .44f, -.5f), V(.11f, .88f, .07f), darkWood);
                foreach (float y in new[] { .22f, .45f, .68f })
                    Detail(crate, "CrateSlatSeam", V(0, y, -.48f), V(1.3f, .025f, .02f), darkWood);
                Detail(crate, "FoldedCanvas", V(0, .97f, 0), V(1.13f, .19f, .7f), canvas);
            }
            Transform sieve = SetRoot("FieldSieve", V(-21f, 0, -32f), 0);
            foreach (float x in new[] { -1.1f, 1.1f })
                StagecraftMesh.Prop(sieve, "SieveTrestle", V(x, .56f, 0), V(.15f, 1.12f, 1.12f), teak);
            Detail(sieve, "SieveBed", V(0, 1.13f, 0), V(2.42f, .09f, 1.32f), canvas);
            // Twelve strips run along z at x = -1.1 + i × 0.2, from -1.1 to 1.1. The six cross
            // strips run along x at z = -0.5 to 0.5, so together they form a mesh over the 2.42 ×
            // 1.32 bed.
            for (int i = 0; i < 12; i++) Detail(sieve, "SieveGrid", V(-1.1f + i * .2f, 1.19f, 0), V(.018f, .015f, 1.2f), bone);
            for (int i = 0; i < 6; i++) Detail(sieve, "SieveGrid", V(0, 1.19f, -.5f + i * .2f), V(2.25f, .015f, .018f), bone);
        }

        /// <summary>
        /// Refits the sleeper carriage. Each named berth gets a tailored bed prefab or, failing
        /// that, primitive bedding, and the same prefab-or-fallback choice is made for the
        /// dining-car chairs and the salon telephones. The cooker and preparation station are
        /// always built.
        /// </summary>
        private void RefineCarriageRooms()
        {
            Material seatCloth = Mat(new Color(.24f, .40f, .44f)), linen = Mat(new Color(.84f, .81f, .7f));
            foreach (string name in new[] { "SleeperA_Berth_31.2", "SleeperA_Berth_36", "SleeperA_Berth_40.8", "ConradBed", "CompartmentFiveBerth", "CompartmentEightBerth" })
            {
                // Berths that were never built are skipped, so the list can name berths that some
                // scenes lack.
                Transform berth = _root.Find(name);
                if (berth == null) continue;
                // The old berth renderers are hidden before the prefab is tried, so on either
                // branch only the new bed or the fallback bedding added below is visible.
                foreach (Renderer renderer in berth.GetComponentsInChildren<Renderer>()) renderer.enabled = false;
                Transform tailored = AtelierModels.Place("SleeperBed", berth, "TailoredSleeperBed", Vector3.zero, 0, "Velvet", seatCloth.color);
                // A non-null return from Place is taken as success.
                if (tailored != null)
                {
                    if (name == "ConradBed") RetireProp("ConradBrassBedRail");
                    // IsChildOf is also true for the transform itself, so only colliders inside
                    // the new TailoredSleeperBed stay active and the old berth colliders stop
                    // blocking.
                    foreach (Collider legacy in berth.GetComponentsInChildren<Collider>())
                        if (!legacy.transform.IsChildOf(berth.Find("TailoredSleeperBed")))
                            legacy.enabled = false;
                    continue;
                }
                // Fallback when the prefab could not be placed: mattress, duvet, pillow, frame and
                // two supports, built under the hidden berth.
                Detail(berth, "SleepingMattress", V(0, .63f, .02f), V(3.3f, .29f, 1.3f), linen);
                Detail(berth, "Duvet", V(.4f, .8f, .02f), V(2.38f, .13f, 1.27f), seatCloth);
                Detail(berth, "SleeperPillow", V(-1.08f, .87f, .02f), V(.76f, .22f, 1.07f), couch);
                Detail(berth, "BedFrame", V(0, .38f, 0), V(3.4f, .19f, 1.35f), darkWood);
                foreach (float x in new[] { -1.44f, 1.44f }) Detail(berth, "BedSupport", V(x, .18f, 0), V(.13f, .36f, 1.06f), Brass);
            }
            Transform cooker = SetRoot("DiningCarCooker", V(-6.15f, 0, -41.2f), 90);
            KitchenHob(cooker, V(0, 2.04f, 0), 1);
            Transform prep = SetRoot("DiningCarPreparation", V(-.2f, 0, -41.5f), 0);
            Sink(prep, V(0, 1.73f, 1.6f));
            Detail(prep, "PastryBoard", V(0, 1.74f, -1.45f), V(1.55f, .065f, .75f), teak);
            // z = -34.4 is below -34.3 and gives x = 2, while z = -34.2 gives x = -1.7. Each table
            // gets chairs at z ± 1.4, turned 0 and 180 degrees to face each other, so four chairs
            // in all.
            foreach (float z in new[] { -34.2f, -34.4f })
            {
                float x = z < -34.3f ? 2f : -1.7f;
                foreach (float side in new[] { -1f, 1f })
                {
                    // When the prefab chair is placed the primitive chair is skipped. Otherwise an
                    // identically named root is built at the same pose.
                    if (AtelierModels.Place("FanChair", _root, "DiningCarChair", V(x, 0, z + side * 1.4f), side < 0 ? 0f : 180f, "Velvet", seatCloth.color) != null)
                        continue;
                    Transform chair = SetRoot("DiningCarChair", V(x, 0, z + side * 1.4f), side < 0 ? 0f : 180f);
                    StagecraftMesh.Prop(chair, "ChairSeat", V(0, .48f, 0), V(.86f, .18f, .82f), seatCloth);
                    StagecraftMesh.Prop(chair, "ChairBack", V(0, .95f, -.35f), V(.87f, .9f, .15f), seatCloth);
                    foreach (float dx in new[] { -.32f, .32f })
                        foreach (float dz in new[] { -.3f, .3f })
                            Detail(chair, "ChairLeg", V(dx, .22f, dz), V(.08f, .44f, .08f), darkWood);
                }
            }
            // Three telephones at x = -5.3, -1.8 and 1.7. A successful prefab retires the matching
            // TelephoneSet_i and gets a shelf with two brackets, while the fallback builds a
            // primitive receiver and dial.
            for (int i = 0; i < 3; i++)
            {
                float x = -5.3f + i * 3.5f;
                if (AtelierModels.Place("RotaryTelephone", _root, "SalonRotaryTelephone", V(x, 1.1f, 59.92f), 180f) != null)
                {
                    RetireProp("TelephoneSet_" + i);
                    Detail(_root, "TelephoneShelf", V(x, 1.04f, 59.82f), V(1.25f, .12f, .9f), darkWood);
                    foreach (float bx in new[] { -.43f, .43f })
                        Detail(_root, "TelephoneShelfBracket", V(x + bx, .82f, 60.16f), V(.055f, .39f, .16f), Brass);
                    continue;
                }
                Transform phone = SetRoot("SalonTelephone", V(x, 1.15f, 60.15f), 0);
                Detail(phone, "TelephoneReceiver", V(0, .39f, -.04f), V(.91f, .13f, .19f), darkWood);
                foreach (float side in new[] { -1f, 1f })
                    Detail(phone, "ReceiverCup", V(side * .34f, .33f, -.04f), V(.21f, .16f, .27f), darkWood);
                Dial(phone, V(0, 0, -.25f), .19f, linen, 0);
            }
        }

        /// <summary>
        /// Puts a conservation pad, two linen supports and a brush on each authentication plinth
        /// and on the map table. Names that are not found under _root are skipped.
        /// </summary>
        private void RefinePalazzoRooms()
        {
            Material teal = Mat(new Color(.27f, .42f, .36f));
            foreach (string name in new[] { "AuthenticationPlinth_18_-20", "AuthenticationPlinth_25_-20", "AuthenticationPlinth_33_-20", "MapTable" })
            {
                Transform station = _root.Find(name); if (station == null) continue;
                Detail(station, "ConservationPad", V(0, .95f, 0), V(1.8f, .065f, .94f), teal);
                Detail(station, "LinenSupport", V(-.5f, 1.01f, 0), V(.23f, .10f, .74f), couch);
                Detail(station, "LinenSupport", V(.5f, 1.01f, 0), V(.23f, .10f, .74f), couch);
                Detail(station, "ConservationBrush", V(1.2f, .96f, 0), V(.025f, .03f, .48f), teak);
            }
        }

        /// <summary>
        /// Replaces the primitive gorge, peaks and viaduct of the sleeper_train scene with sculpted
        /// prefabs. These are grouped under one landscape root, with colliders off and tuned LOD
        /// switching.
        /// </summary>
        private void FinishRovinaLandscape(string key)
        {
            if (key != "sleeper_train") return;
            string[] recordedModels = { "RovinaGorgeLandscape", "RovinaViaductSpan", "CaelumAlpineMassifA", "CaelumAlpineMassifB" };
            // All four prefabs must load. If any is missing the method returns before hiding
            // anything, so the primitive landscape stays visible.
            foreach (string name in recordedModels)
                if (Resources.Load<GameObject>("Atelier/" + name) == null) return;

            // Only direct children of _root are checked. The named snowfield and gorge, and
            // anything starting with the peak or viaduct prefixes, have their renderers hidden but
            // their objects kept.
            foreach (Transform child in _root)
                if (child.name == "RovinaSnowfield" || child.name == "RovinaGorge" || child.name.StartsWith("RovinaPeak_")
                    || child.name.StartsWith("ViaductCrossbeam_") || child.name.StartsWith("ViaductBrace"))
                    foreach (Renderer renderer in child.GetComponentsInChildren<Renderer>()) renderer.enabled = false;

            Transform landscape = SetRoot("RovinaFinishedLandscape", Vector3.zero, 0);
            // Passing true to SetParent keeps the world pose that WorkroomProp gave the prop while
            // moving it under the landscape root.
            WorkroomProp("RovinaGorgeLandscape", "RovinaSculptedGorge", V(0, -32, 0), 0).SetParent(landscape, true);
            // Seven spans are laid end to end every 24 units, at z = -72, -48, … up to 72.
            for (int i = 0; i < 7; i++)
                WorkroomProp("RovinaViaductSpan", "RovinaIronSpan_" + i, V(0, -32, -72 + i * 24), 0).SetParent(landscape, true);
            foreach (float side in new[] { -1f, 1f })
            {
                for (int row = 0; row < 2; row++)
                {
                    // Row 0 is the near ridge line: seven masses at z = -144 + 48c, from -144 to
                    // 144, at |x| = 91 or 96 alternating. Row 1 is the far line: six masses at z =
                    // -150 + 60c, from -150 to 150, at |x| = 165. The two prefabs alternate on the
                    // parity of column + row.
                    int columns = row == 0 ? 7 : 6;
                    for (int column = 0; column < columns; column++)
                    {
                        float z = row == 0 ? -144 + column * 48 : -150 + column * 60;
                        float x = side * (row == 0 ? 91 + (column % 2) * 5 : 165);
                        Transform mass = WorkroomProp((column + row) % 2 == 0 ? "CaelumAlpineMassifA" : "CaelumAlpineMassifB",
                            "RovinaLayeredRidge_" + side + "_" + row + "_" + column, V(x, row == 0 ? -4 : -5, z), side < 0 ? 180 : 0);
                        float scale = row == 0 ? 1.55f : 1.9f;
                        // Heights cycle every three columns, giving 0.68, 0.74 and 0.80 on the
                        // near row and 1.2, 1.3 and 1.4 on the far row. The far row is also wider,
                        // at scale 1.9 against 1.55.
                        float height = row == 0 ? .68f + (column % 3) * .06f : 1.2f + (column % 3) * .1f;
                        mass.localScale = V(scale, height, scale);
                        mass.SetParent(landscape, true);
                    }
                }
            }
            // Caps each end with three large masses at x = -80, 0 and 80 and z = ±240. The ones on
            // the negative side are turned 180 degrees, like the side ridges.
            foreach (float side in new[] { -1f, 1f })
                for (int end = 0; end < 3; end++)
                {
                    Transform mass = WorkroomProp(end % 2 == 0 ? "CaelumAlpineMassifA" : "CaelumAlpineMassifB",
                        "RovinaEndRidge_" + side + "_" + end, V(-80 + end * 80, -34, side * 240), side < 0 ? 180 : 0);
                    mass.localScale = V(3.1f, 3.2f, 2.4f); mass.SetParent(landscape, true);
                }
            // The landscape is scenery only, so none of its colliders take part in physics.
            foreach (Collider collider in landscape.GetComponentsInChildren<Collider>()) collider.enabled = false;
            // LOD 0 is shown until a model drops below 16% of screen height, and LOD 1 from there
            // down to 0.1%. Writing levels[1] assumes each group has at least two levels.
            foreach (LODGroup group in landscape.GetComponentsInChildren<LODGroup>())
            {
                LOD[] levels = group.GetLODs();
                levels[0].screenRelativeTransitionHeight = .16f;
                levels[1].screenRelativeTransitionHeight = .001f;
                group.SetLODs(levels);
            }
        }
        /// <summary>
        /// Runs for the alpine_observatory key only. It retires the six legacy consoles and
        /// instruments and places eight console, bench and cabinet prefabs at fixed world poses.
        /// </summary>
        private void FinishScienceRooms(string key)
        {
            if (key != "alpine_observatory") return;
            // The industrial swap runs before the model check and has its own gate, so it can
            // complete even if the models below are missing.
            FinishIndustrialScience();
            string[] finishedModels = { "ScientificConsole", "OpticalBench", "InstrumentCabinet" };
            foreach (string name in finishedModels)
                if (Resources.Load<GameObject>("Atelier/" + name) == null) return;
            // Legacy fixtures are retired only after all three replacement prefabs have loaded, so
            // the room never loses a fixture without gaining its replacement.
            string[] legacyFixtures = { "OpticsConsole", "CryogenicsConsole", "SecondaryControlConsole", "WeatherConsole", "UplinkConsole", "SpectrographInstrument" };
            foreach (string name in legacyFixtures) RetireProp(name);

            WorkroomProp("OpticalBench", "CaelumOpticsBench", V(13.3f, .11f, -10.6f), -90);
            WorkroomProp("ScientificConsole", "CaelumCryogenicConsole", V(5.9f, .11f, -10.5f), 90);
            WorkroomProp("InstrumentCabinet", "CaelumOpticsStorage", V(11.7f, .11f, -13.25f), 0);
            WorkroomProp("ScientificConsole", "CaelumControlConsole", V(13.3f, .11f, 8), -90);
            WorkroomProp("OpticalBench", "CaelumSpectrographBench", V(-32, .11f, -10), 0);
            WorkroomProp("InstrumentCabinet", "CaelumCleanRoomStorage", V(-30, .11f, 4.4f), 180);
            WorkroomProp("ScientificConsole", "CaelumWeatherConsole", V(44.8f, .11f, 31.4f), -90);
            WorkroomProp("ScientificConsole", "CaelumUplinkConsole", V(38, .11f, 32.2f), 180);
        }

        /// <summary>
        /// Requires the server enclosure, dewar and telemetry panel prefabs. It replaces the server
        /// racks, nitrogen tank and telemetry panels with them, then adds gas piping, a cable tray
        /// and finally the reserve power cabinet.
        /// </summary>
        private void FinishIndustrialScience()
        {
            string[] models = { "ServerEnclosure", "CryogenicDewar", "TelemetryPanel" };
            foreach (string name in models) if (Resources.Load<GameObject>("Atelier/" + name) == null) return;
            // Four enclosures at z = -10.6, -7.9, -5.2 and -2.5 (steps of 2.7). Each one stands in
            // for both the rack and the instrument server of its row.
            for (int row = 0; row < 4; row++)
            {
                RetireProp("ServerRack_" + row); RetireProp("InstrumentServer_" + row);
                WorkroomProp("ServerEnclosure", "CaelumServerEnclosure_" + row, V(30.7f, .11f, -10.6f + row * 2.7f), -90);
            }
            // The fire-anchor cell is hidden and its colliders are turned off, while the object
            // itself is kept.
            Transform failedCell = _root.Find("ServerRackFireAnchor");
            HideRenderers(failedCell);
            if (failedCell != null) foreach (Collider collider in failedCell.GetComponentsInChildren<Collider>()) collider.enabled = false;

            RetireProp("CleanRoomNitrogenTank");
            WorkroomProp("CryogenicDewar", "CaelumNitrogenDewar", V(-34, .11f, 2.6f), 180);

            RetireProp("OxygenTelemetryPanel_Instrument");
            RetireProp("GeneratorSwitchboard_Instrument");
            Transform generator = _root.Find("GeneratorSwitchboard");
            // GetComponents reads only the switchboard's own colliders, not those of its children.
            if (generator != null) foreach (Collider collider in generator.GetComponents<Collider>()) collider.enabled = false;
            WorkroomProp("TelemetryPanel", "CaelumOxygenReadout", V(-35.7f, 1.35f, -8), 90);
            WorkroomProp("TelemetryPanel", "CaelumGeneratorReadout", V(-42, 1.35f, -30.6f), 0);

            // The return pipe runs along z at height 1.6 from 2.9 to LD_H, and the riser climbs
            // from that end up to 4.35, so the two meet at a corner. The saddles at z = 4.6 sit
            // along the riser.
            Transform gas = SetRoot("CaelumGasServices", Vector3.zero, 0);
            ServicePipe(gas, "GasReturn", V(-34.56f, 1.6f, 2.9f), V(-34.56f, 1.6f, LD_H), .035f, chrome);
            ServicePipe(gas, "GasRiser", V(-34.56f, 1.6f, LD_H), V(-34.56f, 4.35f, LD_H), .035f, chrome);
            foreach (float y in new[] { 1.8f, 3f, 4.15f }) Detail(gas, "GasPipeSaddle", V(-34.56f, y, 4.6f), V(.21f, .08f, .25f), Brass);
            // A short, wider brass sleeve from z = 2.87 to 3.03 covers the start of the return
            // pipe at 2.9.
            ServicePipe(gas, "HoseUnion", V(-34.56f, 1.6f, 2.87f), V(-34.56f, 1.6f, 3.03f), .065f, Brass);

            Transform tray = SetRoot("CaelumServerCableTray", Vector3.zero, 0);
            // The rails are 10 long and centred on z = -6.55, spanning -11.55 to -1.55. The
            // seventeen rungs run from -11.35 to -11.35 + 16 × 0.6 = -1.75, all inside them.
            foreach (float x in new[] { 31, 31.4f }) Detail(tray, "CableTrayRail", V(x, 3.29f, -6.55f), V(.06f, .12f, 10), chrome);
            for (int rung = 0; rung < 17; rung++) Detail(tray, "CableTrayRung", V(31.2f, 3.25f, -11.35f + rung * .6f), V(.46f, .055f, .065f), chrome);
            // Each feed rises from 2.78 to the tray at 3.25, at the same z as its enclosure (-10.6
            // + 2.7 × rack).
            for (int rack = 0; rack < 4; rack++) ServicePipe(tray, "RackFeed", V(31.27f, 2.78f, -10.6f + rack * 2.7f), V(31.27f, 3.25f, -10.6f + rack * 2.7f), .045f, darkWood);
            FinishReservePowerCabinet();
        }

        /// <summary>
        /// Only if its prefab loads, this retires the dead UPS bay, hides the renderers under
        /// BadgeCloneShellAnchor and places the cabinet with a "RESERVE POWER" label.
        /// </summary>
        private void FinishReservePowerCabinet()
        {
            if (Resources.Load<GameObject>("Atelier/CaelumReservePowerCabinet") == null) return;
            RetireProp("DeadUPSBay");
            HideRenderers(_root.Find("BadgeCloneShellAnchor"));
            Transform cabinet = WorkroomProp("CaelumReservePowerCabinet", "CaelumReservePower", V(25.8f, .11f, -11), 0);
            RecordsLabel(cabinet, "PowerCabinetTitle", "RESERVE POWER", V(-.36f, .754f, .847f), .86f, .065f, .48f);
        }

        /// <summary>
        /// Builds a pipe between two points. A four-point profile (axis, out to the radius, up the
        /// length, back to the axis) is turned into a solid cylinder along local up, starting at
        /// start. It is then rotated so that up points along end - start.
        /// </summary>
        private void ServicePipe(Transform parent, string name, Vector3 start, Vector3 end, float radius, Material material)
        {
            Vector3 delta = end - start;
            Transform pipe = StagecraftMesh.Turned(parent, name, start, "service-pipe-" + radius + "-" + delta.magnitude,
                new[] { new Vector2(0, 0), new Vector2(radius, 0), new Vector2(radius, delta.magnitude), new Vector2(0, delta.magnitude) },
                material, 20).transform;
            // For the riser, delta is (0, 2.75, 0), so the rotation is identity and the pipe is
            // 2.75 long. A pipe running along z is tipped 90 degrees from up onto that axis.
            pipe.localRotation = Quaternion.FromToRotation(Vector3.up, delta.normalized);
        }
        /// <summary>
        /// True when the name begins with any of the nine prefixes. The ordinal comparison is
        /// case-sensitive, so "GeneratorWall" matches but "generatorWall" does not.
        /// </summary>
        private static bool ScienceTechnicalWall(string name) => name.StartsWith("Generator", System.StringComparison.Ordinal) || name.StartsWith("CleanRoom", System.StringComparison.Ordinal) || name.StartsWith("VestibuleEast", System.StringComparison.Ordinal) || name.StartsWith("EastScience", System.StringComparison.Ordinal) || name.StartsWith("ServerLegal", System.StringComparison.Ordinal) || name.StartsWith("LegalArchive", System.StringComparison.Ordinal) || name.StartsWith("OpticsControl", System.StringComparison.Ordinal) || name.StartsWith("OpticsSouth", System.StringComparison.Ordinal) || name.StartsWith("WeatherStation", System.StringComparison.Ordinal);

        /// <summary>
        /// Runs for alpine_observatory only, and only if all three presentation prefabs load. It
        /// adds task lights, diagrams and grilles, runs the network, service, uplink, readout and
        /// planning passes in that order, and then retunes the existing practical lights.
        /// </summary>
        private void FinishSciencePresentation(string key)
        {
            if (key != "alpine_observatory") return;
            string[] models = { "ScienceWallLight", "VentilationGrille", "OpticsDiagram" };
            // If any of the three prefabs is missing, none of the calls below run, including the
            // sub-finishers.
            foreach (string name in models) if (Resources.Load<GameObject>("Atelier/" + name) == null) return;

            ScienceTaskLight("Optics", V(14.68f, 3.8f, -10.6f), -90, 18, false);
            ScienceTaskLight("Cryogenic", V(5.32f, 3.8f, -10.5f), 90, 18, false);
            ScienceTaskLight("Control", V(14.68f, 3.8f, 8), -90, 18, false);
            ScienceTaskLight("CleanBench", V(-32, 3.8f, -12.68f), 0, 18, false);
            ScienceTaskLight("CleanStorage", V(-30, 3.8f, 4.68f), 180, 18, false);
            ScienceTaskLight("ServerA", V(31.68f, 3.9f, -8), -90, 18, false);
            ScienceTaskLight("ServerB", V(31.68f, 3.9f, -2.8f), -90, 18, false);
            ScienceTaskLight("GeneratorA", V(-31.32f, 3.8f, -18.3f), -90, 18, false);
            ScienceTaskLight("GeneratorB", V(-31.32f, 3.8f, -26.2f), -90, 18, false);
            ScienceTaskLight("Weather", V(45.68f, 3.7f, 31.2f), -90, 18, false);
            ScienceTaskLight("Resolution", V(11.7f, 4.5f, -13.68f), 0, 2, true);
            ScienceTaskLight("Uplink", V(38, 3.8f, 32.68f), 180, 18, false);
            FinishOpticsDetails();

            ScienceDiagram("OpticalPath", V(14.68f, 1.75f, -2), -90);
            ScienceDiagram("SpectrographPath", V(-27.4f, 1.75f, -12.68f), 0);
            WorkroomProp("VentilationGrille", "CleanSupplyGrille", V(-25.1f, 3.55f, 4.68f), 180);
            WorkroomProp("VentilationGrille", "CleanReturnGrille", V(-35.68f, 3.55f, -9), 90);
            WorkroomProp("VentilationGrille", "OpticsReturnGrille", V(5.32f, 3.55f, -8), 90);
            WorkroomProp("VentilationGrille", "ServerSupplyGrille", V(27.5f, 3.55f, -.32f), 180);
            WorkroomProp("VentilationGrille", "GeneratorReturnGrille", V(-42, 3.55f, -30.68f), 0);
            WorkroomProp("VentilationGrille", "WeatherReturnGrille", V(31.32f, 3.5f, 31), 90);
            FinishInstrumentNetwork();
            FinishServerServiceBay();
            FinishLaserUplinkStation();
            FinishControlReadouts();
            FinishControlPlanningBay();
            // Each practical that exists and carries a Light is tinted the same cool white.
            // Missing objects and objects without a Light are skipped.
            string[] practicals = { "GeneratorPractical", "ServerPractical", "CleanRoomPractical", "ControlPractical", "WeatherPractical" };
            foreach (string name in practicals)
            {
                Transform child = _root.Find(name); Light practical = child == null ? null : child.GetComponent<Light>();
                if (practical != null) practical.color = new Color(.9f, .94f, 1);
            }
            // The null-conditional lookups skip a missing object, and the null check skips a
            // missing Light.
            Light control = _root.Find("ControlPractical")?.GetComponent<Light>();
            if (control != null) control.intensity = 6.0f;
            Light server = _root.Find("ServerPractical")?.GetComponent<Light>();
            if (server != null) server.intensity = 6.0f;
        }

        /// <summary>
        /// Places a file credenza with six labelled drawers, a document set and a labelled atlas,
        /// plus a shadowless task light. All three prefabs must load first.
        /// </summary>
        private void FinishControlPlanningBay()
        {
            string[] models = { "CaelumFileCredenza", "CaelumDocumentSet", "CelestialAtlas" };
            foreach (string name in models) if (Resources.Load<GameObject>("Atelier/" + name) == null) return;
            Transform credenza = WorkroomProp("CaelumFileCredenza", "CaelumControlPlanningFiles", V(5.8f, .11f, 5.3f), 90);
            string[] drawerLabels = { "SHIFT LOGS", "PLATE INDEX", "FIELD NOTES", "EXPOSURES", "EPHEMERIDES", "CALIBRATION" };
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 2; column++)
                {
                    // The label index is row × 2 + column, so row 0 holds SHIFT LOGS and PLATE
                    // INDEX, and row 2 holds EPHEMERIDES and CALIBRATION. Drawers sit at x = ±0.79
                    // and y = 0.32, 0.70 and 1.08.
                    TMPro.TextMeshPro label = RecordsLabel(credenza, "PlanningDrawer_" + row + "_" + column, drawerLabels[row * 2 + column], V(column == 0 ? -.79f : .79f, .32f + row * .38f, .474f), .28f, .054f, .18f);
                    label.color = new Color(.10f, .21f, .22f);
                }
            WorkroomProp("CaelumDocumentSet", "CaelumControlPlanningDocuments", V(5.8f, 1.4935f, 5.3f), 90);
            Transform atlas = WorkroomProp("CelestialAtlas", "CaelumControlPlanningAtlas", V(5.32f, 1.85f, 5.3f), 90);
            RecordsLabel(atlas, "PlanningAtlasTitle", "CELESTIAL ATLAS", V(0, 2.54f, .156f), 1.06f, .105f, .49f);
            RecordsLabel(atlas, "PlanningAtlasFooter", "CONTROL ROOM", V(0, .16f, .156f), 1.06f, .105f, .43f);
            ScienceTaskLight("ControlPlanning", V(5.32f, 4.72f, 5.3f), 90, 3, true);
            // This lookup expects ScienceTaskLight to have just created
            // CaelumTaskFixture_ControlPlanning under _root with a Light inside it.
            _root.Find("CaelumTaskFixture_ControlPlanning").GetComponentInChildren<Light>().shadows = LightShadows.None;
        }

        /// <summary>
        /// Places up to three readout panels across x = 5 to 15 on the control wall. Each gets a
        /// title, a legend and either three index labels or three numbered workflow steps, plus its
        /// own shadowless light.
        /// </summary>
        private void FinishControlReadouts()
        {
            string[] models = { "CaelumTrackingReadout", "CaelumAcquisitionReadout", "CaelumObservingPlan" };
            string[] titles = { "TRACKING", "ACQUISITION", "OBSERVING PLAN" };
            string[] legends = { "CELESTIAL REFERENCE", "OPTICAL ALIGNMENT", "OBSERVING WORKFLOW" };
            for (int i = 0; i < models.Length; i++)
            {
                // Unlike the other passes, each panel is gated on its own, so a missing prefab
                // skips just that panel.
                if (Resources.Load<GameObject>("Atelier/" + models[i]) == null) continue;
                // The centres of three equal thirds of the span from 5 to 15: 6.67, 10 and 13.33.
                float x = 5 + (i + .5f) * (10f / 3f);
                Transform readout = WorkroomProp(models[i], "CaelumControlReadout_" + i, V(x, 1.95f, 15.87f), 180);
                RecordsLabel(readout, "ReadoutTitle", titles[i], V(0, 1.56f, .135f), 2.08f, .19f, .76f);
                RecordsLabel(readout, "ReadoutLegend", legends[i], V(0, .19f, .135f), 2.08f, .10f, .48f);
                if (i < 2)
                {
                    string[] indices = i == 0 ? new[] { "RA", "DEC", "HA" } : new[] { "X", "Y", "FOCUS" };
                    // Rows step down 0.28 from 1.21 on the tracking panel (1.21, 0.93, 0.65) and
                    // 0.32 from 1.12 on the acquisition panel (1.12, 0.80, 0.48).
                    for (int row = 0; row < 3; row++)
                        RecordsLabel(readout, "ReadoutIndex_" + row, indices[row], V(i == 0 ? -.82f : -.79f, (i == 0 ? 1.21f : 1.12f) - row * (i == 0 ? .28f : .32f), .145f), .34f, .095f, .44f);
                }
                else
                {
                    string[] steps = { "PREPARE", "OBSERVE", "ARCHIVE" };
                    for (int row = 0; row < 3; row++)
                    {
                        TMPro.TextMeshPro step = RecordsLabel(readout, "WorkflowStep_" + row, steps[row], V(-.12f, 1.19f - row * .31f, .153f), 1.23f, .16f, .65f);
                        step.color = new Color(.10f, .21f, .22f);
                        // The numbers read "01", "02" and "03" beside their steps, at the same
                        // heights.
                        RecordsLabel(readout, "WorkflowNumber_" + row, "0" + (row + 1), V(.78f, 1.19f - row * .31f, .154f), .17f, .12f, .49f);
                    }
                }
                ScienceTaskLight("ControlReadout_" + i, V(x, 3.91f, 15.74f), 180, 2.2f, true);
                _root.Find("CaelumTaskFixture_ControlReadout_" + i).GetComponentInChildren<Light>().shadows = LightShadows.None;
            }
        }

        /// <summary>
        /// If the uplink prefab loads, this silences the derelict console under LaserUplinkAnchor
        /// and places a labelled operator station with a task light at the SUN z coordinate.
        /// </summary>
        private void FinishLaserUplinkStation()
        {
            if (Resources.Load<GameObject>("Atelier/CaelumLaserUplinkStation") == null) return;
            Transform derelictConsole = _root.Find("LaserUplinkAnchor");
            if (derelictConsole != null)
            {
                // The console's LOD groups are disabled before its renderers are hidden and its
                // colliders turned off. The object is kept, but it is no longer seen or touched.
                foreach (LODGroup group in derelictConsole.GetComponentsInChildren<LODGroup>()) group.enabled = false;
                HideRenderers(derelictConsole);
                foreach (Collider collider in derelictConsole.GetComponentsInChildren<Collider>()) collider.enabled = false;
            }
            Transform station = WorkroomProp("CaelumLaserUplinkStation", "CaelumLaserUplinkOperator", V(6.05f, .11f, SUN), 90);
            RecordsLabel(station, "UplinkStationTitle", "LASER UPLINK", V(0, 1.779f, -.099f), 2.3f, .061f, .47f);
            ScienceTaskLight("LaserOperator", V(5.32f, 3.8f, SUN), 90, 6, false);
        }
    }
}
