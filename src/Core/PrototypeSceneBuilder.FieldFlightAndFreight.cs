/*
 * Scene-specific finishing passes that run on a scene key and rework the primitive layout under
 * _root. Most passes first check the key, and several also check that their "Atelier/" prefabs
 * load from Resources. They then hide, retire or move placeholder objects, place authored models
 * through WorkroomProp or AtelierModels.Place, and add trim geometry with SetRoot and Detail using
 * shared materials such as darkWood, Brass and couch. FinishDoorCasings creates the objects named
 * "DoorCasement" that FinishFreightInterior later finds by position and hides, so those two depend
 * on the order in which they are called.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Upgrades the desert survey floodlights, the pavilion line lights and the west service
        /// beacon. If any required prefab fails to load, the pass returns before anything is
        /// changed, so the placeholder lights stay as they were.
        /// </summary>
        void FinishFieldLighting(string key)
        {
            if (key != "desert_excavation") return;
            string[] required = { "FieldFloodMast", "FieldFloodHead", "PavilionLineLight" };
            foreach (string each in required)
                if (Resources.Load<GameObject>("Atelier/" + each) == null) return;

            // Only direct children of _root are visited. ToArray takes a snapshot before any
            // placement starts.
            foreach (Transform light in _root.Cast<Transform>().Where(t => t.name.StartsWith("SurveyLight_")).ToArray())
            {
                // Each SurveyLight_ is expected to have a FloodHead child with a Light somewhere
                // beneath it. The code does not check for either.
                Transform head = light.Find("FloodHead");
                Light lamp = head.GetComponentInChildren<Light>();
                // The placeholder renderers are hidden before the authored models are placed, so
                // the models added below keep their renderers.
                foreach (Renderer mesh in light.GetComponentsInChildren<Renderer>()) mesh.enabled = false;
                Vector3 lamp_point = head.localPosition;
                float base_y = -0.045f;
                // The mast is parented to the light. Its local y of base_y minus the light's world
                // y puts its foot at world y -0.045, provided the light root is unscaled and
                // untilted.
                Transform mast = AtelierModels.Place("FieldFloodMast", light, "AuthoredFloodMast", V(lamp_point.x, base_y - light.position.y, lamp_point.z));
                // The span from the mast foot to 0.12 below the head is divided by 4.16 to get the
                // y scale. For example, with a head at local y 3.5 and the light at y 0, (3.5 -
                // 0.12 + 0.045) / 4.16 ≈ 0.823.
                mast.localScale = V(1f, (head.localPosition.y - 0.12f - base_y + light.position.y) / 4.16f, 1f);
                Transform fixture = AtelierModels.Place("FieldFloodHead", head, "AuthoredFloodHead", V(0f, -0.25f, 0f));
                FixtureDiffuser(fixture, new Color(0.8f, 0.81f, 0.7f));
                lamp.transform.localPosition = V(0f, 0.01f, 0.16f);
                if (light.name.Contains("Generator")) lamp.intensity = 27f;
            }
            // The standalone generator lamp is switched off rather than destroyed. A missing lamp
            // is ignored.
            Transform old_generator_lamp = _root.Find("GeneratorWorkLight");
            if (old_generator_lamp != null) old_generator_lamp.gameObject.SetActive(false);

            foreach (Transform lamp in _root.Cast<Transform>().Where(t => t.name.StartsWith("PavilionLight_")).ToArray())
            {
                // Each pavilion lamp snaps to one of two rows: z below 20 becomes 15, otherwise
                // 23. A lamp at z 18 therefore moves to z 15.
                Vector3 p = lamp.position; float z = p.z < 20f ? 15 : 23;
                Transform head = WorkroomProp("PavilionLineLight", lamp.name + "_BeamFixture", V(p.x, 4.6255f, z));
                FixtureDiffuser(head, new Color(0.72f, 0.82f, 0.84f));
                lamp.GetComponent<Renderer>().enabled = false;
                // Euler(90, 0, 0) turns the light's forward axis straight down, so the spot cone
                // set below lights the floor beneath the fixture.
                lamp.position = V(p.x, 4.58f, z); lamp.rotation = Quaternion.Euler(90f, 0f, 0f);
                Light spot = lamp.GetComponent<Light>();
                spot.type = LightType.Spot; spot.spotAngle = 130f; spot.innerSpotAngle = 100f;
                spot.color = new Color(0.78f, 0.91f, 1f); spot.intensity = 18.9f;
            }

            // The mast runs from -0.045 up to 3.55, so its y scale is 3.595 / 4.16 ≈ 0.864.
            WorkroomProp("FieldFloodMast", "WestServiceBeaconMast", V(-9f, -0.045f, 36.8f)).localScale = V(1f, (3.55f - -0.045f) / 4.16f, 1f);
            Transform beacon = SetRoot("WestServiceBeaconBracket", Vector3.zero);
            Material steel = Mat(new Color(.2f, .29f, .28f));
            Detail(beacon, "SupportedCrossArm", V(-9f, 3.52f, 35.5f), V(.1f, .1f, 2.65f), steel);
            Detail(beacon, "DiagonalBrace", V(-9f, 3.15f, 36.25f), V(.065f, .065f, 1.4f), steel).transform.rotation = Quaternion.Euler(34f, 0, 0);
            Detail(beacon, "BeaconDrop", V(-9f, 3.45f, 34.2f), V(.075f, .2f, .075f), steel);
            Detail(beacon, "BeaconBase", V(-9f, 3.375f, 34f), V(.28f, .075f, .5f), steel);
            Detail(beacon, "BeaconCap", V(-9f, 3.625f, 34f), V(.28f, .045f, .28f), steel);
            foreach (float x in new float[] { -9.11f, -8.89f }) Detail(beacon, "BeaconGuard", V(x, 3.5f, 34f), V(.025f, .22f, .025f), steel);
            // A child named ServiceHazardWest must exist, because its Light is read without a null
            // check.
            _root.Find("ServiceHazardWest").GetComponent<Light>().intensity = .65f;
        }
        /// <summary>
        /// Swaps every material slot whose name contains "Ceramic" for one glow material shared by
        /// the whole fixture. The renderer's material array is copied, edited and assigned back,
        /// because changing elements of the returned array alone does not update the renderer.
        /// </summary>
        void FixtureDiffuser(Transform fixture, Color color)
        {
            Material luminous = Glow(color);
            foreach (Renderer mesh in fixture.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = mesh.sharedMaterials;
                for (int i = 0; i < materials.Length; i++) if (materials[i].name.Contains("Ceramic")) materials[i] = luminous;
                mesh.sharedMaterials = materials;
            }
        }
        /// <summary>
        /// Adds small set dressing for each scene and replaces the victim placeholders. The towel
        /// material is made on every call, whatever the key.
        /// </summary>
        void FinishLooseDetails(string key)
        {
            Material towel = Mat(new Color(.23f, .4f, .4f));
            if (key == "yacht")
            {
                // The bar cabinet is rebuilt only when the BackBar placeholder exists. Its
                // renderer is hidden rather than removed.
                Transform old_shelf = _root.Find("BackBar");
                if (old_shelf != null)
                {
                    old_shelf.GetComponent<Renderer>().enabled = false;
                    Transform shelf = SetRoot("BackBarCabinet", V(15.5f, 0f, -13f), 90f);
                    Detail(shelf, "CabinetBack", V(0f, 1.55f, .28f), V(6f, 2.7f, .12f), darkWood);
                    foreach (float x in new float[] { -2.94f, 2.94f }) Detail(shelf, "CabinetSide", V(x, 1.55f, -.12f), V(.12f, 2.7f, .8f), darkWood);
                    // Builds three shelves spaced 0.66 apart, each with nine bottles from x -2.5
                    // to 2.38. The bottle's style is its index plus the shelf index, so the two
                    // liquid colors alternate and the pattern shifts by one on each shelf.
                    for (int shelf_index = 0; shelf_index < 3; shelf_index++)
                    {
                        RetireProp("BShelf" + shelf_index);
                        Detail(shelf, "BottleShelf", V(0f, .9f + shelf_index * .66f, -.12f), V(6f, .08f, .8f), wood);
                        for (int bottle = 0; bottle < 9; bottle++) Bottle(shelf, V(-2.5f + bottle * .61f, .95f + shelf_index * .66f, -.2f), bottle + shelf_index);
                    }
                }
                // Four loungers stand at deck height y 14, at z 16, 20, 24 and 28.
                for (int i = 0; i < 4; i++)
                {
                    Transform chair = SetRoot("SunLoungerFrame", V(-9f, 14f, 16 + i * 4));
                    foreach (float x in new float[] { -0.51f, 0.51f })
                    {
                        Detail(chair, "TimberSide", V(x, .2f, 0), V(.08f, .12f, 2.7f), teak);
                        foreach (float z in new float[] { -0.9f, 0.9f }) Detail(chair, "LoungerFoot", V(x, .12f, z), V(.12f, .24f, .18f), teak);
                    }
                    Detail(chair, "FoldedDeckTowel", V(0f, .32f, .65f), V(.9f, .075f, .5f), towel);
                }
                foreach (Vector3 pos in new Vector3[] { V(-9f, 14.1f, 32f), V(7f, 14.1f, 32f) }) Palm(pos);
                // Glass panes are the PH_ objects that do not end in _Frame. Each pane moves 0.13
                // toward x 0, so panes on the negative side shift +0.13 and the others shift
                // -0.13.
                foreach (Transform glass in _root.GetComponentsInChildren<Transform>())
                    if (glass.name.StartsWith("PH_") && !glass.name.EndsWith("_Frame"))
                    {
                        Renderer pane = glass.GetComponent<Renderer>(); if (pane == null) continue;
                        glass.position += V(glass.position.x < 0 ? .13f : -.13f, 0, 0);
                        pane.sharedMaterial = Mat(new Color(.1f, .23f, .3f));
                    }
            }
            // Each victim gets its own position, yaw, silhouette and outfit index, which are
            // passed to the avatar builder.
            if (key == "alpine_observatory") FinishVictim("VossBody", "VossBodyHead", V(-30f, .51f, -2f), 180f, false, 0);
            if (key == "art_deco_theatre") FinishVictim("BeatriceBodyMark", "BeatriceBodyMarkHead", V(0f, .76f, 10.9f), 180f, true, 3);
            if (key == "desert_excavation") FinishVictim("ImranBody", "ImranHead", V(-4.2f, .51f, 18f), 90f, false, 4);
            if (key == "venetian_palazzo")
            {
                FinishVictim("MatteoBodyDrape", "MatteoBodyHead", V(-31f, .51f, 22f), 270f, false, 1);
                Transform marker = _root.Find("DrySlingCompressionMarker");
                // The compression marker is flattened and moved under the Venetian body's x and z,
                // just above the floor.
                if (marker != null) { marker.position = V(-31f, .075f, 22f); marker.localScale = V(2.8f, .05f, 1.1f); marker.GetComponent<Renderer>().sharedMaterial = couch; }
                // Up to six crypt niches are dressed, and any missing index is skipped. Each stone
                // tablet sits 1.32 along +x from its niche and faces -90 degrees.
                for (int niche_index = 0; niche_index < 6; niche_index++)
                {
                    Transform niche = _root.Find("FamilyCryptNiche_" + niche_index); if (niche == null) continue;
                    Transform tablet = SetRoot("CryptNicheFinish", niche.position + V(1.32f, 0f, 0f), -90f);
                    Detail(tablet, "InsetStoneTablet", V(0, 0, -.035f), V(2.35f, 2.3f, .045f), Mat(new Color(.53f, .57f, .54f)));
                    foreach (float x in new float[] { -1.17f, 1.17f }) Detail(tablet, "TabletEdge", V(x, 0, -.08f), V(.075f, 2.4f, .06f), Brass);
                    foreach (float y in new float[] { -1.17f, 1.17f }) Detail(tablet, "TabletEdge", V(0, y, -.08f), V(2.4f, .075f, .06f), Brass);
                    Detail(tablet, "MemorialInset", V(0, .22f, -.095f), V(.5f, .7f, .025f), marble);
                    foreach (float y in new float[] { -.35f, -.5f }) Detail(tablet, "Inscription", V(0, y, -.1f), V(.76f, .025f, .015f), darkWood);
                }
                // Two rows of three chairs go at x -24, -21.2 and -18.4, with z -22 for the first
                // row and -25 for the second. When Place returns null, a primitive chair is built
                // at the same spot instead.
                for (int row = 0; row < 2; row++) for (int seat = 0; seat < 3; seat++)
                {
                    Transform attached = AtelierModels.Place("FanChair", _root, "AuctionAudienceChair", V(-24f + seat * 2.8f, 0, -22 - row * 3));
                    if (attached != null) continue;
                    Transform fanned = SetRoot("AuctionAudienceChair", V(-24f + seat * 2.8f, 0, -22 - row * 3));
                    StagecraftMesh.Prop(fanned, "ChairSeat", V(0, .51f, 0), V(.95f, .18f, .86f), velvet);
                    StagecraftMesh.Prop(fanned, "ChairBack", V(0, 1f, -.36f), V(.96f, .91f, .15f), velvet);
                    foreach (float x in new float[] { -.36f, .36f }) foreach (float z in new float[] { -.32f, .32f }) Detail(fanned, "ChairLeg", V(x, .24f, z), V(.075f, .48f, .075f), darkWood);
                }
            }
        }
        /// <summary>
        /// Builds a bottle from a turned profile of radius and height pairs, from the base up to a
        /// 0.44-high neck. An even style gives the first liquid color and an odd style the second.
        /// </summary>
        void Bottle(Transform parent, Vector3 p, int style)
        {
            Transform b = Anchor(parent, "GlassBottle", p);
            Material liquid = Mat(style % 2 == 0 ? new Color(.18f, .32f, .26f) : new Color(.45f, .25f, .12f));
            StagecraftMesh.Turned(b, "BottleBody", Vector3.zero, "room-bottle", new[] { new Vector2(.001f, 0), new Vector2(.075f, 0), new Vector2(.085f, .05f), new Vector2(.085f, .28f), new Vector2(.038f, .34f), new Vector2(.038f, .44f), new Vector2(.001f, .44f) }, liquid, 16);
            Detail(b, "PaperLabel", V(0, .17f, -.081f), V(.105f, .13f, .012f), couch);
            Detail(b, "BottleStopper", V(0, .46f, 0), V(.07f, .045f, .07f), Brass);
        }
        /// <summary>
        /// The body and head placeholders lose their renderer and collider but keep their names, so
        /// later lookups by name still find them. A missing one is skipped.
        /// </summary>
        void FinishVictim(string bodyName, string headName, Vector3 position, float yaw, bool feminine, int outfit)
        {
            foreach (string name in new[] { bodyName, headName })
            {
                Transform capsule = _root.Find(name);
                if (capsule == null) continue;
                Renderer simple = capsule.GetComponent<Renderer>();
                if (simple != null) simple.enabled = false;
                Collider capsuleCollider = capsule.GetComponent<Collider>();
                if (capsuleCollider != null) capsuleCollider.enabled = false;
            }
            Transform root = SetRoot(bodyName + "_Mascot", position, yaw);
            // The extra -90 degree X rotation lays the upright avatar on its back along the chosen
            // yaw.
            root.localRotation *= Quaternion.Euler(-90f, 0f, 0f);
            var profile = new PlayerCharacterProfile { SilhouetteIndex = feminine ? 1 : 0, OutfitIndex = outfit, HatIndex = 0 };
            CharacterAvatarBuilder.Rig rig = CharacterAvatarBuilder.Build(root, profile, 0, false);
            // With the Animator off, the avatar keeps its built pose.
            if (rig.Animator != null) rig.Animator.enabled = false;
            CapsuleCollider collider = root.gameObject.AddComponent<CapsuleCollider>();
            // Direction 1 is the local Y axis. Because the root is tilted, the 1.9-long capsule
            // lies along the fallen body and replaces the disabled placeholder collider.
            collider.direction = 1; collider.radius = .36f; collider.height = 1.9f;
        }
        /// <summary>
        /// Turns the desert helicopter area into an open shed with authored aircraft, roof bays,
        /// posts and floor joints. It needs the four listed prefabs.
        /// </summary>
        void FinishFlightShed(string key)
        {
            if (key != "desert_excavation") return;
            string[] required = { "ExpeditionHelicopter", "AircraftServiceTrolley", "FlightCanvasBay", "AircraftWorkbench" };
            foreach (string each in required) if (Resources.Load<GameObject>("Atelier/" + each) == null) return;

            RetireProp("GroundedHelicopter");
            RetireProp("FlightShedRoof");
            // Only the awning whose x and z lie within 0.1 of (-52, -26) is hidden. Other awnings
            // with the same name stay.
            foreach (Transform child in _root)
                if (child.name == "CampCanvasAwning" && Vector2.Distance(new Vector2(child.position.x, child.position.z), new Vector2(-52f, -26f)) < .1f)
                    child.gameObject.SetActive(false);

            Transform blockedDune = _root.Find("HorizonDune_5");
            if (blockedDune != null) blockedDune.position = V(-87f, -.04f, -55f);
            WorkroomProp("ExpeditionHelicopter", "FlightAircraft", V(-55f, .07f, -28.8f));
            WorkroomProp("AircraftServiceTrolley", "FlightMaintenanceTrolley", V(-46.5f, .07f, -21.4f), 180f);

            Transform openShell = SetRoot("FlightShedFinishes");
            Material enamel = Mat(new Color(.3f, .36f, .22f)), steel = Mat(new Color(.42f, .49f, .5f));
            // The four roof bays are spaced 4.8 apart and centered on z -26. Their posts stand at
            // x -59.82 and -44.18, 7.82 either side of the shed's center line at x -52.
            foreach (float bay in new[] { -33.2f, -28.4f, -23.6f, -18.8f })
            {
                WorkroomProp("FlightCanvasBay", "FlightRoofBay", V(-52f, 4.88f, bay));
                foreach (float x in new[] { -59.82f, -44.18f })
                {
                    Box("FlightShedPost", V(x, 2.51f, bay), V(.2f, 4.88f, .2f), enamel, true);
                    Detail(openShell, "FlightPostFoot", V(x, .135f, bay), V(.36f, .13f, .36f), steel);
                    Detail(openShell, "FlightPostCollar", V(x, 4.77f, bay), V(.25f, .14f, .25f), steel);
                }
            }
            // The eave headers are 19.2 long and centered on z -26, so they cover the bays from
            // -35.6 to -16.4.
            foreach (float x in new[] { -59.82f, -44.18f }) Detail(openShell, "FlightEaveHeader", V(x, 4.95f, -26f), V(.19f, .19f, 19.2f), enamel);
            Transform floor = _root.Find("FlightShedFloor");
            if (floor != null) floor.GetComponent<Renderer>().sharedMaterial = Mat(new Color(.39f, .4f, .35f));
            Material jointMaterial = Mat(new Color(.29f, .31f, .27f));
            // The z counter supplies x positions -58, -54, -50 and -46 for joints running along z.
            // In the next loop the x counter supplies z positions -33, -29, -25 and -21.
            for (float z = -58f; z <= -46f; z += 4f) Detail(openShell, "FlightFloorJoint", V(z, .073f, -26f), V(.013f, .004f, 17.9f), jointMaterial);
            for (float x = -33f; x <= -21f; x += 4f) Detail(openShell, "FlightFloorJoint", V(-52f, .073f, x), V(15.9f, .004f, .013f), jointMaterial);

            WorkroomProp("ExpeditionTransitCase", "FlightServiceCase", V(-58.2f, .07f, -18.35f));
            Transform bench = WorkroomProp("AircraftWorkbench", "FlightServiceBench", V(-49.3f, .07f, -18.3f), 180f);
            TaskLamp(bench, V(1.02f, 1.2f, .08f), enamel);
            Transform fixture = SetRoot("FlightOverheadFixture", V(-52f, 4.65f, -28.4f));
            Detail(fixture, "Hanger", V(0f, .74f, 0f), V(.05f, 1.5f, .05f), steel);
            Detail(fixture, "EnamelShade", Vector3.zero, V(1.8f, .12f, .48f), enamel);
            Detail(fixture, "Diffuser", V(0f, -.075f, 0f), V(1.65f, .035f, .36f), Glow(new Color(.91f, .86f, .71f)));
            // The point light's marker renderer is hidden, and the light becomes a wide spot aimed
            // straight down from just under the fixture.
            Light work = PtLight("FlightWorkLight", V(-52f, 4.45f, -28.4f), .05f, new Color(1f, .91f, .76f), 2.25f, SS_X).GetComponent<Light>();
            work.GetComponent<Renderer>().enabled = false;
            work.type = LightType.Spot;
            work.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            work.spotAngle = 130f; work.innerSpotAngle = 100f;
        }
        /// <summary>
        /// Refits the desert freight interior: authored desks, lightboxes, portals and a ceiling
        /// grid replace the primitives, and the walls get ivory paint with dado trim. It needs the
        /// four listed prefabs.
        /// </summary>
        void FinishFreightInterior(string key)
        {
            if (key != "desert_excavation") return;
            string[] required = { "DispatchWorkstation", "InspectionLightbox", "ServiceCeilingCassette", "FieldLabPortal" };
            foreach (string each in required) if (Resources.Load<GameObject>("Atelier/" + each) == null) return;

            RetireProp("FreightMirrorTerminal"); RetireProp("CeliaBoardCallDesk"); RetireProp("XrayPanelA"); RetireProp("XrayPanelB");
            FreightWorkstation("FreightDispatchDesk", V(34f, .09f, -4f), 180f);
            FreightWorkstation("FreightOfficeDesk", V(44f, .09f, -6f), -90f);
            // Two lightboxes are mounted on the wall at x 46.72, at z -10 and -4.5.
            for (int panel = 0; panel < 2; panel++)
            {
                Transform lightbox = WorkroomProp("InspectionLightbox", "FreightInspectionDisplay_" + panel, V(46.72f, 1.35f, -10f + panel * 5.5f), -90f);
                PresentationLabel(lightbox, V(0f, 2.405f, .167f), new Vector2(1.55f, .1f), "INSPECTION", .62f);
                PresentationLabel(lightbox, V(0f, 1.44f, .18f), new Vector2(2.8f, .3f), "NO IMAGE LOADED", 1.8f);
                // Takes the second TextMeshPro under the lightbox, which is expected to be the
                // caption from the second PresentationLabel call, and tints it.
                lightbox.GetComponentsInChildren<TextMeshPro>()[1].color = new Color(.82f, .86f, .83f);
            }
            // Hides the door casements at the two portal openings, if they already exist, so the
            // authored portals placed next take their place.
            foreach (Transform child in _root.GetComponentsInChildren<Transform>())
                if (child.name == "DoorCasement" && (Vector3.Distance(child.position, V(25f, 0f, -6f)) < .1f || Vector3.Distance(child.position, V(36f, 0f, -14.5f)) < .1f)) child.gameObject.SetActive(false);
            WorkroomProp("FieldLabPortal", "FreightWestPortal", V(25f, .1f, -6f), 90f);
            WorkroomProp("FieldLabPortal", "FreightSouthPortal", V(36f, .1f, -14.5f));
            // A 5 by 4 grid of cassettes, 4.34 by 4.175 each, covers x 25.15 to 46.85 and z -14.35
            // to 2.35. For example, row 0 and column 0 is centered at (27.32, -12.2625). The scale
            // stretches each cassette to fit its cell.
            for (int row = 0; row < 5; row++) for (int column = 0; column < 4; column++)
                WorkroomProp("ServiceCeilingCassette", "FreightCeiling_" + row + "_" + column, V(25.15f + (row + .5f) * 4.34f, 4.55f, -14.35f + (column + .5f) * 4.175f)).localScale = V(1.085f, 1f, 1.04375f);
            _root.Find("FreightFloor").GetComponent<Renderer>().sharedMaterial = Mat(new Color(.39f, .44f, .43f));

            Transform finishes = SetRoot("FreightInteriorFinishes");
            Material service = Mat(new Color(.19f, .34f, .33f)), ivory = Mat(new Color(.77f, .79f, .72f)), plinth = Mat(new Color(.16f, .21f, .2f)), joint = Mat(new Color(.32f, .37f, .36f));
            // The renderer array is taken before the loop, so the FreightServiceWall_ roots added
            // inside it are never revisited. A wall is a direct child of _root whose name starts
            // with Freight and does not contain Roof. It must be at least 4 tall and thin along
            // one horizontal axis while longer than 1 along the other.
            foreach (MeshRenderer wallRenderer in _root.GetComponentsInChildren<MeshRenderer>())
            {
                Transform wall = wallRenderer.transform;
                if (wall.parent != _root || !wall.name.StartsWith("Freight") || wall.name.Contains("Roof")) continue;
                Vector3 scale = wall.localScale;
                bool alongX = scale.z < .5f && scale.x > 1f, alongZ = scale.x < .5f && scale.z > 1f;
                if (scale.y < 4f || !alongX && !alongZ) continue;
                wallRenderer.sharedMaterial = ivory;
                float length = alongX ? scale.x : scale.z;
                // The dado root sits at the wall's center and turns 90 degrees for walls running
                // along z, so its local x always runs along the wall.
                Transform dado = SetRoot("FreightServiceWall_" + wall.name, wall.position, alongX ? 0 : 90);
                // Picks the wall face toward (36, -6). A wall running along x at z -14.5 gets side
                // +1, facing +z. A wall running along z at x 25 also gets +1, which the 90 degree
                // turn maps to +x.
                float serviceSide = alongX ? (wall.position.z < -6 ? 1 : -1) : (wall.position.x < 36 ? 1 : -1);
                // The office divider gets trim on both faces.
                foreach (float side in wall.name == "FreightOfficeDivider" ? new[] { -1f, 1f } : new[] { serviceSide })
                {
                    // The trim sits 0.04 beyond half the wall's thickness. A 0.2 thick wall puts
                    // it at 0.14 from the center.
                    float y = side * ((alongX ? scale.z : scale.x) * .5f + .04f);
                    // Heights are measured from the wall's base, at -scale.y / 2 from its center.
                    // On a 4.5 tall wall the dado is centered 0.7 above the base and spans 0.1 to
                    // 1.3, with the cap at 1.32.
                    Detail(dado, "ProtectiveDado", V(0, -scale.y * .5f + .7f, y), V(length, 1.2f, .055f), service);
                    Detail(dado, "DadoCap", V(0, -scale.y * .5f + 1.32f, y + side * .01f), V(length, .045f, .07f), chrome);
                    Detail(dado, "ImpactRail", V(0, -scale.y * .5f + .55f, y + side * .04f), V(length, .13f, .07f), plinth);
                    Detail(dado, "ServiceSkirting", V(0, -scale.y * .5f + .18f, y + side * .015f), V(length, .16f, .065f), plinth);
                }
            }
            // The joints fall on x 29, 33, 37, 41 and 45, and on z -10.5, -6.5, -2.5 and 1.5, and
            // their lengths match the 16.7 by 21.7 cassette grid.
            for (int grid = 1; grid < 6; grid++) Detail(finishes, "FloorJoint", V(25 + grid * 4, .092f, -6), V(.014f, .003f, 16.7f), joint);
            for (int grid = 1; grid < 5; grid++) Detail(finishes, "FloorJoint", V(36, .092f, -14.5f + grid * 4), V(21.7f, .003f, .014f), joint);
            // Any violet light that exists is raised to y 4 and recolored to a near-white blue.
            foreach (string name in new[] { "FreightVioletA", "FreightVioletB" })
            {
                Transform light = _root.Find(name); if (light == null) continue;
                Vector3 raised = light.position; raised.y = 4f; light.position = raised;
                light.GetComponent<Light>().color = new Color(.88f, .89f, 1f);
            }
            IntakeWallCaption("CARGO INSPECTION", V(46.72f, 4.12f, -7.25f), -90f);
            IntakeWallCaption("DISPATCH", V(30f, 3.4f, 2.32f), 180f);
        }
        /// <summary>
        /// Places a dispatch desk with an idle screen label. The first TextMeshPro found under the
        /// desk is expected to be that label.
        /// </summary>
        void FreightWorkstation(string name, Vector3 position, float yaw)
        {
            Transform desk = WorkroomProp("DispatchWorkstation", name, position, yaw);
            PresentationLabel(desk, V(.2f, 1.9f, -.212f), new Vector2(1.25f, .5f), "MERIDIAN\nTERMINAL IDLE", .9f);
            desk.GetComponentInChildren<TextMeshPro>().color = new Color(.79f, .86f, .82f);
        }
        /// <summary>
        /// Replaces the four primitive crates with authored crates, using the transit case for
        /// index 2, and marks a loading bay around each one.
        /// </summary>
        void FinishFreightPacking(string key)
        {
            if (key != "desert_excavation") return;
            var prefab = Resources.Load<GameObject>("Atelier/FreightTimberCrate");
            if (prefab == null || Resources.Load<GameObject>("Atelier/ExpeditionTransitCase") == null) return;
            for (int crate = 0; crate < 4; crate++)
            {
                RetireProp("MeridianCrate_" + crate); RetireProp("MeridianCrate_" + crate + "_Craft"); RetireProp("CrateBand_" + crate);
                // The crates go at (37.2, 0), (44, 0), (39, -11.5) and (44, -11.5). Crate 0 breaks
                // the 39 plus 5 pattern used by the others.
                float x = crate == 0 ? 37.2f : 39f + (crate % 2) * 5f, z = crate < 2 ? 0f : -11.5f;
                WorkroomProp(crate == 2 ? "ExpeditionTransitCase" : "FreightTimberCrate", "MeridianPacking_" + crate, V(x, .09f, z), 180f).localScale = Vector3.one * 1.44f;
                Transform bay = SetRoot("FreightPackingBay_" + crate, V(x, .096f, z));
                Material line = Mat(new Color(.6f, .55f, .35f));
                // Each of the four corners gets two 0.42 strips that meet near (±2.45, ±1.59) and
                // form an L.
                foreach (float sideX in new[] { -1f, 1f }) foreach (float sideZ in new[] { -1f, 1f })
                {
                    Detail(bay, "LoadingBayCorner", V(sideX * 2.26f, 0, sideZ * 1.59f), V(.42f, .004f, .035f), line);
                    Detail(bay, "LoadingBayCorner", V(sideX * 2.45f, 0, sideZ * 1.4f), V(.035f, .004f, .42f), line);
                }
            }
        }
        /// <summary>
        /// Door casings are added for every key before the props for the current scene.
        /// </summary>
        void FinishHeroProps(string key)
        {
            FinishDoorCasings();
            if (key == "alpine_observatory") { FinishCableCar(); FinishTelescope(); }
            if (key == "venetian_palazzo") FinishCourtyardArcade();
            if (key == "art_deco_theatre") FinishTheatreLobby();
        }
        /// <summary>
        /// Adds timber and brass casings under door headers. The renderer array is taken first, so
        /// the new casing parts are not scanned again.
        /// </summary>
        void FinishDoorCasings()
        {
            foreach (MeshRenderer source in _root.GetComponentsInChildren<MeshRenderer>())
            {
                Transform slab = source.transform;
                Vector3 s = slab.localScale;
                // The && binds first, so a slab is skipped when its name has neither header marker
                // or when it is under 0.3 tall.
                if (!slab.name.Contains("_Header_") && !slab.name.Contains("_Hdr") || s.y < .3f) continue;
                bool widthX = s.z < .5f && s.x > 2f, widthZ = s.x < .5f && s.z > 2f;
                if (!widthX && !widthZ) continue;
                float wall = widthX ? s.x : s.z;
                float soffitTop = slab.position.y - s.y * .5f;
                // The floor level snaps down to a multiple of 7 below the soffit minus 0.6. A
                // soffit at 3.2 gives floor 0 and an opening 3.2 high. A soffit at 10.5 gives
                // floor 7 and an opening 3.5 high.
                float floorY = Mathf.Floor((soffitTop - .6f) / 7f) * 7f;
                // Openings under 2 or over 6 high are left without a casing.
                if (soffitTop - floorY < 2f || soffitTop - floorY > 6f) continue;
                Transform frame = new GameObject("DoorCasement").transform;
                frame.SetParent(_root, false); frame.position = V(slab.position.x, floorY, slab.position.z);
                // Turning the frame 90 degrees for z-wide headers keeps its local x along the
                // opening, so the jambs below sit at each end.
                frame.rotation = widthX ? slab.rotation : slab.rotation * Quaternion.Euler(0f, 90f, 0f);
                float height = soffitTop - floorY;
                // The casing is 0.16 deeper than the header is thick, and the brass rebate adds
                // another 0.022.
                float depth = (widthX ? s.z : s.x) + .16f;
                foreach (float side in new[] { -1f, 1f })
                {
                    Detail(frame, "FlutedJamb", V(side * (wall * .5f + .05f), height * .5f, 0), V(.14f, height, depth), darkWood);
                    Detail(frame, "BrassRebate", V(side * (wall * .5f - .008f), height * .5f, 0), V(.025f, height, depth + .022f), Brass);
                }
                Detail(frame, "Lintel", V(0f, height + .06f, 0f), V(wall + .26f, .16f, depth), darkWood);
                Detail(frame, "LintelInlay", V(0f, height + .035f, 0f), V(wall + .28f, .027f, depth + .023f), Brass);
            }
        }
    }
}
