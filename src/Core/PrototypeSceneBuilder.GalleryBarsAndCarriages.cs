/*
 * Upgrades already-built scenes, one scene key at a time: a gallery workroom, AV gear, bars,
 * several sleeper-train carriages and a cartography room. Each Finish method takes the scene key
 * and stops early unless the key matches and the Atelier resources it checks all load. It then
 * retires or hides older props under `_root`, places replacement props with WorkroomProp, and adds
 * or retunes lights. These steps find existing children of `_root` by name, and sometimes by
 * position, so those props must already be in the scene. BarStation and SleeperTaskLight are
 * shared helpers that build a counter-and-cabinet group or a parented downward spot.
 */
using System;
using System.Linq;
using MurderMystery.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MurderMystery.Core {
public sealed partial class PrototypeSceneBuilder : MonoBehaviour
{
    void FinishAuthenticationGallery(string key)
    {
        // Only the palazzo scene has this workroom; any other key leaves the scene untouched.
        if (key != "venetian_palazzo") { return; }

        var assets = new[]
        {
            "AuthenticationWorkbench", "CanvasInspectionCradle",
            "AuthenticationToolCabinet", "SurveyDeskLamp"
        };
        // All four assets must load before anything is retired. If even one is missing, the method
        // returns with the old plinths still in place.
        for (var i = 0; i < assets.Length; i++)
        {
            if (Resources.Load<GameObject>("Atelier/" + assets[i]) == null) { return; }
        }
        // Replace the plinths, the interim assay bench and the notary desk.
        var plinths = new[]
        {
            "AuthenticationPlinth_18_-20", "AuthenticationPlinth_25_-20",
            "AuthenticationPlinth_33_-20", "AuthenticationPlinth_18_-5",
            "AuthenticationPlinth_33_-5"
        };
        // This array runs parallel to `plinths`: index i pairs each retired plinth with the spot
        // where its workbench goes, so the two arrays must stay the same length and order.
        var workPositions = new[]
        {
            V(18f, 0f, SS_AFT), V(25f, 0f, SS_AFT), V(33f, 0f, SS_AFT),
            V(18f, 0f, -5f), V(33f, 0f, -5f)
        };
        for (var i = 0; i < workPositions.Length; i++)
        {
            RetireProp(plinths[i]);
            var bench = WorkroomProp("AuthenticationWorkbench",
                "AuthenticationWorktable_" + i, workPositions[i], 90f);
            // TransformPoint turns the lamp's offset in bench space into a world position, so the
            // lamp sits on the same corner of the bench whatever the bench's yaw.
            var lamp = WorkroomProp("SurveyDeskLamp",
                "AuthenticationTaskLamp_" + i,
                bench.TransformPoint(V(-1.48f, 1.308f, -0.52f)), 90f);
            var poolObject = new GameObject("ConservationTaskPool");
            // The pool is parented to the lamp with local coordinates kept (`false`), so the
            // offset below is measured from the lamp itself.
            poolObject.transform.SetParent(lamp, false);
            poolObject.transform.localPosition = V(0f, 0.425f, -0.06f);
            // A 90° turn about X points the spot's forward axis (+Z) straight down (-Y), onto the
            // worktable.
            poolObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var pool = poolObject.AddComponent<Light>();
            pool.type = LightType.Spot;
            pool.spotAngle = 110f;
            pool.innerSpotAngle = 65f;
            pool.color = new Color(1f, 0.92f, 0.78f);
            pool.intensity = 0.32f;
            pool.range = 2.8f;
            pool.shadows = LightShadows.None;
        }
        RetireProp("AuthenticationAssayBench");
        // The numbers are folded into the names, giving "AuthenticationDrawerBank_3" and
        // "AuthenticationDrawerBank_7".
        foreach (var z in new[] { 3f, 7f })
        {
            WorkroomProp("AuthenticationToolCabinet",
                "AuthenticationDrawerBank_" + z, V(34.5f, 0f, z), 270f);
        }
        WorkroomProp("CanvasInspectionCradle",
            "AuthenticationCanvasEast", V(38.1f, 0f, -7.5f), 270f);
        WorkroomProp("CanvasInspectionCradle",
            "AuthenticationCanvasNorth", V(17f, 0f, 6f), 90f);
        RetireProp("NotaryDesk");
        WorkroomProp("WritingDesk", "AuthenticationNotaryDesk",
            V(21.5f, 0f, 5f), 0f);
        WorkroomProp("FanChair", "AuthenticationNotaryChair",
            V(21.5f, 0f, 3.7f), 0f);
        WorkroomProp("CasedOpalChandelier",
            "AuthenticationChandelier_Cabinet", V(31.5f, 6.91f, 5f), 0f);
        var cabinetPoolObject = new GameObject("AuthenticationCabinetPool");
        cabinetPoolObject.transform.SetParent(_root, false);
        cabinetPoolObject.transform.localPosition = V(31.5f, 5.6f, 5f);
        // The direction (3, -4.4, 0) aims the spot toward +X and down, about 56° below the
        // horizontal (atan(4.4/3)).
        cabinetPoolObject.transform.localRotation =
            Quaternion.LookRotation(V(3f, -4.4f, 0f));
        // The intensity is far higher than the lamp pools' 0.32, because this light reaches about
        // 1.3 units down to the floor area from ceiling height over a 9-unit range.
        var cabinetPool = cabinetPoolObject.AddComponent<Light>();
        cabinetPool.type = LightType.Spot;
        cabinetPool.spotAngle = 95f;
        cabinetPool.innerSpotAngle = 70f;
        cabinetPool.color = new Color(1f, 0.91f, 0.77f);
        cabinetPool.intensity = 18f;
        cabinetPool.range = 9f;
        cabinetPool.shadows = LightShadows.None;
        // Each of the two ceiling positions gets a chandelier plus its own downward spot. Both
        // stay together in one loop body, so adding a position keeps them in pairs.
        foreach (var z in new[] { SS_AFT, -4f })
        {
            WorkroomProp("CasedOpalChandelier",
                "AuthenticationChandelier_" + z, V(25f, 6.91f, z), 0f);
            var poolObject = new GameObject("AuthenticationCeilingPool");
            poolObject.transform.SetParent(_root, false);
            poolObject.transform.localPosition = V(25f, 5.6f, z);
            poolObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var pool = poolObject.AddComponent<Light>();
            pool.type = LightType.Spot;
            pool.spotAngle = 140f;
            pool.innerSpotAngle = 105f;
            pool.color = new Color(1f, 0.91f, 0.77f);
            pool.intensity = 12f;
            pool.range = 15f;
            pool.shadows = LightShadows.None;
        }
    }

    // Bellandi's livestream floor: three authored production cameras replace
    // the livestream cameras and tripods; the auction speaker is replaced by
    // the shared portable speaker.
    void FinishAVEquipment(string key)
    {
        // Both prefabs must load before any livestream camera is retired, so a partial swap can't
        // happen.
        if (key == "venetian_palazzo"
            && Resources.Load<GameObject>("Atelier/ProductionCamera") != null
            && Resources.Load<GameObject>("Atelier/PortableSpeaker") != null)
        {
            for (var i = 0; i < 3; i++)
            {
                RetireProp("LivestreamCamera_" + i);
                RetireProp("LivestreamTripod_" + i);
                // The cameras stand in a row 6.5 units apart along x: -33, -26.5 and -20.
                var cameraPosition = V(-33f + i * 6.5f, 0.13f, -4f);
                // The target keeps the camera's own height, so the vector lies flat and only yaw
                // is found from it.
                var toRostrum = V(-25f, cameraPosition.y, -12.8f) - cameraPosition;
                // Atan2(x, z) gives a yaw where 0° faces +Z. For i = 0, toRostrum = (8, 0, -8.8)
                // gives about 137.7°. For i = 2, (-5, 0, -8.8) gives about -150.4°.
                WorkroomProp("ProductionCamera", "BellandiProductionCamera_" + i,
                    cameraPosition,
                    Mathf.Atan2(toRostrum.x, toRostrum.z) * Mathf.Rad2Deg);
            }
            RetireProp("LotSeventeenSpeaker");
            WorkroomProp("PortableSpeaker", "BellandiAuctionSpeaker",
                V(-33.5f, 0.13f, -18f), 120f);
        }
        else if (key == "desert_excavation"
            && Resources.Load<GameObject>("Atelier/DocumentationCamera") != null)
        {
            RetireProp("IntakeCamera");
            RetireProp("IntakeCameraStand");
            WorkroomProp("DocumentationCamera", "IntakeDocumentationCamera",
                V(39f, 0.1f, -28f), 260.54f);
            // Give the practical lamp above the intake trolley a clear,
            // documentation-grade white-warm source.
            var campLamp = _root.Find("CampLamp_32_-29");
            // The lamp is only moved and retuned when it exists. Its Light is read straight from
            // the same object.
            if (campLamp != null)
            {
                campLamp.position = V(35.5f, 4.35f, -28.5f);
                var light = campLamp.GetComponent<Light>();
                light.color = new Color(1f, 0.92f, 0.82f);
                light.range = 12f;
            }
        }
    }

    // Bars: the shared counter and cabinet replace the primitive bar blocks,
    // and small upholstered stools make the rail read as somewhere to sit.
    void FinishBars(string key)
    {
        // These checks run before the key is looked at, so a missing bar asset stops every scene's
        // bar rebuild.
        foreach (var asset in new[] { "BarCounter", "BarCredenza",
                                      "UpholsteredBarStool", "BottleService" })
        {
            if (Resources.Load<GameObject>("Atelier/" + asset) == null) { return; }
        }
        if (key == "yacht")
        {
            // Retire the flat bar blocks, then build bar stations with
            // upholstered stools opposite.
            foreach (var retired in new[] { "BarTop", "BarFront", "BarFoot",
                                            "BackBar", "BackBarCabinet" })
            {
                RetireProp(retired);
            }
            // The shelves are named BShelf0 to BShelf2, and the old stools and legs run from 0 to
            // 4.
            for (var i = 0; i < 3; i++) RetireProp("BShelf" + i);
            for (var i = 0; i < 5; i++)
            {
                RetireProp("Stool_" + i);
                RetireProp("StoolLeg_" + i);
            }
            foreach (var cz in new[] { -14.6f, -11.4f })
            {
                // The counter (x 11.2) and cabinet (x 15.35) share the same z and sit 4.15 units
                // apart. With yaw -90 the trays step along z (see BarStation).
                BarStation("AureliaBar", V(11.2f, 0.11f, cz),
                    V(15.35f, 0.11f, cz), -90f);
            }
            for (var i = 0; i < 5; i++)
            {
                // The stools sit 1.5 units apart along z: -16, -14.5, -13, -11.5 and -10.
                WorkroomProp("UpholsteredBarStool", "AureliaBarStool",
                    V(9.75f, 0.11f, -16f + i * 1.5f), 90f);
            }
            // Sky lounge bar rebuilt as a bar station, with stools facing it.
            RetireProp("SL_BarTop");
            RetireProp("SL_BarBase");
            BarStation("SkyLoungeBar", V(9.5f, 7.11f, -16f),
                V(9.5f, 7.11f, -19.15f), 0f);
            foreach (var sz in new[] { 8.7f, 10.3f })
            {
                WorkroomProp("UpholsteredBarStool", "SkyLoungeStool",
                    V(sz, 7.11f, -14.6f), 180f);
            }
            PtLight("SkyLoungeBarPool", V(9.5f, 11.35f, -16f), 0.03f,
                new Color(1f, 0.87f, 0.7f), 1.8f, 6f);
            // Reposition the two sky lounge pieces around the new bar.
            var skyPainting1 = _root.Find("Ptg_SkyL1");
            // The two paintings sit 0.8333 units either side of the bar's x of 9.5, splitting the
            // wall behind the cabinet (z -19.15) into thirds at z -19.8.
            if (skyPainting1 != null)
                skyPainting1.position = V(8.6667f, 10.075f, -19.8f);
            var skyPainting2 = _root.Find("Ptg_SkyL2");
            if (skyPainting2 != null)
                skyPainting2.position = V(10.3333f, 10.075f, -19.8f);
            // Warm pools over the Aurelia bar and the piano.
            foreach (var bz in new[] { -15f, -11f })
            {
                PtLight("AureliaBarPool", V(11.2f, 4.35f, bz), 0.03f,
                    new Color(1f, 0.87f, 0.68f), 2.0f, 7f);
            }
            PtLight("AureliaPianoPool", V(-13f, 4.35f, SS_AFT), 0.03f,
                new Color(1f, 0.89f, 0.73f), 1.8f, 6f);
        }
        else if (key == "sleeper_train")
        {
            RetireProp("LoungeBarCounter");
            RetireProp("BottleMirror");
            foreach (var bz in new[] { -51.2f, -54.4f, -57.6f })
            {
                // Three counter and cabinet pairs run down the carriage 3.2 units apart. Each
                // counter is at x 3 and its cabinet at x 6.4.
                BarStation("CarriageBar", V(3f, 0.13f, bz), V(6.4f, 0.13f, bz), -90f);
            }
            foreach (var sz in new[] { -50f, -52.2f, -56.6f, -58.8f })
            {
                // The stools keep out of the line of the middle station (z -54.4) and take two
                // slots on each side of it.
                WorkroomProp("UpholsteredBarStool", "CarriageBarStool",
                    V(1.55f, 0.13f, sz), 90f);
            }
        }
        else if (key == "art_deco_theatre")
        {
            RetireProp("LobbyBar");
            RetireProp("LobbyBackBar");
            BarStation("LyricLobbyBar", V(-31.5f, 0.13f, -49f),
                V(-35.4f, 0.13f, -49f), 90f);
            foreach (var sz in new[] { -49.8f, -48.2f })
            {
                WorkroomProp("UpholsteredBarStool", "LyricLobbyStool",
                    V(-30.05f, 0.13f, sz), -90f);
            }
            PtLight("LyricBarPool", V(-31.5f, 5.8f, -49f), 0.03f,
                new Color(1f, 0.86f, 0.65f), 2.0f, 8f);
        }
        else if (key == "venetian_palazzo")
        {
            RetireProp("BallroomBar");
            RetireProp("BallroomBottleMirror");
            foreach (var bz in new[] { 1.8f, 5f, 8.2f })
            {
                // The stations run 3.2 units apart (z 1.8, 5 and 8.2). The five stools at x -35.35
                // step by 2.2 from z 1 to 9.8.
                BarStation("PalazzoBallroomBar", V(-36.8f, 0.13f, bz),
                    V(-39.4f, 0.13f, bz), 90f);
            }
            foreach (var sz in new[] { 1f, 3.2f, 5.4f, 7.6f, 9.8f })
            {
                WorkroomProp("UpholsteredBarStool", "PalazzoBarStool",
                    V(-35.35f, 0.13f, sz), -90f);
            }
            foreach (var pz in new[] { 2.5f, 7.5f })
            {
                PtLight("PalazzoBarPool", V(-36.8f, WALL_H, pz), 0.03f,
                    new Color(1f, 0.88f, 0.72f), 2.1f, 8f);
            }
        }
    }

    // A bar station: the counter at `counter` and the matching cabinet at
    // `cabinet`, with bottle trays on the cabinet and a serving tray on the
    // counter.
    void BarStation(string name, Vector3 counter, Vector3 cabinet, float yaw)
    {
        WorkroomProp("BarCounter", name + "Counter", counter, yaw);
        WorkroomProp("BarCredenza", name + "Cabinet", cabinet, yaw);
        // This rotation turns each offset into the station's frame, so the trays keep their place
        // on the furniture whatever the yaw. With yaw -90, an offset of (0.8, 0, 0) becomes (0, 0,
        // 0.8).
        var toCounter = Quaternion.Euler(0f, yaw, 0f);
        // Two bottle trays on the cabinet's corners.
        foreach (var side in new[] { -0.8f, 0.8f })
        {
            // The two trays sit ±0.8 units along the cabinet's width, at a height of 0.945 on its
            // top.
            WorkroomProp("BottleService", name + "BottleTray",
                cabinet + toCounter * V(side, 0.945f, 0f), yaw);
        }
        // The serving tray is turned a further 180° so it faces the opposite way from the
        // cabinet's trays.
        WorkroomProp("BottleService", name + "ServingTray",
            counter + toCounter * V(0.9f, 1.165f, -0.1f), yaw + 180f);
    }

    // Courier baggage enclosure, trunk and luggage rack for the sleeper train.
    void FinishCarriageBaggage(string key)
    {
        if (key != "sleeper_train") return;
        foreach (var asset in new[] { "CarriageBaggageEnclosure",
                                      "CarriageBaggageRack",
                                      "CarriageCourierTrunk", "TravelTrunk" })
        {
            if (Resources.Load<GameObject>("Atelier/" + asset) == null) return;
        }
        // Retire the superseded baggage furniture.
        foreach (Transform child in _root)
        {
            // Cage parts named `_Joinery` or `_ArchitecturalRelief` are switched off outright.
            // Other cage parts stay active but lose their renderers and colliders.
            if (child.name.StartsWith("CourierCage"))
            {
                if (child.name.Contains("_Joinery")
                    || child.name.Contains("_ArchitecturalRelief"))
                {
                    child.gameObject.SetActive(false);
                }
                else
                {
                    HideRenderers(child);
                    foreach (var collider in child.GetComponentsInChildren<Collider>())
                        collider.enabled = false;
                }
            }
            // `&&` binds tighter than `||`, so there are two separate tests: a DoorCasement within
            // 0.01 of (-2, 0, -25.5), or a CarriageSideTable whose z is -25. Matching on position
            // picks one copy from among objects that share a name.
            if (child.name == "DoorCasement" && Vector3.Distance(child.position,
                      V(-2f, 0f, -25.5f)) < 0.01f
                || child.name == "CarriageSideTable"
                && Mathf.Abs(child.position.z + 25f) < 0.01f)
            {
                child.gameObject.SetActive(false);
            }
        }
        // Both vane case parts are looked up and used without a null check, so this step expects
        // them to be under `_root`.
        foreach (var vaneCasePart in new[] { "VaneInnerCase", "VaneCaseSeal" })
        {
            var part = _root.Find(vaneCasePart);
            HideRenderers(part);
            foreach (var collider in part.GetComponentsInChildren<Collider>()) collider.enabled = false;
        }
        var enclosure = WorkroomProp("CarriageBaggageEnclosure",
            "NachtsternBaggageEnclosure", V(-3.6f, 0.125f, -21f), 0f);
        // Two handling notices, one facing north and one facing south.
        var northLabel = RecordsLabel(enclosure, "BaggageNorthLabel",
            "COURIER / BAGGAGE",
            V(0f, 2.86f, 4.612f), 1.97f, 0.18f, 0.59f);
        var southLabel = RecordsLabel(enclosure, "BaggageSouthLabel",
            "COURIER / BAGGAGE",
            V(0f, 2.86f, -3.912f), 1.97f, 0.18f, 0.59f);
        // Resetting to identity gives the south label a different rotation from the north one,
        // which keeps the rotation RecordsLabel gave it, while its z offset of -3.912 puts it on
        // the other face.
        southLabel.transform.localRotation = Quaternion.identity;
        WorkroomProp("CarriageCourierTrunk", "NachtsternCourierTrunk",
            V(-4.2f, 0.125f, -23.8f), 0f);
        // Luggage stowed on the rack, off the floor.
        var stowagePosition = V(-5.36f, 0.125f, -20.2f);
        var stowage = WorkroomProp("CarriageBaggageRack", "NachtsternBaggageRack",
            stowagePosition, 90f);
        // Each shelf is 0.91 above the one below, starting from a base of 0.115, and each case is
        // lifted 0.15 onto the shelf. That gives heights of 0.265, 1.175 and 2.085: two cases on
        // each lower shelf at x ±0.82 and one centred on top.
        var shelfOffsets = new[]
        {
            V(-0.82f, 0.115f + 0.15f, -0.07f),
            V(0.82f, 0.115f + 0.15f, -0.07f),
            V(-0.82f, 0.115f + 0.91f + 0.15f, -0.07f),
            V(0.82f, 0.115f + 0.91f + 0.15f, -0.07f),
            V(0f, 0.115f + 1.82f + 0.15f, -0.07f)
        };
        var designed = 0;
        foreach (var shelfOffset in shelfOffsets)
        {
            // The colour depends on the count before the increment, so cases 0, 2 and 4 are green
            // and cases 1 and 3 are brown. The same `designed++` numbers the names 0 to 4.
            var tone = designed % 2 == 0
                ? new Color(0.24f, 0.34f, 0.31f)
                : new Color(0.4f, 0.24f, 0.16f);
            AtelierModels.Place("TravelTrunk", stowage,
                "StowedTravelCase_" + designed++,
                shelfOffset, 180f, "Leather", tone);
        }
    }

    // Cab instruments: driver console with hood lights, driver seat, forward
    // converter and four brake lockers.
    void FinishCarriageCab(string key)
    {
        // The cab rebuild is only for the sleeper train. The seat reuses the bar stool asset, so
        // that asset is checked here as well.
        if (key != "sleeper_train") return;
        foreach (var asset in new[] { "CarriageDriverConsole",
                                      "CarriageConverterCabinet",
                                      "CarriageBrakeLocker", "UpholsteredBarStool" })
        {
            if (Resources.Load<GameObject>("Atelier/" + asset) == null) return;
        }
        // The old cab props are hidden rather than deactivated: their renderers and colliders are
        // turned off and the objects stay active. Names that aren't found are skipped.
        foreach (var houseProp in new[] { "CabControlBank", "CabTelemetryGlow",
                                          "ForwardConverter", "BrakeLocker_0",
                                          "BrakeLocker_1", "BrakeLocker_2", "BrakeLocker_3" })
        {
            var prop = _root.Find(houseProp);
            if (prop == null) continue;
            HideRenderers(prop);
            foreach (var collider in prop.GetComponentsInChildren<Collider>())
                collider.enabled = false;
        }
        RetireProp("CabTelemetryGlow_Instrument");
        foreach (Transform child in _root)
        {
            // Retire the legacy side table in the cab.
            if (child.name == "CarriageSideTable"
                && Mathf.Abs(child.position.z - 65f) < 0.01f)
            {
                child.gameObject.SetActive(false);
            }
        }
        // Nose to the driving position.
        var console = WorkroomProp("CarriageDriverConsole", "NachtsternDriverConsole",
            V(-0.6f, 0.125f, 78.65f), 180f);
        RecordsLabel(console, "DriverConsoleLegend", "NACHTSTERN",
            V(0f, 1.93f, -0.273f), 0.62f, 0.059f, 0.45f).color = new Color(0.1f, 0.21f, 0.22f);
        // The two hood lights sit at ±2 across the console in its local space. With angle 110,
        // SleeperTaskLight gives an inner cone of 80°.
        foreach (var hoodX in new[] { -2f, 2f })
        {
            SleeperTaskLight(console, "InstrumentHoodLight",
                V(hoodX, 2.026f, -0.26f), 0.08f, 2.1f, 110f);
        }
        WorkroomProp("UpholsteredBarStool", "NachtsternDriverSeat",
            V(-2.3f, 0.1101532f, 76.6f), 0f);
        var converter = WorkroomProp("CarriageConverterCabinet",
            "NachtsternForwardConverter", V(-5.7f, 0.125f, 71.4f), 90f);
        RecordsLabel(converter, "ConverterLegend", "CONVERTER",
            V(0f, 1.39f, 0.615f), 0.65f, 0.1f, 0.54f).color = new Color(0.1f, 0.21f, 0.22f);
        // Four labelled brake lockers along the rear wall.
        for (var i = 0; i < 4; i++)
        {
            var locker = WorkroomProp("CarriageBrakeLocker",
                "NachtsternBrakeLocker_" + i,
                V(i == 0 ? 5.88f : 5.9f - i * 3.8f, 0.125f, 64.8f), 0f);
            RecordsLabel(locker, "BrakeLockerLegend",
                "BRAKE 0" + (i + 1), V(0f, 2.3f, 0.482f),
                0.83f, 0.1f, 0.6f).color = new Color(0.1f, 0.21f, 0.22f);
        }
    }

    // Electrical bay: the relay cabinet and diagnostic bench replace the
    // house-styled bay panel, bench and relays.
    void FinishCarriageService(string key)
    {
        if (key != "sleeper_train"
            || Resources.Load<GameObject>("Atelier/CarriageRelayCabinet") == null
            || Resources.Load<GameObject>("Atelier/CarriageDiagnosticBench") == null)
        {
            return;
        }
        foreach (var houseProp in new[] { "ElectricalBayPanel", "LuisDiagnosticBench",
                                          "ElectricalRelay_0", "ElectricalRelay_1",
                                          "ElectricalRelay_2", "ElectricalRelay_3" })
        {
            var prop = _root.Find(houseProp);
            if (prop == null) continue;
            HideRenderers(prop);
            foreach (var collider in prop.GetComponentsInChildren<Collider>())
                collider.enabled = false;
        }
        // Deactivate the bay panel's _Joinery and _ArchitecturalRelief pieces.
        foreach (var leftover in _root.Cast<Transform>()
                                      .Where(t => t.name.StartsWith("ElectricalBayPanel")
                                               && (t.name.Contains("_Joinery")
                                                   || t.name.Contains("_ArchitecturalRelief")))
                                      .ToList())
        {
            leftover.gameObject.SetActive(false);
        }
        var relayCabinet = WorkroomProp("CarriageRelayCabinet",
            "NachtsternRelayCabinet", V(2f, 0.125f, -22f), -90f);
        for (var i = 0; i < 4; i++)
        {
            // The four labels sit at x -1.35, -0.45, 0.45 and 1.35 (a 0.9 step, centred on the
            // cabinet), reading "RELAY 01" to "RELAY 04".
            RecordsLabel(relayCabinet, "RelayIndex_" + i,
                "RELAY 0" + (i + 1), V(-1.35f + i * 0.9f, 0.788f, 0.336f + 0.135f),
                0.32f, 0.045f, 0.12f).color = new Color(0.1f, 0.21f, 0.22f);
        }
        var bench = WorkroomProp("CarriageDiagnosticBench",
            "NachtsternDiagnosticBench", V(1.3f, 0.125f, -18.2f), 90f);
        var taskLight = new GameObject("DiagnosticTaskLight");
        taskLight.transform.SetParent(bench, false);
        taskLight.transform.localPosition = V(1.42f, 1.643f, -0.09f);
        // The turn about X points the light down onto the bench top, as in the other task lights.
        taskLight.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        var light = taskLight.AddComponent<Light>();
        light.type = LightType.Spot;
        light.color = new Color(1f, 0.92f, 0.76f);
        light.intensity = 0.6f;
        light.range = 2f;
        light.spotAngle = 105f;
        light.innerSpotAngle = 75f;
        light.shadows = LightShadows.None;
    }

    // Sleeper cabin fit-out: each berth gets a bedside companion with a
    // reading light and a cabin wardrobe; the staff pantry counter is
    // replaced by the tea pantry with a work light above its counter.
    void FinishCarriageSleeper(string key)
    {
        if (key != "sleeper_train") return;
        if (Resources.Load<GameObject>("Atelier/CarriageCabinWardrobe") == null
            || Resources.Load<GameObject>("Atelier/CarriageBerthCompanion") == null
            || Resources.Load<GameObject>("Atelier/CarriageTeaPantry") == null)
        {
            return;
        }
        var berthNames = new[] { "SleeperA_Berth_31.2", "SleeperA_Berth_36",
                                 "SleeperA_Berth_40.8",
                                 "CompartmentFiveBerth", "CompartmentEightBerth" };
        // A berth that isn't found is skipped, but `i` still advances, so the bedside and wardrobe
        // names keep their index in `berthNames`.
        for (var i = 0; i < berthNames.Length; i++)
        {
            var berth = _root.Find(berthNames[i]);
            if (berth == null) continue;
            // The companion and wardrobe are placed from the berth's local z: 1.15 and 1.65 units
            // along from it. Passing these positions to WorkroomProp as plain coordinates assumes
            // berths sit directly under `_root`.
            var berthZ = berth.localPosition.z;
            var bedLift = berth.Find("TailoredSleeperBed");
            // The bed is reset to a fixed local offset of 0.125 up inside its berth, taking over
            // any earlier local position.
            if (bedLift != null) bedLift.localPosition = V(0f, 0.125f, 0f);
            var companion = WorkroomProp("CarriageBerthCompanion",
                "SleeperBedside_" + i, V(-3.15f, 0.125f, berthZ + 1.15f), 90f);
            var wardrobe = WorkroomProp("CarriageCabinWardrobe",
                "SleeperWardrobe_" + i, V(0.1f, 0.125f, berthZ + 1.65f), 180f);
            RecordsLabel(wardrobe, "CabinWardrobeLabel", "WARDROBE",
                V(0f, 2.59f, 0.392f),
                0.245f, 0.035f, 0.12f).color = new Color(0.1f, 0.21f, 0.22f);
            SleeperTaskLight(companion, "SleeperReadingLight",
                V(-0.22f, 1.544f, 0.11f), 0.65f, 2.5f, 105f);
        }
        var pantryCounter = _root.Find("StaffPantryCounter");
        if (pantryCounter != null)
        {
            HideRenderers(pantryCounter);
            foreach (var collider in pantryCounter.GetComponentsInChildren<Collider>())
                collider.enabled = false;
        }
        foreach (Transform child in _root)
        {
            // The side table at z -7 is the one in this part of the carriage. Any copies at other
            // z values are left alone.
            if (child.name == "CarriageSideTable" && Mathf.Abs(child.position.z + 7f) < 0.01f)
                child.gameObject.SetActive(false);
        }
        var pantry = WorkroomProp("CarriageTeaPantry", "NachtsternStaffPantry",
            V(-5.95f, 0.125f, -5.75f), 90f);
        SleeperTaskLight(pantry, "PantryWorkLight", V(0f, 1.74f, -0.26f), 0.9f, 2.4f, 115f);
    }

    // A small warm downward spot, parented to a fixture so it moves with it.
    void SleeperTaskLight(Transform parent, string name, Vector3 position,
                          float intensity, float range, float angle)
    {
        var taskLight = new GameObject(name);
        taskLight.transform.SetParent(parent, false);
        taskLight.transform.localPosition = position;
        // A 90° turn about X points the light downward from the fixture it is parented to.
        taskLight.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        var light = taskLight.AddComponent<Light>();
        light.type = LightType.Spot;
        light.color = new Color(1f, 0.92f, 0.76f);
        light.intensity = intensity;
        light.range = range;
        light.spotAngle = angle;
        // The inner cone is always 30° narrower than the outer one, so 105 gives 75 and 115 gives
        // 85.
        light.innerSpotAngle = angle - 30f;
        light.shadows = LightShadows.None;
    }

    // Alpine relief table, a titled celestial atlas with its own picture
    // light, and a brass frame around Felix's call booth glass.
    void FinishCartography(string key)
    {
        if (key != "alpine_observatory") return;
        if (Resources.Load<GameObject>("Atelier/AlpineReliefTable") == null
            || Resources.Load<GameObject>("Atelier/CelestialAtlas") == null)
        {
            return;
        }
        RetireProp("MapReliefTable");
        RetireProp("CelestialChart");
        for (var i = 0; i < 5; i++) RetireProp("MapReliefPeak_" + i);
        WorkroomProp("AlpineReliefTable", "CaelumAlpineRelief", V(-6.5f, 0.11f, -26.3f), 0f);
        var atlas = WorkroomProp("CelestialAtlas", "CaelumCelestialAtlas", V(-14.68f, 1.65f, -17.9f), 90f);
        var atlasTitle = new GameObject("AtlasTitle").AddComponent<TextMeshPro>();
        atlasTitle.transform.SetParent(atlas, false);
        atlasTitle.transform.localPosition = V(0f, 2.54f, 0.156f);
        // A 180° turn about Y flips the text to face the atlas's local +Z side, the side the 0.156
        // offset places it on.
        atlasTitle.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        atlasTitle.rectTransform.sizeDelta = new Vector2(1.06f, 0.105f);
        atlasTitle.text = "CELESTIAL ATLAS";
        atlasTitle.fontSize = 0.49f;
        atlasTitle.characterSpacing = 2f;
        atlasTitle.alignment = TextAlignmentOptions.Center;
        atlasTitle.color = new Color(0.95f, 0.87f, 0.69f);
        var evidenceGlass = _root.Find("FelixCallBoothGlass");
        if (evidenceGlass != null) evidenceGlass.position = V(13.7f, 2.1f, -27.5f);
        // The frame's root is at the same x/z as the glass moved just above, so the stiles and
        // rails frame it.
        var boothFrame = SetRoot("CaelumCallBoothFrame", V(13.7f, 0f, -27.5f), 0f);
        // The stiles are 4.08 tall and centred at 2.04, so they run from the floor to 4.08. They
        // stand at z ±2.13 in the frame's space.
        foreach (var sideX in new[] { -2.13f, 2.13f })
            Detail(boothFrame, "BoothStile", V(0f, 2.04f, sideX), V(0.12f, 4.08f, 0.12f), Brass);
        // Each rail is 4.38 long, which is 2 × 2.13 + 0.12, so it reaches the outer faces of both
        // 0.12-thick stiles.
        foreach (var railY in new[] { 0.2f, 1.15f, 4f })
            Detail(boothFrame, "BoothRail", V(0f, railY, 0f), V(0.12f, 0.09f, 4.38f), Brass);
        // Atlas lit with its own downbeam.
        var pictureLight = AtelierModels.Place("ScienceWallLight", _root, "CaelumAtlasPictureLight",
            V(-14.68f, 4.48f, -17.9f), 90f, "Enamel", new Color(0.25f, 0.31f, 0.27f));
        // The placement can return null, so the light is only retuned when the fixture was made.
        if (pictureLight != null)
        {
            var light = pictureLight.GetComponentInChildren<Light>();
            light.transform.localPosition = V(0f, 0.065f, 0.47f);
            // The beam points mostly down, tilted slightly toward -Z (0.12 per unit of drop), onto
            // the atlas below.
            light.transform.localRotation = Quaternion.LookRotation(V(0f, -1f, -0.12f));
            light.color = new Color(1f, 0.92f, 0.78f);
            light.intensity = 5f;
            light.range = 3.8f;
            light.spotAngle = 100f;
            light.innerSpotAngle = 75f;
            light.shadows = LightShadows.None;
        }
        var refutationLamp = _root.Find("MapRoomPracticalA");
        if (refutationLamp != null)
        {
            refutationLamp.position = V(-6.5f, 4.7f, -26.3f);
            var light = refutationLamp.GetComponent<Light>();
            // The intensity is scaled rather than set, so the result depends on the lamp's earlier
            // value: 10 becomes 7.8.
            light.intensity *= 0.78f;
            light.color = new Color(1f, 0.9f, 0.76f);
        }
    }
}
}
