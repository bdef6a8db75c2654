/*
 * Replaces primitive placeholder props in the built scene with models loaded from Resources under
 * "Atelier/", then adds hand-placed fittings and lights around them. Each Finish method first
 * checks that every model it needs loads, and returns before touching the scene if any is missing.
 * Several also return unless the scene key names their location. After the checks, each one finds
 * old props among the children of _root by name and hides, retires or recolours them. It then
 * places the replacement models through AtelierModels.Place or WorkroomProp and builds extra parts
 * with Detail, usually under a fresh root from SetRoot.
 */
using MurderMystery.UI;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        void FinishDeckConversationAreas()
        {
            // All three models must load. One missing model returns here, before the runner loop,
            // so the scene keeps its original dressing.
            foreach (var model in new[] { "DeckConversationSofa", "DeckConversationChair", "DeckLowTable" })
            {
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            }
            // Only direct children of _root are checked; a runner nested deeper stays active.
            foreach (Transform child in _root)
            {
                // Only runners whose local height is above SUN are hidden, so runners on lower
                // levels remain.
                if (child.name == "InsetRunner" && child.localPosition.y > SUN) child.gameObject.SetActive(false);
            }
            // Both rugs share one material instance.
            var rugMat = Mat(new Color(0.18f, 0.32f, 0.3f));
            // Rug y 14.106 sits 0.025 below the furniture base of 14.131. Each rug is centred
            // under its seating group: this one at (5.6, 20.5) under the table at (5.6, 20.4).
            BorderedRug(V(5.6f, 14.106f, 20.5f), 6.4f, 5.4f, rugMat);
            BorderedRug(V(-5.8f, 14.106f, -5f), 5.6f, 6f, rugMat);
            AtelierModels.Place("DeckConversationSofa", _root, "AureliaDeckConversationSofa", V(5.6f, 14.131f, 22.3f), 180f, null, null);
            // The two chairs mirror each other about x = 5.6, at 3.7 and 7.5 (1.9 either side),
            // turned +25 and -25 degrees toward the table.
            AtelierModels.Place("DeckConversationChair", _root, "AureliaDeckConversationChair", V(3.7f, 14.131f, 18.8f), 25f, null, null);
            AtelierModels.Place("DeckConversationChair", _root, "AureliaDeckConversationChair", V(7.5f, 14.131f, 18.8f), -25f, null, null);
            AtelierModels.Place("DeckLowTable", _root, "AureliaDeckLowTable", V(5.6f, 14.131f, 20.4f), 0f, null, null);
            // The second group is the first turned by 90 degrees: sofa at x -7.7, chairs at x -3.8
            // split across z -3.5 and -6.5 at 245 and 295 degrees, and the table also turned 90.
            AtelierModels.Place("DeckConversationSofa", _root, "AureliaDeckConversationSofa", V(-7.7f, 14.131f, -5f), 90f, null, null);
            AtelierModels.Place("DeckConversationChair", _root, "AureliaDeckConversationChair", V(-3.8f, 14.131f, -3.5f), 245f, null, null);
            AtelierModels.Place("DeckConversationChair", _root, "AureliaDeckConversationChair", V(-3.8f, 14.131f, -6.5f), 295f, null, null);
            AtelierModels.Place("DeckLowTable", _root, "AureliaDeckLowTable", V(-5.7f, 14.131f, -5f), 90f, null, null);
        }

        static void DeckPool(Transform parent, string name, Vector3 p, float intensity, float range, float angle)
        {
            // SetParent with false keeps p as a local offset from parent.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = p;
            // Pitching 90 degrees about x turns the light's forward axis straight down, so the
            // cone pools on the surface below.
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var light = go.AddComponent<Light>();
            light.type = LightType.Spot;
            light.color = new Color(1f, 0.89f, 0.72f);
            light.intensity = intensity;
            light.range = range;
            light.spotAngle = angle;
            // The inner cone is half the outer one, e.g. angle 60 gives a 30 degree full-intensity
            // core.
            light.innerSpotAngle = angle * 0.5f;
            light.shadows = LightShadows.None;
        }

        void FinishSurveyRoute(string key)
        {
            // Only the desert_excavation scene has these routes.
            if (key != "desert_excavation") return;
            foreach (var model in new[] { "TrenchTimberCrossing", "ExcavationBoardwalk", "ServiceBoardwalk", "SurveyRangePole", "SurveyLevelTripod", "SurveyStonePortal" })
            {
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            }
            // Two timber crossings on the trench line x = -27, at z 9 and 29, each replacing the
            // prop of the same name.
            foreach (var crossing in new[] { ("TrenchCrossingSouth", 9f), ("TrenchCrossingNorth", 29f) })
            {
                RetireProp(crossing.Item1);
                WorkroomProp("TrenchTimberCrossing", crossing.Item1 + "_Timber", V(-27f, 0f, crossing.Item2), 0f);
            }
            // Ten boardwalk sections spaced 3.35 apart run along the trench from z 2.5 to 2.5 + 9
            // * 3.35 = 32.65.
            for (var i = 0; i < 10; i++)
            {
                RetireProp("TrenchBoard_" + i);
                WorkroomProp("ExcavationBoardwalk", "SurveyDeck_" + i, V(-27f, 0.01f, 2.5f + i * 3.35f), 0f);
            }
            // Eleven service sections at x = -15 + 3i run from -15 to 15 along z 34. Their y of
            // 0.02 sits just above the 0.01 of the trench decks.
            for (var i = 0; i < 11; i++)
            {
                RetireProp("ServiceBoard_" + i);
                WorkroomProp("ServiceBoardwalk", "ServiceDeck_" + i, V(-15 + i * 3, 0.02f, 34f), 0f);
            }
            RetireProp("TrenchToServiceBridge");
            // Two link sections replace the retired bridge, at x -20.75 and -18.25. They are
            // shortened along z to 0.952381 of the model's depth.
            foreach (var x in new[] { -20.75f, -18.25f })
            {
                WorkroomProp("ServiceBoardwalk", "ServiceLinkDeck", V(x, 0.08f, 33.5f), 0f).localScale = V(1f, 1f, 0.952381f);
            }
            // Each tuple pairs a post name with its height. The range pole model is scaled by
            // height / 2.3, so post A keeps full size and post B becomes about 0.652 of it.
            foreach (var post in new[] { ("AttackLinePostA", 2.3f), ("AttackLinePostB", 1.5f) })
            {
                var postTransform = _root.Find(post.Item1);
                if (postTransform == null) continue;
                // Only the renderer is disabled; the post object stays active and keeps its other
                // components.
                postTransform.GetComponent<Renderer>().enabled = false;
                var ground = postTransform.position;
                // The pole is planted at the post's world x and z, dropped to ground level y = 0.
                ground.y = 0f;
                WorkroomProp("SurveyRangePole", post.Item1 + "_RangePole", ground, 0f).localScale = V(1f, post.Item2 / 2.3f, 1f);
            }
            // ToArray collects the matching stones before any are deactivated.
            foreach (var stone in _root.Cast<Transform>().Where(t => t.name.StartsWith("SurveyStonePier") || t.name.StartsWith("SurveyLintelStone")).ToArray())
            {
                stone.gameObject.SetActive(false);
            }
            // The carved portal at (-37.1, 22) stands in for the hidden piers and lintels.
            WorkroomProp("SurveyStonePortal", "SurveyCarvedPortal", V(-37.1f, 0f, 22f), 90f);
            WorkroomProp("SurveyLevelTripod", "SurveyOpticalLevel", V(-34.6f, 0f, BEAM), 90f);
            // Each work light's mast stands at x -33.8 at 4.2 height and aims at its target. The
            // two crossing lights aim at the timber crossings at z 29 and 9; the entrance light
            // aims at the portal around (-37, 1.8, 22).
            SurveyWorkLight("NorthCrossing", V(-33.8f, 4.2f, 31.3f), V(-27f, 0.2f, 29f), 16.2f, SS_X);
            SurveyWorkLight("SouthCrossing", V(-33.8f, 4.2f, 6.7f), V(-27f, 0.2f, 9f), 16.2f, SS_X);
            SurveyWorkLight("SurveyEntrance", V(-33.8f, 4.2f, 17.4f), V(-37f, 1.8f, 22f), 12.6f, 10f);
        }

        void SurveyWorkLight(string name, Vector3 position, Vector3 target, float intensity, float range)
        {
            // Each call creates its own root and frame material; the light name is prefixed so
            // several lights can coexist.
            var lightRoot = SetRoot("SurveyLight_" + name, Vector3.zero, 0f);
            var frameMat = Mat(new Color(0.2f, 0.29f, 0.28f));
            Detail(lightRoot, "Base", V(position.x, 0.06f, position.z), V(0.48f, 0.12f, 0.48f), frameMat);
            // The mast is centred at half the head height with the full head height as its size,
            // so for y 4.2 it is centred at 2.1.
            Detail(lightRoot, "Mast", V(position.x, position.y * 0.5f, position.z), V(0.09f, position.y, 0.09f), frameMat);
            var head = Anchor(lightRoot, "FloodHead", position);
            // The head is turned toward the target before its parts are added. Housing, diffuser,
            // hood and lamp are children of the head, so they inherit this aim.
            head.LookAt(target);
            Detail(head, "LampHousing", Vector3.zero, V(0.65f, 0.24f, 0.16f), frameMat);
            Detail(head, "Diffuser", V(0f, 0f, 0.09f), V(0.53f, 0.15f, 0.024f), Glow(new Color(0.8f, 0.81f, 0.7f)));
            Detail(head, "TopHood", V(0f, 0.15f, 0.075f), V(0.71f, 0.055f, 0.37f), frameMat);
            var go = new GameObject("SurveyTaskLight");
            go.transform.SetParent(head, false);
            // The lamp sits 0.13 forward along the head's local z, beyond the diffuser face at
            // 0.09, so it shines toward the target.
            go.transform.localPosition = V(0f, 0f, 0.13f);
            var light = go.AddComponent<Light>();
            light.type = LightType.Spot;
            light.color = new Color(1f, 0.91f, 0.75f);
            light.intensity = intensity;
            light.range = range;
            // Wide 115 degree outer cone with a 75 degree core, unshadowed, to flood the working
            // area.
            light.spotAngle = 115f;
            light.innerSpotAngle = 75f;
            light.shadows = LightShadows.None;
        }

        /// <summary>
        /// root holds the recess parts; moving holds the sliding panel. The carved screen is
        /// parented to moving so it follows whatever moves that transform.
        /// </summary>
        void FinishSurveyRecess(Transform root, Transform moving)
        {
            if (Resources.Load<GameObject>("Atelier/CarvedSlidingScreen") == null) return;
            // Renderers under moving are disabled rather than destroyed, leaving the objects and
            // their other components in place.
            foreach (var renderer in moving.GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = false;
            }
            AtelierModels.Place("CarvedSlidingScreen", moving, "SurveyCarvedScreen", V(0f, 0.01f, 0f), 180f, null, null);
            var stoneMat = Mat(new Color(0.65f, 0.58f, 0.45f));
            var recessMat = Mat(new Color(0.22f, 0.29f, 0.25f));
            // Only direct children of root are restyled. Flutes and the crown inlay are hidden,
            // while the nook and cabinet pieces that have a renderer get the stone colour through
            // sharedMaterial.
            foreach (var child in root.Cast<Transform>())
            {
                if (child.name.StartsWith("FixedPanelFlute") || child.name == "CrownInlay")
                {
                    child.gameObject.SetActive(false);
                }
                if (child.name.StartsWith("Nook") || child.name == "CabinetLeftPier" || child.name == "CabinetFixedPanel" || child.name == "CabinetCrown")
                {
                    var renderer = child.GetComponent<Renderer>();
                    if (renderer != null) renderer.sharedMaterial = stoneMat;
                }
            }
            FinishSurveyWorkSurface(root);
            Detail(root, "ScreenOverlapJamb", V(-0.005f, 1.7f, -0.44f), V(0.18f, 3.4f, 0.22f), stoneMat);
            // Three panels at x 0.56, 1.53 and 2.50, spaced 0.97. Each is a dark recess plate with
            // a smaller stone field set 0.018 in front of it at more negative z, leaving a 0.06
            // dark border on each side: (0.73 - 0.61) / 2.
            for (var i = 0; i < 3; i++)
            {
                var x = 0.56f + i * 0.97f;
                Detail(root, "FixedStoneRecess", V(x, 1.73f, -0.558f), V(0.73f, 2.87f, 0.025f), recessMat);
                Detail(root, "FixedStoneField", V(x, 1.73f, -0.576f), V(0.61f, 2.75f, 0.023f), stoneMat);
            }
        }

        void FinishTelephoneSalon(string key)
        {
            // Only the sleeper_train scene has this salon.
            if (key != "sleeper_train") return;
            foreach (var model in new[] { "CarriageTelephoneBay", "CarriageCorrespondenceDesk", "CarriageTimetableArchive", "ClubChair" })
            {
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            }
            // Each old prop has its LOD groups, renderers and colliders switched off. Siblings of
            // _root named with its _Joinery or _ArchitecturalRelief prefix are deactivated as
            // well. Missing props are skipped.
            foreach (var propName in new[] { "TelephoneBooth_0", "TelephoneBooth_1", "TelephoneBooth_2", "BuyerCallTable", "TimetableArchive" })
            {
                var prop = _root.Find(propName);
                if (prop == null) continue;
                foreach (var lod in prop.GetComponentsInChildren<LODGroup>()) lod.enabled = false;
                HideRenderers(prop);
                foreach (var collider in prop.GetComponentsInChildren<Collider>()) collider.enabled = false;
                foreach (Transform child in _root)
                {
                    if (child.name.StartsWith(propName + "_Joinery", StringComparison.Ordinal) || child.name.StartsWith(propName + "_ArchitecturalRelief", StringComparison.Ordinal))
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }
            HideRenderers(_root.Find("BravaFalseBack"));
            foreach (Transform child in _root)
            {
                if (child.name == "TelephoneShelf" || child.name == "TelephoneShelfBracket") child.gameObject.SetActive(false);
            }
            var labelColor = new Color(0.1f, 0.21f, 0.22f);
            // Three booth bays at x -5.3, -1.8 and 1.7, labelled TELEPHONE 01 to 03 and each lit
            // from above.
            for (var i = 0; i < 3; i++)
            {
                var bay = WorkroomProp("CarriageTelephoneBay", "NachtsternTelephoneBay_" + i, V(-5.3f + i * 3.5f, 0.125f, 60.4f), 180f);
                RecordsLabel(bay, "CallBayNumber", "TELEPHONE 0" + (i + 1), V(0f, 2.845f, 0.243f), 0.83f, 0.15f, 0.52f).color = labelColor;
                SleeperTaskLight(bay, "TelephoneTaskLight", V(0f, 3.041f, 0.48f), 0.65f, 3.2f, 105f);
            }
            WorkroomProp("CarriageCorrespondenceDesk", "NachtsternBuyerWritingDesk", V(-1f, 0.125f, 49.3f), 0f);
            var chair = WorkroomProp("ClubChair", "NachtsternBuyerChair", V(-1f, 0.125f, 51.05f), 180f);
            // The chair's first LOD renderer gives its world bounds. The chair is raised or
            // lowered by the gap between that bottom and the 0.125 floor, e.g. a min.y of 0.08
            // lifts it by 0.045. This assumes the model has an LOD group with at least one
            // renderer.
            var chairBounds = chair.GetComponent<LODGroup>().GetLODs()[0].renderers[0].bounds;
            chair.position = chair.position + V(0f, 0.125f - chairBounds.min.y, 0f);
            var archive = WorkroomProp("CarriageTimetableArchive", "NachtsternTimetableArchive", V(6.1f, 0.125f, 48f), -90f);
            RecordsLabel(archive, "TimetableTitle", "TIMETABLES", V(0f, 2.88f, 0.36f), 0.61f, 0.14f, 0.44f).color = labelColor;
            // A 3 by 3 index grid without row 2 column 1 gives eight labels. Rows become letters
            // and columns numbers, so row 1 column 2 reads "B / 03". Rows sit at heights 1.09,
            // 1.83 and 2.58, and columns at x -0.94, 0 and 0.94.
            for (var row = 0; row < 3; row++)
            {
                for (var col = 0; col < 3; col++)
                {
                    if (row == 2 && col == 1) continue;
                    var text = ((char)('A' + row)).ToString() + " / 0" + (col + 1);
                    var y = row == 0 ? 1.09f : row == 1 ? 1.83f : 2.58f;
                    RecordsLabel(archive, "TimetableIndex_" + row + "_" + col, text, V(-0.94f + col * 0.94f, y, 0.523f), 0.38f, 0.06f, 0.32f).color = labelColor;
                }
            }
        }

        void FinishTombPavilion(string key)
        {
            // Only desert_excavation has the tomb pavilion.
            if (key != "desert_excavation") return;
            foreach (var model in new[] { "CarvedSarcophagus", "ConservationDais" })
            {
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            }
            foreach (var propName in new[] { "RoyalSarcophagus", "SarcophagusLid", "TombDais" })
            {
                RetireProp(propName);
            }
            WorkroomProp("ConservationDais", "TombConservationDais", V(0f, 0.12f, 24f), 0f);
            // The sarcophagus base at y 0.571 sits on the dais placed at 0.12, both centred at (0,
            // 24).
            WorkroomProp("CarvedSarcophagus", "TombCarvedSarcophagus", V(0f, 0.571f, 24f), 0f);
            var construction = SetRoot("TombPavilionConstruction", Vector3.zero, 0f);
            var steelMat = Mat(new Color(0.2f, 0.29f, 0.28f));
            var footMat = Mat(new Color(0.11f, 0.17f, 0.16f));
            var slabMat = Mat(new Color(0.66f, 0.67f, 0.58f));
            var jointMat = Mat(new Color(0.39f, 0.43f, 0.38f));
            // PavilionSlab must exist under _root; a missing slab makes Find return null and the
            // call throws.
            _root.Find("PavilionSlab").GetComponent<Renderer>().sharedMaterial = slabMat;
            foreach (Transform child in _root)
            {
                if (child.name.StartsWith("PavilionFrame")) child.gameObject.SetActive(false);
            }
            // Each side wall gets four columns at z 7, 15, 23 and 31 (8 apart), a foot and capital
            // on each. Three rails 24 long are centred at z 19, spanning 7 to 31. The rails are
            // 0.28 thick at the top height and 0.12 otherwise. Mullions fall midway between
            // columns at 11, 19 and 27.
            foreach (var x in new[] { -13f, DN_X })
            {
                foreach (var z in new[] { 7f, 15f, 23f, 31f })
                {
                    Detail(construction, "SteelColumn", V(x, 2.74f, z), V(0.24f, 5.25f, 0.3f), steelMat);
                    Detail(construction, "ColumnFoot", V(x, 0.22f, z), V(0.45f, 0.2f, 0.51f), footMat);
                    Detail(construction, "ColumnCapital", V(x, 5.22f, z), V(0.38f, 0.26f, 0.45f), steelMat);
                }
                foreach (var y in new[] { 0.3f, 3.65f, 5.37f })
                {
                    Detail(construction, "LongitudinalRail", V(x, y, 19f), V(0.2f, y > 5f ? 0.28f : 0.12f, 24f), steelMat);
                }
                foreach (var z in new[] { 11f, 19f, 27f })
                {
                    Detail(construction, "GlazingMullion", V(x, 2.72f, z), V(0.09f, 5.2f, 0.09f), steelMat);
                }
            }
            // One 26-wide roof beam with a lower flange crosses at each column line.
            foreach (var z in new[] { 7f, 15f, 23f, 31f })
            {
                Detail(construction, "RoofBeam", V(0f, 5.31f, z), V(26f, 0.28f, 0.23f), steelMat);
                Detail(construction, "BeamLowerFlange", V(0f, 5.145f, z), V(26f, 0.05f, 0.34f), steelMat);
            }
            foreach (var x in new[] { -8.7f, -4.35f, 0f, 4.35f, 8.7f })
            {
                Detail(construction, "RoofGlazingBar", V(x, 5.4f, 19f), V(0.09f, 0.13f, 24f), steelMat);
            }
            // Both end walls get mullions and a transom. The north end (z 31) gets a full sill,
            // while the south end (z 7) gets two sills centred at plus and minus 7.78 with length
            // 10.44. Their inner edges sit at 7.78 - 5.22 = 2.56, just beside the entry jambs at
            // 2.55, leaving the doorway open.
            foreach (var z in new[] { 7f, 31f })
            {
                foreach (var x in new[] { -8.7f, -4.35f, 4.35f, 8.7f })
                {
                    Detail(construction, "EndGlazingMullion", V(x, 2.72f, z), V(0.09f, 5.2f, 0.1f), steelMat);
                }
                Detail(construction, "EndTransom", V(0f, 3.89f, z), V(26f, 0.14f, 0.18f), steelMat);
                if (z > 30f)
                {
                    Detail(construction, "EndSill", V(0f, 0.3f, z), V(26f, 0.12f, 0.18f), steelMat);
                }
                else
                {
                    foreach (var x in new[] { -7.78f, 7.78f })
                    {
                        Detail(construction, "EntrySideSill", V(x, 0.3f, z), V(10.44f, 0.12f, 0.18f), steelMat);
                    }
                }
            }
            foreach (var x in new[] { -2.55f, 2.55f })
            {
                Detail(construction, "EntryJamb", V(x, 1.98f, 7f), V(0.2f, 3.72f, 0.22f), steelMat);
            }
            Detail(construction, "NorthCentreMullion", V(0f, 2.72f, 31f), V(0.14f, 5.2f, 0.16f), steelMat);
            // The floor joints form a grid on the slab: five lines along z at the glazing bar
            // positions, and five across x at 4 spacing from 11 to 27.
            foreach (var x in new[] { -8.7f, -4.35f, 0f, 4.35f, 8.7f })
            {
                Detail(construction, "FloorJoint", V(x, 0.123f, 19f), V(0.018f, 0.004f, 23.8f), jointMat);
            }
            foreach (var z in new[] { 11f, 15f, 19f, 23f, 27f })
            {
                Detail(construction, "FloorJoint", V(0f, 0.123f, z), V(25.8f, 0.004f, 0.018f), jointMat);
            }
            // The dust lock is an 8-wide frame in front of the entry, from z 2 to 7. It has posts
            // at x plus and minus 4, side rails at two heights, a narrower entry opening at plus
            // and minus 2.04, and roof bars at z 2, LD_H and 7.
            foreach (var x in new[] { -4f, 4f })
            {
                foreach (var z in new[] { 2f, 7f })
                {
                    Detail(construction, "DustlockPost", V(x, 2.25f, z), V(0.16f, 4.24f, 0.18f), steelMat);
                }
                foreach (var y in new[] { 0.28f, 4.4f })
                {
                    Detail(construction, "DustlockSideRail", V(x, y, LD_H), V(0.16f, 0.16f, 5f), steelMat);
                }
            }
            foreach (var x in new[] { -2.04f, 2.04f })
            {
                Detail(construction, "DustlockEntryJamb", V(x, 1.83f, 2f), V(0.12f, 3.4f, 0.18f), steelMat);
            }
            foreach (var y in new[] { 3.57f, 4.4f })
            {
                Detail(construction, "DustlockEntryTransom", V(0f, y, 2f), V(8f, 0.16f, 0.18f), steelMat);
            }
            foreach (var z in new[] { 2f, LD_H, 7f })
            {
                Detail(construction, "DustlockRoofBar", V(0f, 4.4f, z), V(8f, 0.14f, 0.14f), steelMat);
            }
            // Two lamp fittings flank the sarcophagus at x plus and minus 3.8 over z 24. Each
            // hangs from two rods 1.2 either side of its centre.
            foreach (var lampPos in new[] { V(-3.8f, 4.96f, 24f), V(3.8f, 4.96f, 24f) })
            {
                foreach (var z in new[] { lampPos.z - 1.2f, lampPos.z + 1.2f })
                {
                    Detail(construction, "ConservationLightSuspension", V(lampPos.x, 5.18f, z), V(0.03f, 0.35f, 0.03f), steelMat);
                }
                Detail(construction, "ConservationLightHousing", lampPos, V(0.32f, 0.13f, 3.2f), steelMat);
                Detail(construction, "ConservationLightDiffuser", lampPos + V(0f, -0.077f, 0f), V(0.24f, 0.024f, 3.04f), Glow(new Color(0.76f, 0.82f, 0.75f)));
                // PtLight's object carries a renderer, which is hidden; its light is then turned
                // into a downward spot aimed at the sarcophagus.
                var light = PtLight("TombConservationLight", lampPos + V(0f, -0.12f, 0f), 0.025f, new Color(0.95f, 1f, 0.92f), 1.7f, 7f).GetComponent<Light>();
                light.GetComponent<Renderer>().enabled = false;
                light.type = LightType.Spot;
                light.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                light.spotAngle = 110f;
                light.innerSpotAngle = 80f;
                light.shadows = LightShadows.None;
            }
        }

        void FinishTombService(string key)
        {
            // Only desert_excavation has the tomb service area.
            if (key != "desert_excavation") return;
            foreach (var model in new[] { "AtmosphereMonitor", "OxygenSamplingProbe", "GasBypassCabinet", "CalibrationCapCabinet" })
            {
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            }
            // Unlike the salon pass, only the renderer and collider on each prop's own object are
            // switched off; child objects keep theirs.
            foreach (var propName in new[] { "OxygenDisplay", "OxygenProbe", "BypassConsole", "BypassWheel", "CalibrationCapRack", "LoggerGrate" })
            {
                var prop = _root.Find(propName);
                if (prop == null) continue;
                var renderer = prop.GetComponent<Renderer>();
                if (renderer != null) renderer.enabled = false;
                var collider = prop.GetComponent<Collider>();
                if (collider != null) collider.enabled = false;
            }
            WorkroomProp("AtmosphereMonitor", "TombAtmosphereMonitor", V(10.8f, 1f, 30.65f), 180f);
            WorkroomProp("OxygenSamplingProbe", "TombOxygenProbe", V(8f, 1f, 30.7f), 180f);
            WorkroomProp("GasBypassCabinet", "TombGasBypassCabinet", V(10f, 0.14f, 35.8f), 180f);
            WorkroomProp("CalibrationCapCabinet", "TombCalibrationStorage", V(DN_X, 0.14f, 35.8f), 180f);
            var fittings = SetRoot("TombServiceFittings", Vector3.zero, 0f);
            var steelMat = Mat(new Color(0.2f, 0.29f, 0.28f));
            var grateMat = Mat(new Color(0.45f, 0.51f, 0.49f));
            var conduitMat = Mat(new Color(0.1f, 0.15f, 0.14f));
            var footMat = Mat(new Color(0.54f, 0.57f, 0.49f));
            // The supports at x 7.65 and 12.1 carry two rails centred at their midpoint, (7.65 +
            // 12.1) / 2 = 9.875.
            foreach (var x in new[] { 7.65f, 12.1f })
            {
                Detail(fittings, "InstrumentSupport", V(x, 1.5f, 30.83f), V(0.07f, 2.74f, 0.09f), steelMat);
                Detail(fittings, "InstrumentFoot", V(x, 0.18f, 30.83f), V(0.23f, 0.1f, 0.25f), steelMat);
            }
            foreach (var y in new[] { 0.9f, 2.51f })
            {
                Detail(fittings, "InstrumentRail", V(9.875f, y, 30.84f), V(4.52f, 0.075f, 0.075f), steelMat);
            }
            foreach (var x in new[] { 10.03f, 11.57f })
            {
                Detail(fittings, "MonitorConduit", V(x, 0.615f, 30.66f), V(0.035f, 0.8f, 0.035f), conduitMat);
                Detail(fittings, "ConduitShoe", V(x, 0.28f, 30.75f), V(0.11f, 0.1f, 0.16f), steelMat);
            }
            // The sampling lead runs in from the probe, drops, then runs along. The lower run
            // spans x 7.55 to 10.03, hence its centre 8.79 and length 2.48, ending at a terminal
            // on the conduit line at x 10.03.
            Detail(fittings, "SamplingLeadEntry", V(7.67f, 2.29f, 30.7f), V(0.24f, 0.026f, 0.026f), conduitMat);
            Detail(fittings, "SamplingLeadDrop", V(7.55f, 1.505f, 30.7f), V(0.026f, 1.57f, 0.026f), conduitMat);
            Detail(fittings, "SamplingLeadLower", V(8.79f, 0.72f, 30.7f), V(2.48f, 0.026f, 0.026f), conduitMat);
            Detail(fittings, "SamplingLeadTerminal", V(10.03f, 0.72f, 30.68f), V(0.026f, 0.026f, 0.075f), conduitMat);
            Detail(fittings, "LoggerWell", V(7f, 0.17f, 36.2f), V(3f, 0.18f, 0.35f), conduitMat);
            foreach (var z in new[] { 36.025f, 36.375f })
            {
                Detail(fittings, "LoggerRim", V(7f, 0.3f, z), V(3.05f, 0.055f, 0.045f), grateMat);
            }
            // Nineteen crossbars at 0.158 spacing run from x 5.58 to 5.58 + 18 * 0.158 = 8.424,
            // between the end bars at 5.46 and 8.54.
            for (var i = 0; i < 19; i++)
            {
                Detail(fittings, "LoggerCrossbar", V(5.58f + i * 0.158f, 0.3f, 36.2f), V(0.065f, 0.045f, 0.32f), grateMat);
            }
            foreach (var x in new[] { 5.46f, 8.54f })
            {
                Detail(fittings, "LoggerEnd", V(x, 0.3f, 36.2f), V(0.045f, 0.055f, 0.39f), grateMat);
            }
            var hazardLight = _root.Find("ServiceHazardEast");
            // The hazard light is dimmed only if present, and it must then carry a Light.
            if (hazardLight != null) hazardLight.GetComponent<Light>().intensity = 0.38f;
            Detail(fittings, "BeaconBracketRiser", V(10f, 3.38f, 35.4f), V(0.045f, 0.3f, 0.045f), steelMat);
            Detail(fittings, "BeaconBracketArm", V(10f, 3.5f, 34.7f), V(0.045f, 0.045f, 1.4f), steelMat);
            Detail(fittings, "BeaconBase", V(10f, 3.375f, 34f), V(0.28f, 0.075f, 0.28f), steelMat);
            Detail(fittings, "BeaconCap", V(10f, 3.625f, 34f), V(0.28f, 0.045f, 0.28f), steelMat);
            foreach (var x in new[] { 9.89f, 10.11f })
            {
                Detail(fittings, "BeaconGuard", V(x, 3.5f, 34f), V(0.025f, 0.22f, 0.025f), steelMat);
            }
            // The light rail is centred at 11.425, midway between the posts at 8.65 and 14.2, and
            // is 0.1 longer than their 5.55 span.
            foreach (var x in new[] { 8.65f, 14.2f })
            {
                Detail(fittings, "ServiceLightPost", V(x, 1.7f, 36f), V(0.085f, 3.12f, 0.085f), steelMat);
                Detail(fittings, "ServicePostFoot", V(x, 0.17f, 36f), V(0.28f, 0.1f, 0.3f), footMat);
            }
            Detail(fittings, "ServiceLightRail", V(11.425f, 3.26f, 36f), V(5.65f, 0.1f, 0.1f), steelMat);
            foreach (var x in new[] { 10f, DN_X })
            {
                Detail(fittings, "ServiceLightArm", V(x, 3.23f, 35.69f), V(0.055f, 0.055f, 0.64f), steelMat);
                Detail(fittings, "ServiceLightHousing", V(x, 3.2f, 35.4f), V(1.7f, 0.11f, 0.25f), steelMat);
                Detail(fittings, "ServiceLightDiffuser", V(x, 3.135f, 35.4f), V(1.58f, 0.025f, 0.17f), Glow(new Color(0.75f, 0.81f, 0.75f)));
                // As with the conservation lamps, the helper's renderer is hidden and the light is
                // converted to a spot. Here it is aimed down at height 1.3 toward z LD_BOW instead
                // of straight down.
                var light = PtLight("TombServiceTaskLight", V(x, 3.08f, 35.38f), 0.02f, new Color(0.92f, 1f, 0.94f), 0.38f, 4f).GetComponent<Light>();
                light.GetComponent<Renderer>().enabled = false;
                light.type = LightType.Spot;
                light.transform.LookAt(V(x, 1.3f, LD_BOW));
                light.spotAngle = 105f;
                light.innerSpotAngle = 65f;
                light.shadows = LightShadows.None;
            }
        }
    }
}
