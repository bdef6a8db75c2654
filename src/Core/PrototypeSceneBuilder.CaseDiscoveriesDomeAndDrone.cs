/*
 * Turns catalog entries for one environment into examinable evidence, and swaps placeholder
 * furnishings for loaded prefabs in two specific environments. BindCaseDiscoveries creates a stand
 * per catalog entry, optionally moves it under a named socket, and fills it via
 * BuildDiscoveryProp. For unsocketed entries in three environments it also adds a table via
 * BuildCaseEvidenceStand. It then attaches an interactable and a CaseDiscovery that receives the
 * prop and socket. BindCaseDiscoveries and both Finish passes look up _root's children by name, so
 * they expect the base scene to be built already.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        void BindCaseDiscoveries(string environment)
        {
            // Sockets are collected once before the loop; Single later throws if a named socket is
            // missing or appears more than once.
            var sockets = _root.GetComponentsInChildren<EnvironmentContentSocket>();
            // The environment match is exact, so an environment with no catalog entries produces
            // nothing.
            foreach (var definition in CaseDiscoveryCatalog.All.Where(d => d.environment == environment))
            {
                var point = definition.position;
                // The stand is first placed with the catalog position as a world position.
                var stand = SetRoot("Discovery_" + definition.key, V(point[0], point[1], point[2]), definition.yaw);
                var socket = string.IsNullOrEmpty(definition.socket)
                    ? null : sockets.Single(s => s.name == definition.socket);
                if (socket != null)
                {
                    // Passing false means the reparented stand keeps its local values, so the
                    // catalog position and yaw are reapplied below as offsets from the socket.
                    stand.SetParent(socket.transform, false);
                    stand.localPosition = V(point[0], point[1], point[2]);
                    stand.localRotation = Quaternion.Euler(0f, definition.yaw, 0f);
                }
                // Only the palazzo uses deck heights, chosen from the stand's final world height:
                // below 0 gives -6, above 7 gives 7, otherwise 0; e.g. a stand at y 8.2 gets 7.
                // Every other environment uses 0.
                float deckY = environment == "venetian_palazzo" ? stand.position.y < 0f ? -6f : stand.position.y > 7f ? 7f : 0f : 0f;
                // Socketed entries skip the table because the socket object supplies the support;
                // other environments get neither a socket nor a table.
                if ((environment == "desert_excavation" || environment == "sleeper_train" || environment == "venetian_palazzo") && socket == null)
                    BuildCaseEvidenceStand(stand, definition, deckY);
                var prop = Anchor(stand, "EvidenceObject", Vector3.zero);
                BuildDiscoveryProp(prop, definition);
                // This recorder/shim/fiber set matches the upright branch in BuildDiscoveryProp
                // and the lower worktop in BuildCaseEvidenceStand, so all three lists must change
                // together.
                bool low = definition.appearance == "recorder" || definition.appearance == "shim" || definition.appearance == "fiber";
                var interactable = stand.gameObject.AddComponent<EnvironmentInteractable>();
                // The Approach height subtracts the stand's world y, so the approach point follows
                // the deck rather than the stand: a stand at 0.9 on deck 0 gets a local offset of
                // 0.25. Socketed stands are approached from closer, at -1 instead of -1.4.
                interactable.Configure(environment + "/discovery/" + definition.key, definition.label,
                    "Examine this object to record its details in Case Notes.",
                    Anchor(stand, "Focus", low ? V(0f, 0.02f, -0.1f) : V(0f, 0.13f, -0.12f)),
                    Anchor(stand, "Approach", V(0f, deckY + 1.15f - stand.position.y, socket != null ? -1f : -1.4f)));
                // Only socketed discoveries get an access gate, and the socket itself is the gate.
                if (socket != null) interactable.SetAccessGate(socket);
                InteractionCue(interactable, stand, V(0f, 0.38f, -0.13f));
                // CaseDiscovery receives the prop separately from the stand, so it can address the
                // visible object independently of the interactable.
                stand.gameObject.AddComponent<CaseDiscovery>().Configure(definition, interactable, prop.gameObject, socket);
                // The scan includes inactive children and clears the static flag on the stand and
                // everything under it, including the prop, table and anchors.
                foreach (var item in stand.GetComponentsInChildren<Transform>(true)) item.gameObject.isStatic = false;
            }
        }

        /// <summary>
        /// Chooses a family of primitive details from the appearance string, with a few keys
        /// getting their own layouts. Any appearance not named in an earlier branch falls to the
        /// upright backing at the end, and within that branch anything other than recorder or shim
        /// becomes a thread.
        /// </summary>
        void BuildDiscoveryProp(Transform root, CaseDiscoveryDefinition definition)
        {
            string a = definition.appearance;
            var paper = Mat(new Color(.88f, .83f, .69f));
            var ink = Mat(new Color(.13f, .22f, .23f));
            var support = Mat(new Color(.2f, .32f, .32f));
            bool low = a == "recorder" || a == "shim" || a == "fiber";
            // The collider is sized before any detail is added: upright items get a thin vertical
            // box (0.52 by 0.42 by 0.1), flat items a shallow horizontal one.
            root.gameObject.AddComponent<BoxCollider>().center = Vector3.zero;
            root.GetComponent<BoxCollider>().size = low ? V(.52f, .42f, .1f) : V(.55f, .1f, .42f);
            // The paper family gets a cover except for checklists, and envelopes use a red cover
            // instead of the support colour.
            if (a == "folio" || a == "envelope" || a == "checklist")
            {
                var cover = a == "envelope" ? Mat(new Color(.48f, .1f, .14f)) : support;
                if (a != "checklist") Detail(root, "FolioCover", V(0, 0, 0), V(.56f, .035f, .43f), cover);
                Detail(root, "Document", V(0, .025f, 0), V(.49f, .012f, .37f), paper);
                // Only these two keys replace the five generic written lines with their own
                // markings.
                if (definition.key == "crossover_gold_dust")
                {
                    Detail(root, "FittingPhotograph", V(-.12f, .034f, 0), V(.18f, .008f, .26f), ink);
                    // Two cuff strips sit 0.06 apart, at x -0.16 and -0.10.
                    for (int i = 0; i < 2; i++) Detail(root, "PhotographedCuff", V(-.16f + i * .06f, .041f, 0), V(.04f, .006f, .18f), paper);
                    for (int i = 0; i < 6; i++)
                    {
                        // Six samples step 0.027 along x and zigzag in z via i % 2, so alternate
                        // samples are offset 0.025 back.
                        Detail(root, "FireproofingSample", V(.04f + i * .027f, .039f, -.06f + (i % 2) * .025f), V(.017f, .008f, .017f), Brass);
                        Detail(root, "GiltReference", V(.04f + i * .027f, .039f, .08f + (i % 2) * .018f), V(.025f, .006f, .012f), Mat(new Color(.35f, .19f, .07f)));
                    }
                }
                else if (definition.key == "approved_stage_plan")
                {
                    Detail(root, "PacketPages", V(0, -.032f, 0), V(.54f, .065f, .41f), paper);
                    Detail(root, "CurtainLine", V(0, .034f, 0), V(.4f, .005f, .01f), ink);
                    // Each mark is drawn twice, at +45 and -45 degrees, so the overlapping pair
                    // forms a cross.
                    foreach (float angle in new[] { 45f, -45f })
                    {
                        Detail(root, "GoldPlanMark", V(-.1f, .04f, 0), V(.09f, .005f, .013f), Brass).transform.localRotation = Quaternion.Euler(0, angle, 0);
                        Detail(root, "BluePlanMark", V(.12f, .04f, -.1f), V(.09f, .005f, .013f), Mat(new Color(.15f, .52f, .85f))).transform.localRotation = Quaternion.Euler(0, angle, 0);
                    }
                    Detail(root, "ApprovalLine", V(0, .034f, .12f), V(.31f, .005f, .01f), ink);
                }
                else for (int i = 0; i < 5; i++) Detail(root, "WrittenLine", V(-.02f, .034f, -.12f + i * .055f), V(i == 4 ? .22f : .37f, .005f, .01f), ink);
                if (a != "checklist") Detail(root, "Binding", V(-.24f, .035f, 0), V(.03f, .018f, .37f), Brass);
                if (a == "checklist")
                {
                    // Checklists replace the binding with five torn tabs along the opposite edge,
                    // 0.06 apart.
                    for (int i = 0; i < 5; i++) Detail(root, "TornEdge", V(.25f, .034f, -.14f + i * .06f), V(.04f, .012f, .025f), paper);
                    return;
                }
            }
            else if (a == "gel" || a == "circuit")
            {
                // Tray and liner are shared by gel and circuit, and both end with the same custody
                // seal.
                Detail(root, "CustodyTray", V(0, -.012f, 0), V(.57f, .035f, .43f), support);
                Detail(root, "EvidenceLiner", V(0, .01f, 0), V(.53f, .012f, .39f), paper);
                if (a == "gel")
                {
                    Detail(root, "OpenedPacket", V(-.12f, .033f, 0), V(.16f, .024f, .23f), Mat(new Color(.66f, .7f, .66f)));
                    Detail(root, "PacketLabel", V(-.12f, .048f, 0), V(.11f, .006f, .13f), paper);
                    for (int i = 0; i < 2; i++)
                    {
                        Detail(root, "SampleSwab", V(.06f + i * .09f, .04f, 0), V(.012f, .015f, .25f), Brass);
                        Detail(root, "SwabTip", V(.06f + i * .09f, .04f, -.105f), V(.028f, .024f, .055f), paper);
                    }
                }
                else
                {
                    Detail(root, "CircuitPhotograph", V(-.06f, .024f, 0), V(.35f, .012f, .3f), ink);
                    Detail(root, "PhotographedCutout", V(-.08f, .036f, 0), V(.12f, .012f, .16f), paper);
                    // The two leads sit at x -0.18 and 0.05, and the bridge below joins them near
                    // the far edge.
                    foreach (float x in new[] { -.18f, .05f }) Detail(root, "PhotographedLead", V(x, .038f, 0), V(.012f, .008f, .22f), Brass);
                    Detail(root, "PhotographedBridge", V(-.065f, .038f, .1f), V(.24f, .008f, .012f), Brass);
                    Detail(root, "IsolationTag", V(.19f, .026f, 0), V(.085f, .014f, .23f), paper);
                }
                Detail(root, "CustodySeal", V(.19f, .025f, .15f), V(.06f, .012f, .04f), Brass);
                return;
            }
            else if (a == "cap" || a == "key" || a == "scarf")
            {
                Detail(root, "CustodyTray", V(0, -.012f, 0), V(.57f, .035f, .43f), support);
                Detail(root, "EvidenceLiner", V(0, .01f, 0), V(.53f, .012f, .39f), paper);
                // The stain colour depends on the environment rather than the appearance, so the
                // palazzo gets a near-black residue and others an indigo one.
                var stain = Mat(definition.environment == "venetian_palazzo" ? new Color(.045f, .045f, .055f) : new Color(.2f, .18f, .39f));
                if (a == "cap")
                {
                    StagecraftMesh.Turned(root, "BlueMaintenanceCap", V(-.06f, .022f, 0), "discovery-blue-cap",
                        new Vector2[] { new Vector2(0, 0), new Vector2(.095f, 0), new Vector2(.095f, .065f), new Vector2(.075f, .085f), new Vector2(0, .085f) },
                        Mat(new Color(.12f, .36f, .59f)));
                    Detail(root, "MaintenanceContact", V(-.06f, .108f, 0), V(.065f, .012f, .035f), Brass);
                    Detail(root, "WaxResidue", V(-.13f, .035f, -.045f), V(.025f, .016f, .04f), stain);
                }
                else if (a == "key")
                {
                    Ring(root, "KeyBow", V(-.13f, .035f, .015f), .065f, .017f, Brass);
                    Detail(root, "KeyShaft", V(.025f, .034f, .015f), V(.25f, .028f, .025f), Brass);
                    // Two key bits sit at x 0.07 and 0.12, near the shaft end, with the wax blob
                    // over them.
                    foreach (float x in new[] { .07f, .12f }) Detail(root, "KeyBit", V(x, .034f, -.025f), V(.026f, .028f, .075f), Brass);
                    Detail(root, "IndigoKeyWax", V(.1f, .051f, -.032f), V(.045f, .009f, .045f), stain);
                }
                else
                {
                    Detail(root, "ScarfComparisonPhoto", V(.13f, .022f, 0), V(.19f, .01f, .3f), ink);
                    for (int i = 0; i < 7; i++)
                    {
                        // Folds alternate height through i % 2 and shorten by 0.008 each: the
                        // first is 0.28 long, the seventh 0.232. Threads cycle through three
                        // depths through i % 3.
                        Detail(root, "LinenFold", V(-.13f + i * .022f, .03f + (i % 2) * .008f, 0), V(.024f, .015f, .28f - i * .008f), stain);
                        Detail(root, "TornLinenThread", V(-.13f + i * .022f, .032f, -.15f - (i % 3) * .012f), V(.008f, .006f, .055f), stain);
                    }
                    Detail(root, "PhotographedScarf", V(.13f, .029f, 0), V(.08f, .005f, .22f), stain);
                }
                Detail(root, "CustodySeal", V(.19f, .025f, .13f), V(.06f, .012f, .04f), Brass);
                return;
            }
            else if (a == "reel")
            {
                Detail(root, "RecorderCase", Vector3.zero, V(.55f, .065f, .42f), support);
                // Both spools are built mirrored at x -0.14 and 0.14, each as a flange, a spool
                // and a hub stacked upward.
                foreach (float x in new[] { -.14f, .14f })
                {
                    StagecraftMesh.Turned(root, "ReelFlange", V(x, .05f, .03f), "discovery-reel-flange",
                        new Vector2[] { new Vector2(0, 0), new Vector2(.095f, 0), new Vector2(.095f, .012f), new Vector2(0, .012f) }, Brass);
                    StagecraftMesh.Turned(root, "TapeSpool", V(x, .063f, .03f), "discovery-tape-spool",
                        new Vector2[] { new Vector2(0, 0), new Vector2(.065f, 0), new Vector2(.065f, .012f), new Vector2(0, .012f) }, ink);
                    Detail(root, "SpoolHub", V(x, .08f, .03f), V(.035f, .025f, .035f), Brass);
                }
                Detail(root, "TapePath", V(0, .05f, -.06f), V(.29f, .012f, .018f), ink);
                Detail(root, "TransportKey", V(0, .05f, -.15f), V(.14f, .025f, .05f), paper);
                return;
            }
            else if (a == "wrench")
            {
                Detail(root, "RecoveryTray", Vector3.zero, V(.56f, .035f, .42f), support);
                var jaw = Mat(new Color(.48f, .51f, .49f));
                Detail(root, "WrenchHandle", V(0, .04f, .025f), V(.045f, .035f, .25f), jaw);
                Detail(root, "WrenchJawBase", V(0, .04f, -.11f), V(.16f, .035f, .055f), jaw);
                Detail(root, "WrenchJawLeft", V(-.06f, .04f, -.15f), V(.04f, .035f, .07f), jaw);
                // The right jaw is shorter and set 0.01 further forward than the left, which gives
                // the chipped look.
                Detail(root, "ChippedJawRight", V(.06f, .04f, -.14f), V(.04f, .035f, .05f), jaw);
                Detail(root, "CustodyTag", V(.16f, .03f, .09f), V(.12f, .012f, .14f), paper);
                return;
            }
            else if (a == "shell" || a == "wafer")
            {
                Detail(root, "DeviceBody", Vector3.zero, V(.5f, .075f, .34f), support);
                Detail(root, "ContactFace", V(0, .042f, 0), V(.32f, .015f, .22f), paper);
                // The four contacts sit 0.08 apart, at x -0.12, -0.04, 0.04 and 0.12.
                for (int i = 0; i < 4; i++) Detail(root, "Contact", V(-.12f + i * .08f, .055f, -.04f), V(.04f, .012f, .12f), Brass);
                // Only the wafer adds the glowing indicator; shells otherwise look the same.
                if (a == "wafer") Detail(root, "DecoderIndicator", V(.18f, .05f, .11f), V(.04f, .018f, .04f), Glow(new Color(.36f, .68f, .57f, 1)));
            }
            else
            {
                // Upright branch: a backing panel faces -z with the record face in front, and the
                // mount extends behind it.
                Detail(root, "InstrumentMount", V(0, 0, .13f), V(.12f, .1f, .27f), Brass);
                Detail(root, "ExaminationBacking", Vector3.zero, V(.52f, .42f, .06f), support);
                Detail(root, "RecordFace", V(0, 0, -.04f), V(.44f, .34f, .018f), paper);
                if (a == "recorder")
                {
                    // Five trace ticks alternate between 0.06 and -0.03 high, so they read as a
                    // zigzag.
                    for (int i = 0; i < 5; i++) Detail(root, "Trace", V(-.15f + i * .075f, i % 2 == 0 ? .06f : -.03f, -.055f), V(.06f, .014f, .012f), ink);
                    // The heading is picked by key, and any key not listed, including new ones,
                    // shows the last text.
                    var label = RecordsLabel(root, "ReadoutHeading", definition.key == "oxygen_telemetry" ? "OXYGEN LOG"
                        : definition.key == "roof_hatch_telemetry" ? "HATCH RECORD" : definition.key == "fire_curtain_control_trace" ? "CURTAIN LOG"
                        : definition.key == "vault_seal_log" ? "VAULT ACCESS" : definition.key == "nitrogen_flow_log" ? "FLOW RECORD"
                        : definition.key == "survey_room_recording" ? "ROOM CAMERA" : definition.key == "purge_control_trace" ? "PURGE AUDIT"
                        : definition.key == "conductor_key_audit" ? "HATCH ACCESS" : definition.key == "coupler_override_trace" ? "RELEASE LOG"
                        : definition.key == "crypt_command_chain" ? "FLOOD CONTROL" : definition.key == "family_stair_recording" ? "STAIR CAMERA"
                        : definition.key == "rook_biometric_purge" ? "PURGE REQUEST" : "MIRROR AUDIT", V(0, .12f, -.061f), .38f, .06f, .2f);
                    // Rotation is reset and the colour set after creation, so the helper's own
                    // rotation and colour are overridden.
                    label.transform.localRotation = Quaternion.identity;
                    label.color = new Color(.13f, .22f, .23f, 1);
                }
                else if (a == "shim")
                {
                    Detail(root, "MetalShim", V(-.07f, 0, -.065f), V(.065f, .25f, .025f), Brass);
                    for (int i = 0; i < 3; i++) Detail(root, "JawScoring", V(-.07f, .06f + i * .02f, -.081f), V(.066f, .007f, .007f), ink);
                    Detail(root, "ComparisonCard", V(.11f, 0, -.06f), V(.16f, .23f, .014f), paper);
                }
                else
                {
                    // The burgundy key gets a red thread and every other thread is amber; the
                    // strand is tilted 28 degrees about z.
                    Detail(root, "SnaggedThread", V(0, 0, -.065f), V(.015f, .24f, .012f), Mat(definition.key == "burgundy_cuff_thread"
                        ? new Color(.44f, .055f, .12f) : new Color(.75f, .43f, .13f))).transform.localRotation = Quaternion.Euler(0, 0, 28);
                    Detail(root, "LatchEdge", V(-.05f, .09f, -.065f), V(.18f, .035f, .03f), Brass);
                }
            }
        }

        /// <summary>
        /// Builds a worktop on two trestles whose legs run from just above the given floor up to
        /// the worktop. For example, a flat item on a stand at world y 1.0 over floor 0 has a
        /// worktop at -0.055 and a leg top of 0.12 - 1.0 = -0.88. That gives legs 0.825 tall
        /// centred at -0.4675.
        /// </summary>
        void BuildCaseEvidenceStand(Transform root, CaseDiscoveryDefinition definition, float floorY)
        {
            // Upright appearances (recorder, fiber, shim) get a worktop 0.24 below the stand
            // origin, because their prop stands vertically about the origin.
            float worktopY = definition.appearance == "recorder" || definition.appearance == "fiber" || definition.appearance == "shim" ? -.24f : -.055f;
            // Subtracting the stand's world y converts the floor height into the stand's local
            // space, assuming the stand is unscaled and level.
            float legTopY = floorY + .12f - root.position.y;
            var finish = Mat(new Color(.26f, .34f, .31f));
            StagecraftMesh.Prop(root, "EvidenceWorktop", V(0, worktopY, 0), V(.86f, .055f, .65f), finish);
            foreach (float x in new[] { -.34f, .34f })
            {
                StagecraftMesh.Prop(root, "EvidenceTrestle", V(x, (worktopY + legTopY) * .5f, .06f), V(.055f, worktopY - legTopY, .48f), finish);
            }
            Detail(root, "CustodyStrip", V(0, worktopY + .031f, -.25f), V(.65f, .008f, .08f), Brass);
        }

        void FinishDomeHardware(string key)
        {
            // Runs only for the observatory, and only when both prefabs load, so missing assets
            // leave the placeholder geometry untouched.
            if (key != "alpine_observatory"
                || UnityEngine.Resources.Load<GameObject>("Atelier/CaelumEmergencyDrive") == null
                || UnityEngine.Resources.Load<GameObject>("Atelier/CaelumRoofAccessHatch") == null)
                return;
            // These placeholders are hidden rather than removed, so lookups by name keep working;
            // RoofContactIndicator's material is read from it below.
            foreach (string name in new[] { "DomeEmergencyWheelAnchor", "DomeEmergencyWheel", "RoofHatchFrame",
                "RoofHatchIceSeal", "RoofContactIndicator" })
            {
                HideRenderers(_root.Find(name));
            }
            // Suffixed copies of the anchor and frame are deactivated entirely rather than just
            // hidden.
            foreach (Transform child in _root)
                if (child.name.StartsWith("DomeEmergencyWheelAnchor_") || child.name.StartsWith("RoofHatchFrame_"))
                    child.gameObject.SetActive(false);

            WorkroomProp("CaelumEmergencyDrive", "CaelumDomeEmergencyDrive", V(-11.5f, .1f, 33f), 90f);
            var hatch = WorkroomProp("CaelumRoofAccessHatch", "CaelumDomeRoofHatch", V(-13.2f, .1f, 27.5f), 90f);
            // The indicator's material is reused on the hatch so the hatch's contact light matches
            // the scene's own indicator.
            var material = _root.Find("RoofContactIndicator").GetComponent<Renderer>().sharedMaterial;
            foreach (var renderer in hatch.GetComponentsInChildren<Renderer>(true))
            {
                // The sharedMaterials getter returns a copy of the array, so the edited array must
                // be assigned back for the swap to take effect.
                var materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                    if (materials[i].name == "Atelier_Opal") materials[i] = material;
                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Runs only for the desert excavation, and returns before changing anything if any of the
        /// six checked prefabs fails to load. It then retires the placeholder desks and monitors,
        /// clears and moves props out of the drone room, places prefabs and labels, and adds wall,
        /// ceiling, floor and lighting finishes.
        /// </summary>
        void FinishDroneControl(string key)
        {
            if (key != "desert_excavation") return;
            foreach (string name in new[] { "SurveyQuadcopter", "DroneServiceBench", "DroneControlConsole",
                "BatteryChargingCabinet", "FieldAudioWorkstation", "ServiceCeilingCassette" })
            {
                if (UnityEngine.Resources.Load<GameObject>("Atelier/" + name) == null) return;
            }
            foreach (string name in new[] { "DroneControlDesk", "SoundEditDesk", "DroneMonitor_0", "DroneMonitor_1",
                "DroneMonitor_2", "DroneMonitor_0_Instrument", "DroneMonitor_1_Instrument", "DroneMonitor_2_Instrument" })
                RetireProp(name);
            // Only a supplies object sitting within 0.1 of its expected spot is moved, so one
            // placed elsewhere stays where it is.
            foreach (Transform child in _root)
                if (child.name == "ExcavationFieldSupplies"
                    && Vector3.Distance(child.position, V(-12f, 0, INT_STERN)) < .1f)
                    child.position = V(-18.8f, 0f, -39.8f);
            // Trunks inside the rectangle x -21 to -5 and z -37 to -23 would overlap the room's
            // furniture, so they are deactivated; trunks outside it stay.
            foreach (Transform child in _root)
                if (child.name == "TravelTrunk" && child.position.x > -21f && child.position.x < -5f
                    && child.position.z > -37f && child.position.z < -23f) child.gameObject.SetActive(false);
            var sieve = _root.Find("FieldSieve");
            if (sieve != null) sieve.position = V(-24f, 0f, SS_AFT);

            WorkroomProp("DroneServiceBench", "DroneRoomServiceBench", V(-18.1f, .09f, -26.3f), 180f);
            WorkroomProp("SurveyQuadcopter", "DroneRoomSurveyAircraft", V(-17.75f, 1.31f, -26.3f), 180f);
            var controls = WorkroomProp("DroneControlConsole", "DroneRoomControlConsole", V(-13.4f, .09f, -24.65f), 180f);
            var audio = WorkroomProp("FieldAudioWorkstation", "DroneRoomAudioWorkstation", V(-8.3f, .09f, -25.6f), 180f);
            WorkroomProp("BatteryChargingCabinet", "DroneRoomChargingCabinet", V(-18.7f, .09f, -36.15f), 0f);
            WorkroomProp("ExpeditionTransitCase", "DroneRoomTransportCase", V(-7.5f, .09f, -35.75f), 0f);
            // The three screen labels sit on the consoles' monitor faces, and the loop below
            // recolours every TextMeshPro under both prefabs, including these labels.
            PresentationLabel(controls, V(-.85f, 1.965f, -.409f), new Vector2(1.07f, .42f), "SURVEY\nSTANDBY", .9f);
            PresentationLabel(controls, V(.85f, 1.965f, -.409f), new Vector2(1.07f, .42f), "CAMERA\nNO FEED", .9f);
            PresentationLabel(audio, V(0, 1.925f, -.349f), new Vector2(1.18f, .42f), "AUDIO EDIT\nNO MEDIA", .9f);
            foreach (var text in new[] { controls, audio })
                foreach (var graphic in text.GetComponentsInChildren<TextMeshPro>())
                    graphic.color = new Color(.74f, .83f, .8f);

            var interior = SetRoot("DroneRoomFinishes", Vector3.zero, 0);
            var panelMaterial = Mat(new Color(.65f, .66f, .57f));
            var lowerMaterial = Mat(new Color(.25f, .32f, .24f));
            var skirtMaterial = Mat(new Color(.13f, .18f, .17f));
            var jointMaterial = Mat(new Color(.28f, .33f, .30f));
            _root.Find("DroneTrailerFloor").GetComponent<Renderer>().sharedMaterial = Mat(new Color(.39f, .44f, .40f));
            // Only direct children of _root named DroneTrailer… and not Roof count as walls. They
            // must be at least 4 tall and thin in one axis: a thin z with a long x is a north
            // wall, a thin x with a long z is a side wall.
            foreach (var shell in _root.GetComponentsInChildren<MeshRenderer>())
            {
                var t = shell.transform;
                if (t.parent != _root || !t.name.StartsWith("DroneTrailer") || t.name.Contains("Roof")) continue;
                var scale = t.localScale;
                bool north = scale.z < .5f && scale.x > 1f;
                bool side = scale.x < .5f && scale.z > 1f;
                if (scale.y < 4f || !(north || side)) continue;
                shell.sharedMaterial = panelMaterial;
                float length = north ? scale.x : scale.z;
                // The sign points the finish toward the room interior: north walls below z -30
                // face +z, side walls left of x -13 face +x, and the others face the opposite way.
                int side_sign = north ? (t.position.z < -30 ? 1 : -1) : (t.position.x < -13 ? 1 : -1);
                var wall = SetRoot("DroneRoomWallFinish", t.position, north ? 0 : 90);
                // The offset is half the wall thickness plus 0.035; e.g. a north wall 0.2 thick at
                // z -37 puts the panels at local z 0.135. Side-wall roots are yawed 90 degrees, so
                // their local z maps to world x.
                float normal = side_sign * ((north ? scale.z : scale.x) * .5f + .035f);
                // Heights are measured from the wall's base (-scale.y / 2): the lower panel is
                // centred 0.76 up and the cap 1.42 up, with skirting at 0.17. The cap and skirting
                // step further out so their faces stay in front of the panel.
                Detail(wall, "LowerWallPanel", V(0, -scale.y * .5f + .76f, normal), V(length, 1.27f, .045f), lowerMaterial);
                Detail(wall, "PanelCap", V(0, -scale.y * .5f + 1.42f, normal + side_sign * .005f), V(length, .035f, .05f), chrome);
                Detail(wall, "ServiceSkirting", V(0, -scale.y * .5f + .17f, normal + side_sign * .018f), V(length, .15f, .06f), skirtMaterial);
            }
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                {
                    // A 4 by 4 grid with cells 3.93 by 3.43 covers x -20.86 to -5.14 and z -36.86
                    // to -23.14. The scales 0.9825 and 0.8575 equal those cell sizes divided by
                    // four.
                    WorkroomProp("ServiceCeilingCassette", "DroneRoomCeiling", V(-20.86f + (row + .5f) * 3.93f, 4.34f, -36.86f + (column + .5f) * 3.43f), 0f)
                        .localScale = V(.9825f, 1, .8575f);
                }
            // Three joints run along z and three along x; together they split the floor into a
            // grid around its centre at (-13, -30).
            foreach (float x in new[] { -17f, -13f, -9f })
                Detail(interior, "FloorJoint", V(x, .092f, -30f), V(.012f, .003f, 13.7f), jointMaterial);
            foreach (float z in new[] { -33.5f, -30f, -26.5f })
                Detail(interior, "FloorJoint", V(-13f, .092f, z), V(15.7f, .003f, .012f), jointMaterial);
            Detail(interior, "WallCableTrunk", V(-13.2f, .4f, -23.19f), V(13.4f, .13f, .12f), skirtMaterial);
            // Each riser and task fixture lines up with a workstation's x: -18.1 for the bench,
            // -13.4 for the controls, -8.3 for audio.
            foreach (float x in new[] { -18.1f, -13.4f, -8.3f }) Detail(interior, "WallCableRiser", V(x, .83f, -23.2f), V(.08f, .75f, .1f), skirtMaterial);
            foreach (var position in new[] { V(-18.1f, 3.82f, -26.3f), V(-13.4f, 3.82f, -25.3f), V(-8.3f, 3.82f, -25.6f) })
            {
                var fixture = SetRoot("DroneRoomTaskFixture", position, 0);
                Detail(fixture, "Suspension", V(0, .26f, 0), V(.045f, .52f, .045f), chrome);
                Detail(fixture, "Housing", Vector3.zero, V(1.4f, .1f, .36f), lowerMaterial);
                Detail(fixture, "Diffuser", V(0,-.06f,0), V(1.27f,.025f,.28f), Glow(new Color(.78f,.83f,.73f,1)));
                // The light helper returns an object whose renderer is disabled here. The light is
                // then turned into a shadowless spot aimed straight down (90 degrees about x),
                // with a 110-degree cone and an 80-degree inner cone.
                var taskLight = PtLight("DroneRoomTaskLight", position + V(0,-.12f,0), .04f, new Color(.92f,.96f,.86f,1), .7f, WALL_H).GetComponent<Light>();
                taskLight.GetComponent<Renderer>().enabled = false; taskLight.type = LightType.Spot;
                taskLight.transform.rotation = Quaternion.Euler(90,0,0); taskLight.spotAngle = 110; taskLight.innerSpotAngle = 80;
                taskLight.shadows = LightShadows.None;
            }
        }
    }
}
