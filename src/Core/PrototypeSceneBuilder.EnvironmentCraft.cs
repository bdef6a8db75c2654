using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        private void RefineEnvironmentCraft(string key)
        {
            foreach (var mf in _root.GetComponentsInChildren<MeshFilter>())
            {
                var s = mf.transform.localScale;
                if (mf.sharedMesh == null || mf.sharedMesh.name != "Cube"
                    || mf.GetComponent<BoxCollider>() == null
                    || Mathf.Min(s.x, s.y, s.z) < 0.08f || Mathf.Max(s.x, s.y, s.z) > SS_X) continue;
                string n = mf.name;
                if (n.Contains("Floor") || n.Contains("Wall") || n.Contains("Roof") || n.Contains("Ceiling")
                    || n.Contains("Glass") || n.Contains("Window") || n.Contains("Segment")
                    || n.Contains("Guard")) continue;
                mf.sharedMesh = StagecraftMesh.SoftenedCube(s);
            }
            switch (key)
            {
                case "yacht": CraftYacht(); break;
                case "alpine_observatory": CraftObservatory(); break;
                case "art_deco_theatre": CraftTheatre(); break;
                case "desert_excavation": CraftExcavation(); break;
                case "sleeper_train": CraftTrain(); break;
                case "venetian_palazzo": CraftPalazzo(); break;
            }
            CraftUtilityProps();
            // Make the authored electric pools less clinical while preserving
            // functional red light as functional red light.
            foreach (var l in _root.GetComponentsInChildren<Light>())
                if (l.color.r > l.color.b * 1.5f && !l.name.Contains("Alarm")
                    && !l.name.Contains("Emergency") && !l.name.Contains("Fire")
                    && !l.name.Contains("Hazard"))
                    l.color = Color.Lerp(l.color, new Color(1f, .87f, .69f), .48f);
        }
        private void RetireProp(string name)
        {
            var t = _root.Find(name);
            if (t != null) t.gameObject.SetActive(false);
        }
        private void CraftYacht()
        {
            RetireProp("BkShelf_Stern");
            var shadow = Mat(new Color(.16f, .29f, .32f));
            RetireProp("BkSS_0"); RetireProp("BkSS_1"); RetireProp("BkSS_2"); RetireProp("BkSS_3");
            RetireProp("Lib_Desk"); RetireProp("Lib_DeskL1"); RetireProp("Lib_DeskL2"); RetireProp("Lib_Lamp");
            for (int i = 0; i < 3; i++)
            {
                var z = -37.5f + i * 4f; var bay = SetRoot("LibraryVolumes", V(-13.93f, 0f, z), 90f);
                for (int s = 0; s < 4; s++) Books(bay, V(-1.23f, .84f + s * .70f, 0f), 10);
            }
            RetireProp("Fireplace"); RetireProp("Fire_Glow");
            var hearth = SetRoot("SalonHearth", V(-15.2f, .11f, 10f), -90f);
            var stone = Mat(new Color(.70f, .70f, .64f));
            Detail(hearth, "HearthStone", V(0, .06f, 0), V(3.1f, .12f, .84f), stone);
            foreach (float x in new[] { -1.22f, 1.22f })
            {
                StagecraftMesh.Prop(hearth, "CarvedJamb", V(x, .92f, .18f), V(.43f, 1.72f, .5f), stone);
            }
            StagecraftMesh.Prop(hearth, "Mantel", V(0, 1.9f, .18f), V(3.0f, .19f, .68f), stone);
            Detail(hearth, "HearthInset", V(0, .85f, .28f), V(2.05f, 1.53f, .08f), Mat(new Color(.035f, .045f, .05f)));
            for (int i = 0; i < 5; i++) Detail(hearth, "HearthLog", V((i - 2) * .28f, .26f, -.04f), V(.19f, .16f, .44f), darkWood);
            for (int i = 0; i < 5; i++) Detail(hearth, "AmberEmber", V((i - 2) * .31f, .40f + (i % 2) * .12f, -.06f), V(.10f, .22f + (i % 2) * .14f, .11f), Glow(new Color(.83f, .34f, .07f))).transform.localRotation = Quaternion.Euler(0, 0, (i - 2) * 8f);
            WallSconce(V(-15.25f, 2.75f, 7.10f), -90f, shadow); WallSconce(V(-15.25f, 2.75f, 12.9f), -90f, shadow);
            foreach (float x in new[] { -4.7f, 4.7f }) WallSconce(V(x, 2.7f, 19.45f), 0, shadow);
            CompassInlay(V(0, .143f, -13), 3.15f, shadow);
            var piano = SetRoot("SalonGrandPianoFinish", V(-13, 0, SS_AFT), 0);
            Detail(piano, "PianoRim", V(0, .86f, 0), V(2.58f, .26f, 3.05f), Mat(new Color(.045f, .07f, .075f)));
            Detail(piano, "RaisedPianoLid", V(0.15f, 1.30f, .22f), V(2.40f, .085f, 2.40f), Mat(new Color(.055f, .08f, .085f))).transform.localRotation = Quaternion.Euler(0, 0, -16f);
            Detail(piano, "LidStay", V(.98f, 1.10f, -.35f), V(.045f, .55f, .045f), Brass);
            Detail(piano, "KeyboardBed", V(0, .86f, -1.38f), V(2.2f, .085f, .4f), couch);
            for (int i = 0; i < 19; i++)
            {
                Detail(piano, "IvoryKeySeam", V(-1.03f + i * .11f, .91f, -1.41f), V(.009f, .008f, .31f), shadow);
                if (i % 7 != 2 && i % 7 != 6)
                    Detail(piano, "EbonyKey", V(-.98f + i * .11f, .94f, -1.31f), V(.045f, .04f, .20f), shadow);
            }
            ClockFace(V(-9, 2.75f, -26.18f), 0, .47f, shadow);
            RetireProp("Ptg_Dining1"); foreach (float x in new[] { 24f, 28f }) WallSconce(V(-15.85f, 2.8f, x), -90f, shadow);
            foreach (var p in new[] { V(0f, 7.13f, 7f), V(0, 14.13f, 14f), V(0, -6.87f, -20f) }) BorderedRug(p, 4f, 6f, shadow);
        }
        private void CraftObservatory()
        {
            var shadow = Mat(new Color(.25f, .40f, .41f)); var moon = Mat(new Color(.74f, .76f, .70f));
            RetireProp("Caelum_ObservatoryPortrait"); RetireProp("Caelum_RailwayPortrait");
            RetireProp("TelescopePier");
            for (int i = 0; i < 8; i++) RetireProp("DomeRib_" + i);
            CofferedCeiling("CableStation", V(0, 5.16f, -50.5f), 29.4f, 16.6f, moon, shadow, 6f);
            CofferedCeiling("MapRoom", V(0, 5.36f, -22.5f), 29.4f, 16.6f, moon, shadow, 6f);
            CofferedCeiling("InstrumentHall", V(0, 5.52f, 1f), 30f, 30f, moon, shadow, 6f);
            CofferedCeiling("ScienceWing", V(23.5f, 5.36f, 1.5f), 17f, 29f, moon, shadow, 5f);
            CofferedCeiling("CleanRoom", V(-25.5f, 5.36f, -4f), 21f, 18f, moon, shadow, 6f);
            CofferedCeiling("GeneratorHall", V(-38f, 5.36f, -23f), SUN, BEAM, moon, shadow, 5f);
            ObservatoryDome(moon);
            BorderedRug(V(0, .14f, -51.5f), 4.8f, 13.8f, shadow);
            BorderedRug(V(0, .14f, -36.5f), 4.6f, 10.3f, shadow);
            BorderedRug(V(0, .14f, -21f), 5f, 10f, shadow);
            PortalCrown(V(0, 0, -42.28f), LD_H, 3.5f, shadow, 0); foreach (float x in new[] { -4.1f, 4.1f }) WallSconce(V(x, 2.65f, -42.3f), 0, shadow);
            ClockFace(V(-11, 3.15f, -42.3f), 0, .64f, shadow);
            var relief = SetRoot("CaelumMountainRelief", V(8.3f, 2.95f, -42.28f), 0);
            Detail(relief, "ReliefFrame", Vector3.zero, V(3.8f, 2.16f, .14f), darkWood);
            Detail(relief, "ReliefField", V(0, 0, -.10f), V(3.64f, 2f, .06f), shadow);
            for (int i = 0; i < 3; i++) Detail(relief, "MountainPeak", V((i - 1) * .88f, -.25f, -.15f), V(.8f, .8f, .045f), moon).transform.localRotation = Quaternion.Euler(0, 0, 45);
            var chart = SetRoot("CelestialChart", V(-14.68f, 2.7f, -22.5f), -90f);
            Detail(chart, "ChartFrame", Vector3.zero, V(4.2f, 2.9f, .16f), darkWood);
            Detail(chart, "ChartEnamel", V(0, 0, -.10f), V(4f, 2.7f, .06f), shadow);
            var rings = Anchor(chart, "MeridianRings", V(0, 0, -.16f)); rings.localRotation = Quaternion.Euler(90, 0, 0);
            Ring(rings, "OuterMeridian", Vector3.zero, 1.1f, .018f, Brass); Ring(rings, "InnerMeridian", Vector3.zero, .75f, .014f, moon);
            for (int i = 0; i < 9; i++) { float a = i * 2.399f; Detail(chart, "ChartStar", V(Mathf.Sin(a) * (i % 3 * .3f + .25f), Mathf.Cos(a) * .94f, -.18f), V(.045f, .045f, .025f), couch); }
            EpisodeBench("MapRoomWindowSeat", V(-12.4f, .10f, -20.2f), shadow, 90f);
            foreach (float z in new[] { -27.8f, -17.3f }) WallSconce(V(14.64f, 2.6f, z), 90f, shadow);
            var plinth = SetRoot("DomeMeridianPlinth", V(0, .13f, 29f), 0);
            Ring(plinth, "InstrumentOuterInlay", Vector3.zero, 5.6f, .032f, Brass);
            Ring(plinth, "InstrumentInnerInlay", V(0, .008f, 0), LD_H, .018f, shadow);
            for (int i = 0; i < 24; i++)
            {
                float a = i * 15f * Mathf.Deg2Rad;
                Detail(plinth, "MeridianTick", V(Mathf.Sin(a) * 5.28f, .028f, Mathf.Cos(a) * 5.28f), V(.035f, .018f, i % 3 == 0 ? .39f : .18f), Brass).transform.localRotation = Quaternion.Euler(0, i * 15f, 0);
            }
            var tube = StagecraftMesh.Turned(plinth, "TelescopePedestal", Vector3.zero, "telescope-plinth",
                new[] { new Vector2(.01f, 0), new Vector2(2.28f, 0), new Vector2(2.28f, .18f),
                         new Vector2(1.83f, .26f), new Vector2(1.68f, 1.05f), new Vector2(1.10f, 1.35f),
                         new Vector2(.01f, 1.35f) }, shadow, 48);
            tube.AddComponent<MeshCollider>().sharedMesh = tube.GetComponent<MeshFilter>().sharedMesh;
            foreach (float x in new[] { -1.22f, 1.22f })
            {
                var t = Anchor(plinth, "Trunnion", V(x, 2.10f, 0)); t.localRotation = Quaternion.Euler(0, 0, 90);
                Ring(t, "TrunnionRing", Vector3.zero, .72f, .14f, Brass);
            }
            for (int i = 0; i < 6; i++)
            {
                var arc = SetRoot("DomeStructuralRib", V(0, 0, 29f), i * 30);
                ArcStroke(arc, "DomeRib", 13.35f, 5.25f, 5.28f, .095f, moon);
            }
            foreach (float z in new[] { 7f, 15f, 22f }) WallSconce(V(-20.67f, 1.9f, z), -90f, shadow);
        }
        private void CraftTheatre()
        {
            var red = Mat(new Color(.37f, .14f, .19f)); var blue = Mat(new Color(.105f, .16f, .18f)); var champagne = Mat(new Color(.73f, .68f, .57f));
            CofferedCeiling("GrandLobby", V(0, 7.62f, -45f), 72f, 16f, champagne, red, 8f);
            CofferedCeiling("Auditorium", V(0, 9.48f, -14.5f), 72f, 45f, Mat(new Color(.29f, .23f, .24f)), blue, 9f);
            CofferedCeiling("Backstage", V(0, 9.48f, 29f), 72f, 42f, Mat(new Color(.31f, .34f, .34f)), blue, 9f);
            foreach (float x in new[] { -35.88f, 35.88f }) Detail(_root, "TheatreUpperFrieze", V(x, 8.7f, 6.5f), V(.32f, 1.6f, 87f), red);
            foreach (float z in new[] { -36.95f, 50f }) Detail(_root, "TheatreUpperFrieze", V(0, 8.48f, z), V(72f, 2f, .3f), red);
            RetireProp("LobbyChandelierRing");
            for (int i = 0; i < 12; i++) RetireProp("LobbyChandelierBulb_" + i);
            if (WorkroomProp("LyricGrandChandelier", "LyricGrandChandelier",
                             V(0f, 7.5f, -45f), 0f) == null)
            {
            var chandelier = SetRoot("LyricGrandChandelier", V(0f, 6f, -45f), 0);
            Detail(chandelier, "Suspension", V(0, .82f, 0), V(.09f, 1.7f, .09f), Brass);
            foreach (float r in new[] { 2.7f, 1.9f })
            {
                float h = r > 2f ? 0f : -.48f;
                Ring(chandelier, "GrandTier", V(0, h, 0), r, .065f, Brass);
                for (int i = 0; i < 16; i++)
                {
                    float a = i * Mathf.PI / 8f;
                    Detail(chandelier, "FlutedOpal", V(Mathf.Sin(a) * r, h + .22f, Mathf.Cos(a) * r), V(.16f, .46f, .16f), Glow(new Color(.64f, .54f, .36f)));
                }
            }
            for (int i = 0; i < 4; i++) Detail(chandelier, "ChandelierArm", V(0, .02f, 0), V(.065f, .065f, 5.4f), Brass).transform.localRotation = Quaternion.Euler(0, i * 45, 0);
            }
            for (int i = 0; i < 8; i++) RetireProp("LobbyTerrazzoBand_" + i);
            BorderedRug(V(0, .17f, -45f), 6.6f, 15.3f, red);
            foreach (float x in new[] { -16f, 16f })
            {
                BorderedRug(V(x, .17f, -44.2f), 5.4f, 12.7f, blue);
                PortalCrown(V(x, 0, -37.3f), LD_H, 4f, red, 0);
            }
            PortalCrown(V(0, 0, -37.3f), LD_H, 4f, red, 0);
            foreach (float z in new[] { -19.5f, -12.5f, -3.6f, 3.6f, 12.5f, 19.5f })
                WallSconce(V(z, 2.8f, -37.32f), 0, red);
            foreach (float z in new[] { -28f, 28f })
            {
                var fan = SetRoot("LobbyFanRelief", V(z, 4.2f, -37.3f), 0);
                for (int i = 0; i < 9; i++) Detail(fan, "FanBlade", V(0, .24f, -.03f), V(.1f, 2f, .09f), Brass).transform.localRotation = Quaternion.Euler(0, 0, (i - 4) * 12f);
                Detail(fan, "FanFoot", V(0, -.8f, -.12f), V(.85f, .18f, .16f), champagne);
            }
            // Hide imported raw seat slabs and build readable bolted seat assemblies.
            foreach (var tr in _root.GetComponentsInChildren<Transform>())
            {
                if (tr.name.StartsWith("AuditoriumSeatBack_", StringComparison.Ordinal))
                {
                    tr.GetComponent<Renderer>().enabled = false; tr.position -= V(0, 0, 1.24f);
                }
                else if (tr.name.StartsWith("AuditoriumSeat_", StringComparison.Ordinal))
                {
                    var raw = tr.GetComponent<Renderer>(); if (raw != null) raw.enabled = false;
                    var seat = SetRoot("UpholsteredAuditoriumSeat", tr.position - V(0, .55f, 0), 0);
                    seat.localRotation = Quaternion.Euler(0, 180, 0);
                    Detail(seat, "SeatPedestal", V(0, .28f, .2f), V(1.24f, .46f, 1.12f), blue);
                    Detail(seat, "SeatCushion", V(0, .62f, -.1f), V(1.96f, .32f, 1.4f), red);
                    Detail(seat, "BackCushion", V(0, 1.22f, .62f), V(1.93f, 1.18f, .34f), red);
                    foreach (float x in new[] { -.98f, .98f }) Detail(seat, "WoodArm", V(x, .91f, -.04f), V(.17f, .13f, 1.2f), darkWood);
                    foreach (float x in new[] { -.52f, 0, .52f }) Detail(seat, "UpholsteryButton", V(x, 1.43f, .432f), V(.045f, .045f, .02f), Brass);
                }
            }
            var proscenium = SetRoot("ProsceniumVelvet", V(0, 0, 7.45f), 0);
            foreach (float x in new[] { -23f, 23f })
            {
                Curtain(proscenium, V(x, 7.75f, 0), 3f, 7.10f, red);
                Detail(proscenium, "CurtainTie", V(x, 2.18f, -.24f), V(2.46f, .14f, .14f), Brass);
            }
            Detail(proscenium, "LayeredGoldLintel", V(0, 7.45f, -.10f), V(49f, .20f, .6f), Brass);
            Detail(proscenium, "VelvetValance", V(0, 7.82f, 0), V(46f, .54f, .4f), red);
            for (int i = 0; i < 9; i++) Detail(proscenium, "ValanceDrop", V(SS_AFT + i * 5f, 7.52f, -.25f), V(2.9f, .38f, .15f), red);
            foreach (float curtainX in new[] { -12.25f, 12.25f })
            {
                var steel = SetRoot("IronCurtainCraft", V(curtainX, 0f, 15.36f - 7f), 0)
                    ;
                var dark = Mat(new Color(.24f, .28f, .29f));
                foreach (float x in new[] { -9.9f, 9.9f }) Detail(steel, "CurtainSteelFrame", V(x, 3.28f, 0), V(.065f, 5.45f, .06f), dark);
                foreach (float y in new[] { .56f, 5.99f }) Detail(steel, "CurtainSteelFrame", V(0, y, 0), V(19.85f, .07f, .06f), dark);
                for (int p = -3; p <= 3; p++) Detail(steel, "SteelPanelJoint", V(p * 2.65f, 3.28f, 0), V(.035f, 5.42f, .045f), dark);
                var crest = Anchor(steel, "CurtainFanCrest", V(0, 3.3f, -.07f));
                for (int q = -3; q <= 3; q++) Detail(crest, "FanLine", V(0, .28f, 0), V(.04f, 1.55f, .045f), Brass).transform.localRotation = Quaternion.Euler(0, 0, q * 18f);
                Detail(crest, "FanBase", V(0, -.48f, -.015f), V(.54f, .11f, .05f), Brass);
            }
            foreach (float x in new[] { -24.2f, 24.2f })
                foreach (float z in new[] { -30f, -19f, -8f })
                {
                    var beacon = SetRoot("AisleBeacon", V(x, .1f, z), 0);
                    Detail(beacon, "BronzeFoot", V(0, .2f, 0), V(.22f, .4f, .22f), Brass);
                    Detail(beacon, "OpalStepLight", V(0, .38f, -.03f), V(.17f, .12f, .19f), Glow(new Color(.6f, .44f, .23f)));
                }
            foreach (float z in new[] { 24f, 28f, 32f })
            {
                var vanity = SetRoot("DressingVanity", V(35.58f, 0, z), 90);
                foreach (float x in new[] { -1.03f, 1.03f })
                    for (int i = 0; i < 4; i++) Detail(vanity, "VanityOpal", V(x, 1.32f + i * .48f, -.08f), V(.12f, .15f, .12f), Glow(new Color(.67f, .54f, .36f)));
                Detail(vanity, "VanityLedge", V(0, 1.01f, -.2f), V(2.4f, .12f, .6f), darkWood);
            }
        }
        private void CraftExcavation()
        {
            var canvas = Mat(new Color(.34f, .40f, .30f)); var stone = Mat(new Color(.70f, .58f, .41f));
            foreach (var n in new[] { "MessRoof", "EpigraphyRoof", "ArchiveRoof" })
            {
                var t = _root.Find(n); if (t == null) continue;
                var s = t.localScale; t.GetComponent<Renderer>().enabled = false;
                CampAwning(t.position + Vector3.up * .12f, s.x, s.z);
            }
            for (int i = 0; i < 6; i++) foreach (float x in new[] { -1f, 1f })
                {
                    // Stand a single merged stake to the side of the tent run
                    // rather than censoring the walkway with a crossing cylinder.
                    float z = -51 + i * 10;
                    var lamp = SetRoot("CampWayLight", V(x * 5.4f, 0, z), 0);
                    StagecraftMesh.Prop(lamp, "TimberStake", V(0, .55f, 0), V(.15f, 1.1f, .15f), darkWood);
                    Lantern(lamp, V(0, .93f, 0), canvas, i % 2 == 0);
                }
            foreach (float x in new[] { -1f, 1f })
            {
                var wing = SetRoot("ArrivalCampWing", V(x * 10, 0, -48.5f), 0);
                StagecraftMesh.Prop(wing, "LowStoneWall", V(x * 3, .38f, 0), V(6.5f, .76f, .65f), stone);
                Detail(wing, "Coping", V(x * 3, .80f, 0), V(6.7f, .13f, .82f), stone);
                for (int i = 0; i < 4; i++) Detail(wing, "StoneJoint", V(x * 3 - 2.4f + i * 1.6f, .39f, -.334f), V(.018f, .6f, .02f), canvas);
                PotteryCluster(V(x * 15f, 0, -46), x < 0 ? canvas : stone);
            }
            BorderedRug(V(-34.5f, .018f, 22f), 5.1f, 3f, Mat(new Color(.48f, .35f, .24f)));
            foreach (float z in new[] { 18.4f, 25.6f })
            {
                var pier = SetRoot("SurveyStonePier", V(-37.1f, 0, z), 0);
                for (int i = 0; i < 5; i++) StagecraftMesh.Prop(pier, "MasonryCourse", V(0.0f, .34f + i * .67f, 0), V(1.14f, .64f, 1.03f), stone);
            }
            for (int i = 0; i < 4; i++) StagecraftMesh.Prop(_root, "SurveyLintelStone", V(-37.1f, 3.56f, 19.2f + i * 1.85f), V(1.26f, .32f, 1.83f), stone);
            PotteryCluster(V(-38.5f, 0, 17f), stone);
            foreach (float x in new[] { -11.9f, 11.9f })
            {
                var pier = SetRoot("PavilionStonePier", V(x, .12f, 7.05f), 0);
                for (int i = 0; i < 6; i++) StagecraftMesh.Prop(pier, "CutStone", V(0, .38f + i * .71f, 0), V(.74f, .68f, .88f), stone);
                Lantern(pier, V(0, 2.65f, -.58f), canvas, true);
            }
            var desk = _root.Find("JournalCallDesk"); if (desk) TaskLamp(desk, V(-.95f, .94f, .20f), canvas);
            desk = _root.Find("DonorCallDesk"); if (desk) TaskLamp(desk, V(-.95f, .94f, .20f), canvas);
            PotteryCluster(V(-39f, .07f, -3f), canvas);
        }
        private void CraftTrain()
        {
            RetireProp("ChessTable");
            var slate = Mat(new Color(.18f, .29f, .32f)); var brass = Mat(new Color(.78f, .75f, .66f));
            for (int i = 0; i < 9; i++)
            {
                float z = 72f - i * 18f;
                BorderedRug(V(LD_H, .155f, z), 2.25f, 15.7f, slate);
                var bay = SetRoot("CarriageVault", V(0, 0, z), 0);
                VaultedCeiling(bay, brass);
                foreach (float o in new[] { -6.5f, 0f, 6.5f })
                {
                    var rib = Anchor(bay, "VaultRib", V(0, 0, o));
                    ArcStroke(rib, "BrassCeilingRib", 6.7f, 4.68f, .72f, .07f, Brass);
                }
                foreach (float side in new[] { -1f, 1f })
                    foreach (float oz in new[] { z - 4.6f, z, z + 4.6f })
                    {
                        var b = SetRoot("CarriageWindowBay", V(side * 6.77f, 0, oz), side < 0 ? -90 : 90);
                        foreach (float x in new[] { -1.44f, 1.44f }) Detail(b, "WindowJamb", V(x, 3f, 0), V(.095f, 1.9f, .14f), Brass);
                        foreach (float y in new[] { 3f - .92f, 3f + .92f }) Detail(b, "WindowCrossrail", V(0, y, 0), V(2.94f, .095f, .14f), Brass);
                        Detail(b, "WindowSill", V(0, 2.02f, -.04f), V(3.04f, .10f, .34f), darkWood);
                        foreach (float x in new[] { -1.62f, 1.62f }) Curtain(b, V(x, 4.08f, -.02f), .48f, 2.34f, velvet);
                        Detail(b, "CurtainPelmet", V(0, 4.13f, 0), V(3.75f, .19f, .30f), darkWood);
                    }
                var lamp = Anchor(bay, "CarriageCeilingBounce", V(-1.20f, 4.45f, 0)).gameObject.AddComponent<Light>();
                lamp.type = LightType.Point; lamp.color = new Color(1, .84f, .65f); lamp.intensity = 6.2f; lamp.range = SS_X;
                var pendant = Anchor(bay, "CarriageOpalPendant", V(-1.20f, 4.58f, 0));
                Detail(pendant, "OpalCeilingLens", Vector3.zero, V(1.5f, .09f, .72f), Glow(new Color(.62f, .53f, .37f)));
                Detail(pendant, "BrassCeilingTray", V(0, .08f, 0), V(1.65f, .13f, .86f), Brass);
            }
            ClockFace(V(-.7f, 3.7f, -64.2f), 0f, .43f, slate);
            foreach (float z in new[] { -34.2f, -34.4f })
            {
                float x = z < -34.3f ? 2f : -1.7f;
                if (Resources.Load<GameObject>("Atelier/CarriageDiningTable") != null && Resources.Load<GameObject>("Atelier/PorcelainService") != null)
                {
                    foreach (float s in new[] { -1f, 1f }) WorkroomProp("PorcelainService", "CarriageDiningService", V(x, .963f, z + s * .43f), s < 0 ? 0 : 180);
                }
                else
                {
                    Plate(_root, V(x, .86f, z)); Goblet(_root, V(x + .65f, .87f, z + .23f));
                    Detail(_root, "DiningCarNapkin", V(x - .65f, .89f, z), V(.28f, .035f, .32f), couch);
                }
            }
            foreach (float z in new[] { -51.7f, -56.3f }) WallSconce(V(6.79f, 3.35f, z), 90, slate);
        }
    }
}
