/*
 * Builds the scene's characters out of primitive shapes: the NPCs, the player with its following
 * camera, and the parts that make up each avatar. NPC and SpawnPlayer create GameObjects under
 * _root and give them colliders. They then pass the body to BuildCartoonCharacter or
 * BuildDetailedCharacter, which get a PlayerCharacterProfile by deriving it or loading it, hand it
 * to CharacterAvatarBuilder, and attach ProceduralCharacterMotion. The player object is kept in
 * _playerCharacter so that RefreshPlayerAppearance can later remove its "Visual" child and motion
 * component and rebuild them from the saved profile. The other builders make faces, hair, limbs
 * and accessories as named child primitives through CharacterPart, Mat and V, and hang the limbs
 * from pivots.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;
using MurderMystery.Player;
using MurderMystery.NPC;
using MurderMystery.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Places one NPC. It snaps the given position to the ground below, adds a capsule, builds
        /// a look seeded by id, adds a floating name label, and attaches the controller and
        /// wandering components.
        /// </summary>
        void NPC(string name, string role, int id, Vector3 pos, Color color)
        {
            var g = new GameObject();
            g.name = "NPC_" + name;
            g.transform.SetParent(_root);

            // The ray starts 0.5 above pos and travels 1.5 down, so it only finds ground between
            // 0.5 above and 1.0 below the given point; with no hit the original y is kept. Mask -1
            // tests every layer, and triggers are ignored so trigger volumes cannot lift the NPC.
            if (Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 1.5f, -1, QueryTriggerInteraction.Ignore))
                pos.y = hit.point.y;

            // The root is raised by 1 because the 2-tall capsule is centred on the object's
            // origin, so its bottom then rests on the ground point.
            g.transform.position = pos + Vector3.up;

            var capsule = g.AddComponent<CapsuleCollider>();
            capsule.height = 2f;
            capsule.radius = 0.5f;
            capsule.center = Vector3.zero;

            // The id doubles as the style seed, so NPCs with the same id look the same; false
            // allows an accessory.
            BuildCartoonCharacter(g, color, id, false);
            var label = new GameObject("NP_" + name);
            label.transform.SetParent(g.transform);
            // The label sits 1.3 above the centre, which is 0.3 above the top of the capsule, and
            // is parented to the NPC so it moves with it.
            label.transform.localPosition = V(0, 1.3f, 0);
            var tp = label.AddComponent<TextMeshPro>();
            tp.text = name;
            tp.fontSize = 1.45f;
            tp.alignment = TextAlignmentOptions.Center;
            tp.rectTransform.sizeDelta = new Vector2(4f, 0.6f);
            label.AddComponent<BillboardText>();

            // The controller gets the palette colour nearest the requested one. This is the same
            // index BuildCartoonCharacter uses for OutfitIndex, so the stored colour matches the
            // rendered outfit and not the raw input colour.
            Color outfit = PlayerCharacterProfile.GetOutfitColor(ClosestOutfitIndex(color));
            g.AddComponent<NPCController>().Configure(id, name, role, outfit);
            g.AddComponent<NpcRoomWander>().Configure(_activeEnvironmentKey, id);
        }

        /// <summary>
        /// Creates the player at _playerSpawn with a CharacterController, an avatar built from the
        /// saved profile, control components, and a main camera that targets it.
        /// </summary>
        void SpawnPlayer()
        {
            var g = new GameObject("Player");
            g.name = "Player";
            // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts that respect layers
            // skip the player's own collider.
            g.layer = 2;
            g.transform.SetParent(_root);
            // The same lift of 1 as for NPCs, because the 2-tall controller is centred on the
            // origin.
            g.transform.position = _playerSpawn + Vector3.up;
            var cc = g.AddComponent<CharacterController>();
            cc.height = 2f;
            cc.radius = 0.4f;
            cc.center = Vector3.zero;
            // Slopes up to 50 degrees can be walked, and ledges up to 0.45 units high are stepped
            // onto automatically.
            cc.slopeLimit = 50f;
            cc.stepOffset = 0.45f;

            var profile = PlayerCharacterProfile.Load();
            // Passing true makes BuildDetailedCharacter lower the visual by the controller's skin
            // width.
            BuildDetailedCharacter(g, profile, true);

            // RefreshPlayerAppearance depends on this field and does nothing until SpawnPlayer has
            // run.
            _playerCharacter = g;
            g.AddComponent<PlayerController>();
            g.AddComponent<MurderMystery.Player.PlayerInteraction>();
            g.AddComponent<ExplorationWayfinding>().Configure(_activeEnvironmentKey);

            var camGo = new GameObject("MainCamera");
            // The "MainCamera" tag is what lets Camera.main find this camera.
            camGo.tag = "MainCamera";
            camGo.transform.SetParent(_root);
            var cam = camGo.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.Skybox;
            cam.nearClipPlane = 0.1f;
            cam.farClipPlane = 900f;
            cam.fieldOfView = 52f;
            camGo.AddComponent<AudioListener>();
            // The camera is a child of _root rather than of the player, so the player's transform
            // does not carry it along; ThirdPersonCamera follows the player through its target
            // field.
            camGo.AddComponent<ThirdPersonCamera>().target = g.transform;
        }

        /// <summary>
        /// Rebuilds the player's look after the saved profile changes, reusing the same GameObject,
        /// controller and gameplay components.
        /// </summary>
        public void RefreshPlayerAppearance()
        {
            if (_playerCharacter == null) return;
            var old = _playerCharacter.GetComponent<ProceduralCharacterMotion>();
            // Destroy only takes effect at the end of the frame. Disabling first stops the old
            // motion component from running alongside the new one added below for the rest of this
            // frame.
            if (old != null) { old.enabled = false; Destroy(old); }
            var visual = _playerCharacter.transform.Find("Visual");
            // For the same reason the old visual is deactivated at once, so it does not render
            // beside the new one for a frame.
            if (visual != null) { visual.gameObject.SetActive(false); Destroy(visual.gameObject); }
            var profile = PlayerCharacterProfile.Load();
            // No second contact shadow is added here, because BuildDetailedCharacter checks for an
            // existing one.
            BuildDetailedCharacter(_playerCharacter, profile, true);
        }

        /// <summary>
        /// Turns an integer seed into a fixed profile, so the same style value always gives the
        /// same appearance, and builds it through the detailed path.
        /// </summary>
        void BuildCartoonCharacter(GameObject character, Color outfit, int style, bool isPlayer)
        {
            // Mathf.Abs keeps negative seeds in range before each modulo.
            int safeStyle = Mathf.Abs(style) % 6;
            // Worked example with style 7 for an NPC: hair style 1, hair colour 1, skin (7*3+1)%6
            // = 4, body 7%4 = 3, face 1, trousers 1, accessory 1, jacket 1. A player always gets
            // accessory 0.
            var profile = new PlayerCharacterProfile
            {
                HairStyleIndex = safeStyle,
                HairColorIndex = safeStyle % 6,
                SkinToneIndex = Mathf.Abs(style * 3 + 1) % 6,
                BodyTypeIndex = Mathf.Abs(style) % 4,
                FaceIndex = Mathf.Abs(style) % 6,
                OutfitIndex = ClosestOutfitIndex(outfit),
                TrouserIndex = Mathf.Abs(style) % 6,
                AccessoryIndex = isPlayer ? 0 : Mathf.Abs(style) % 6,
                JacketStyleIndex = Mathf.Abs(style) % 6
            };
            BuildDetailedCharacter(character, profile, isPlayer);
        }

        /// <summary>
        /// CharacterAvatarBuilder creates the body on the character's layer and returns the visual
        /// root and the four limb transforms. These go to ProceduralCharacterMotion, which is added
        /// on every call.
        /// </summary>
        void BuildDetailedCharacter(GameObject character, PlayerCharacterProfile profile, bool isPlayer)
        {
            var rig = CharacterAvatarBuilder.Build(character.transform, profile, character.layer, isPlayer, false);
            // A CharacterController floats its capsule by skinWidth above surfaces, so the
            // player's visual is lowered by that amount to keep the feet on the floor. NPCs use a
            // plain capsule and are not shifted.
            if (isPlayer && character.TryGetComponent(out CharacterController controller))
                rig.Visual.localPosition -= Vector3.up * controller.skinWidth;
            var motion = character.AddComponent<ProceduralCharacterMotion>();
            // The last argument combines two profile indices; for example, hair 2 and face 3 give
            // 2 + 3*7 = 23.
            motion.Configure(rig.Visual, rig.LeftArm, rig.RightArm, rig.LeftLeg, rig.RightLeg, true, profile.HairStyleIndex + profile.FaceIndex * 7);
            // This check keeps repeated rebuilds, such as RefreshPlayerAppearance, from stacking
            // contact shadows on one character.
            if (character.GetComponent<CharacterContactShadow>() == null) character.AddComponent<CharacterContactShadow>();
        }

        /// <summary>
        /// Builds an avatar directly from primitives under a new "Visual" child instead of through
        /// CharacterAvatarBuilder, then adds motion driven by the limb pivots it creates.
        /// </summary>
        void BuildLegacyDetailedCharacter(GameObject character, PlayerCharacterProfile profile, bool isPlayer)
        {
            // A null profile becomes a default one, and Validate runs before any colour or index
            // is read.
            if (profile == null) profile = new PlayerCharacterProfile();
            profile.Validate();
            var v = new GameObject("Visual").transform;
            v.SetParent(character.transform, false);
            v.gameObject.layer = character.layer;
            var skin = profile.SkinColor;
            var hair = profile.HairColor;
            var outfit = profile.OutfitColor;
            var trouser = profile.TrouserColor;
            var shirt = new Color(0.91f, 0.89f, 0.82f);
            var jacketShadow = Color.Lerp(outfit, Color.black, 0.28f);
            var trouserShadow = Color.Lerp(trouser, Color.black, 0.22f);
            var boot = new Color(0.045f, 0.038f, 0.034f);
            var sole = new Color(0.018f, 0.018f, 0.021f);
            var faceDark = new Color(0.045f, 0.034f, 0.032f);
            var gold = new Color(0.9f, 0.66f, 0.18f);
            // Body type sets the torso width: 0 gives 0.62, 2 gives 0.84, 3 gives 0.66, and any
            // other value gives 0.72. Type 3 also gets a taller jacket and a higher head.
            float bodyWidth = profile.BodyTypeIndex == 0 ? 0.62f : profile.BodyTypeIndex == 2 ? 0.84f : profile.BodyTypeIndex == 3 ? 0.66f : 0.72f;
            float jacketHeight = profile.BodyTypeIndex == 3 ? 0.76f : 0.69f;
            // Arm pivots sit 0.105 outside the half-width of the torso; for example, width 0.72
            // gives a shoulder x of 0.465.
            float shoulderX = bodyWidth * 0.5f + 0.105f;
            float headY = profile.BodyTypeIndex == 3 ? 0.73f : 0.68f;
            // Positive z is the front of the body: shirt, lapels, tie and buttons sit at z of
            // about 0.2 to 0.26, just in front of the 0.42-deep jacket.
            CharacterPart(v, "HipBlock", PrimitiveType.Cube, V(0, -0.29f, 0), V(bodyWidth * 0.88f, 0.16f, 0.36f), Mat(trouserShadow));
            CharacterPart(v, "ShirtFront", PrimitiveType.Cube, V(0, 0.1f, 0.205f), V(bodyWidth * 0.46f, jacketHeight * 0.84f, 0.045f), Mat(shirt));
            CharacterPart(v, "JacketTorso", PrimitiveType.Cube, V(0, 0.03f, 0), V(bodyWidth, jacketHeight, 0.42f), Mat(outfit));
            CharacterPart(v, "Waistcoat", PrimitiveType.Cube, V(0, -0.02f, 0.225f), V(bodyWidth * 0.31f, jacketHeight * 0.48f, 0.038f), Mat(jacketShadow));
            CharacterPart(v, "Lapel_L", PrimitiveType.Cube, V(-bodyWidth * 0.16f, 0.19f, 0.238f), V(bodyWidth * 0.31f, 0.1f, 0.035f), Mat(jacketShadow), V(0, 0, STERN_Z));
            CharacterPart(v, "Lapel_R", PrimitiveType.Cube, V(bodyWidth * 0.16f, 0.19f, 0.238f), V(bodyWidth * 0.31f, 0.1f, 0.035f), Mat(jacketShadow), V(0, 0, 48f));
            CharacterPart(v, "Collar_L", PrimitiveType.Cube, V(-0.095f, 0.34f, 0.243f), V(0.16f, 0.075f, 0.03f), Mat(shirt), V(0, 0, -34f));
            CharacterPart(v, "Collar_R", PrimitiveType.Cube, V(0.095f, 0.34f, 0.243f), V(0.16f, 0.075f, 0.03f), Mat(shirt), V(0, 0, 34f));
            CharacterPart(v, "Tie", PrimitiveType.Cube, V(0, 0.2f, 0.257f), V(0.075f, 0.25f, 0.025f), Mat(isPlayer ? gold : jacketShadow));
            CharacterPart(v, "Belt", PrimitiveType.Cube, V(0, -0.29f, 0.015f), V(bodyWidth * 0.91f, 0.075f, 0.43f), Mat(boot));
            CharacterPart(v, "BeltBuckle", PrimitiveType.Cube, V(0, -0.29f, 0.235f), V(0.105f, 0.085f, 0.025f), Mat(gold));
            // Three buttons step down by 0.13, at y 0.11, -0.02 and -0.15.
            for (int b = 0; b < 3; b++) CharacterPart(v, $"JacketButton_{b}", PrimitiveType.Sphere, V(0.075f, 0.11f - b * 0.13f, 0.252f), Vector3.one * 0.055f, Mat(gold));
            CharacterPart(v, "Neck", PrimitiveType.Cylinder, V(0, 0.43f, 0), V(0.15f, 0.13f, 0.15f), Mat(skin));
            CharacterPart(v, "Ear_L", PrimitiveType.Sphere, V(-0.34f, headY, 0), V(0.12f, 0.17f, 0.105f), Mat(skin));
            CharacterPart(v, "Ear_R", PrimitiveType.Sphere, V(0.34f, headY, 0), V(0.12f, 0.17f, 0.105f), Mat(skin));
            CharacterPart(v, "Head", PrimitiveType.Sphere, V(0, headY, 0), V(0.64f, 0.68f, 0.6f), Mat(skin));
            CharacterPart(v, "Jaw", PrimitiveType.Sphere, V(0, headY - 0.15f, 0.03f), V(0.52f, 0.36f, 0.54f), Mat(skin));
            BuildDetailedFace(v, profile.FaceIndex, headY, skin, hair, faceDark);
            BuildDetailedHair(v, profile.HairStyleIndex, headY, hair);
            // Arms and legs are built under pivot transforms placed at the shoulders and hips, so
            // turning a pivot swings the whole limb. The pivots are what get passed to the motion
            // component.
            var leftArm = CharacterPivot(v, "ArmPivot_L", V(-shoulderX, 0.29f, 0)); var rightArm = CharacterPivot(v, "ArmPivot_R", V(shoulderX, 0.29f, 0));
            BuildDetailedArm(leftArm, skin, outfit, jacketShadow, shirt, -1f); BuildDetailedArm(rightArm, skin, outfit, jacketShadow, shirt, 1f);
            // Body type 2, the widest torso, also gets wider hips, with legs at plus or minus 0.22
            // instead of 0.19.
            float hipX = profile.BodyTypeIndex == 2 ? 0.22f : 0.19f; var leftLeg = CharacterPivot(v, "LegPivot_L", V(-hipX, -0.31f, 0)); var rightLeg = CharacterPivot(v, "LegPivot_R", V(hipX, -0.31f, 0));
            BuildDetailedLeg(leftLeg, trouser, trouserShadow, boot, sole, -1f); BuildDetailedLeg(rightLeg, trouser, trouserShadow, boot, sole, 1f);
            BuildCharacterAccessory(v, profile.AccessoryIndex, headY, hair, skin, gold);
            // Only the player gets the badge and back collar, matching the gold tie chosen above.
            if (isPlayer)
            {
                CharacterPart(v, "InvestigatorBadge", PrimitiveType.Cylinder, V(-bodyWidth * 0.28f, 0.13f, 0.255f), V(0.075f, 0.018f, 0.075f), Mat(gold), V(90f, 0, 0));
                CharacterPart(v, "BackCollar", PrimitiveType.Cube, V(0, 0.32f, -0.235f), V(bodyWidth * 0.56f, 0.08f, 0.035f), Mat(gold));
            }
            var motion = character.AddComponent<ProceduralCharacterMotion>();
            // Unlike BuildDetailedCharacter, this path passes isPlayer through to the motion
            // component.
            motion.Configure(v, leftArm, rightArm, leftLeg, rightLeg, isPlayer, profile.HairStyleIndex + profile.FaceIndex * 7);
        }

        /// <summary>
        /// faceIndex picks the iris colour, the eye height, the brow tilt and the mouth shape.
        /// Indices above 3 share the default iris, and every index other than 1, 2 and 3 shares the
        /// default brow tilt.
        /// </summary>
        void BuildDetailedFace(Transform visual, int faceIndex, float headY, Color skin, Color hair, Color faceDark)
        {
            Color iris = faceIndex switch { 0 => new Color(0.18f, 0.40f, 0.47f), 1 => new Color(0.19f, 0.33f, 0.18f), 2 => new Color(0.42f, 0.25f, 0.11f), 3 => new Color(0.16f, 0.22f, 0.42f), _ => new Color(0.28f, 0.16f, 0.08f) };
            // Face 3 sets its eyes 0.01 higher than the others.
            float eyeY = faceIndex == 3 ? headY + 0.055f : headY + 0.045f; float browCant = faceIndex switch { 1 => SS_X, 2 => -7f, 3 => 17f, _ => 2f };
            // side takes only the values -1 and 1. Multiplying by it mirrors the x position and
            // the brow rotation, so both brows tilt symmetrically.
            for (int side = -1; side <= 1; side += 2)
            {
                float x = side * 0.135f; string s = side < 0 ? "L" : "R";
                CharacterPart(visual, "EyeWhite_" + s, PrimitiveType.Sphere, V(x, eyeY, 0.292f), V(0.115f, 0.085f, 0.035f), Mat(new Color(0.96f, 0.95f, 0.9f)));
                CharacterPart(visual, "Iris_" + s, PrimitiveType.Sphere, V(x, eyeY, 0.323f), V(0.055f, 0.06f, 0.025f), Mat(iris));
                CharacterPart(visual, "Pupil_" + s, PrimitiveType.Sphere, V(x, eyeY, 0.34f), V(0.025f, 0.029f, 0.015f), Mat(faceDark));
                // Both glints shift toward negative x and upward, so the highlights on the two
                // eyes point the same way instead of mirroring.
                CharacterPart(visual, "EyeGlint_" + s, PrimitiveType.Sphere, V(x - 0.012f, eyeY + 0.018f, 0.351f), Vector3.one * 0.012f, Mat(Color.white));
                CharacterPart(visual, "Brow_" + s, PrimitiveType.Cube, V(x, eyeY + 0.115f, 0.306f), V(0.17f, 0.035f, 0.025f), Mat(hair), V(0, 0, side * browCant));
            }
            CharacterPart(visual, "NoseBridge", PrimitiveType.Sphere, V(0, headY - 0.035f, 0.322f), V(0.075f, 0.12f, 0.065f), Mat(Color.Lerp(skin, Color.black, 0.07f)));
            CharacterPart(visual, "NoseTip", PrimitiveType.Sphere, V(0, headY - 0.075f, 0.35f), V(0.09f, 0.065f, 0.055f), Mat(skin));
            // Face 2 gets a wider mouth and a white smile highlight, face 1 a thinner mouth, and
            // face 3 a mouth tilted by -7 degrees.
            float mouthWidth = faceIndex == 2 ? 0.19f : 0.145f; float mouthCant = faceIndex == 3 ? -7f : 0f;
            CharacterPart(visual, "Mouth", PrimitiveType.Cube, V(0, headY - 0.205f, 0.315f), V(mouthWidth, faceIndex == 1 ? 0.018f : 0.026f, 0.018f), Mat(new Color(0.34f, 0.065f, 0.065f)), V(0, 0, mouthCant));
            if (faceIndex == 2) CharacterPart(visual, "SmileHighlight", PrimitiveType.Cube, V(0, headY - 0.194f, 0.326f), V(0.11f, 0.012f, 0.012f), Mat(Color.white));
        }

        /// <summary>
        /// Every style gets the hair cap, and style 1 gets a flatter one. Styles 0 to 5 then add
        /// their own pieces, and any other value leaves only the cap.
        /// </summary>
        void BuildDetailedHair(Transform visual, int style, float headY, Color hair)
        {
            CharacterPart(visual, "HairCap", PrimitiveType.Sphere, V(0, headY + 0.20f, -0.015f), V(0.67f, style == 1 ? 0.28f : 0.36f, 0.61f), Mat(hair));
            switch (style)
            {
                case 0:
                    CharacterPart(visual, "SideSweep", PrimitiveType.Sphere, V(-0.13f, headY + 0.19f, 0.255f), V(0.39f, 0.15f, 0.13f), Mat(hair), V(0, 0, -12));
                    break;
                case 1:
                    // Five locks are placed, at i from -2 to 2, 0.105 apart. Each one drops 0.012
                    // per step from the centre, so the outer pair sits 0.024 lower.
                    for (int i = -2; i <= 2; i++) CharacterPart(visual, "CropLock_" + i, PrimitiveType.Sphere, V(i * 0.105f, headY + 0.27f + Mathf.Abs(i) * -0.012f, 0.12f), V(0.15f, 0.12f, 0.15f), Mat(hair));
                    break;
                case 2:
                    CharacterPart(visual, "HairBack", PrimitiveType.Sphere, V(0, headY + 0.02f, -0.24f), V(0.52f, 0.50f, 0.2f), Mat(hair));
                    CharacterPart(visual, "HairBun", PrimitiveType.Sphere, V(0, headY + 0.36f, -0.25f), Vector3.one * 0.29f, Mat(hair));
                    break;
                case 3:
                    for (int i = -2; i <= 2; i++) CharacterPart(visual, "SlickLine_" + i, PrimitiveType.Cube, V(i * 0.105f, headY + 0.25f, 0.18f), V(0.055f, 0.2f, 0.035f), Mat(Color.Lerp(hair, Color.white, 0.08f)), V(-18f, 0, 0));
                    break;
                case 4:
                    // The angle steps by pi/6 over seven pieces, from 0 to pi, tracing a
                    // half-ellipse over the head from one side to the other. The two end pieces at
                    // i = 0 and 6 sit back at z 0.03, and the rest sit forward at 0.18.
                    for (int i = 0; i < 7; i++) { float a = i * Mathf.PI / 6f; CharacterPart(visual, "Wave_" + i, PrimitiveType.Sphere, V(Mathf.Cos(a) * 0.29f, headY + 0.13f + Mathf.Sin(a) * 0.2f, i == 0 || i == 6 ? 0.03f : 0.18f), V(0.19f, 0.16f, 0.13f), Mat(hair)); }
                    break;
                case 5:
                    CharacterPart(visual, "PonyTie", PrimitiveType.Cylinder, V(0, headY + 0.18f, -0.31f), V(0.09f, 0.055f, 0.09f), Mat(new Color(0.72f, 0.5f, 0.14f)));
                    CharacterPart(visual, "Ponytail", PrimitiveType.Sphere, V(0, headY - 0.02f, -0.34f), V(0.28f, 0.52f, 0.25f), Mat(hair), V(12f, 0, 0));
                    break;
            }
        }

        /// <summary>
        /// Arm parts run down the negative y axis from the shoulder pivot to the hand at -0.82.
        /// side only mirrors the thumb's offset and tilt.
        /// </summary>
        void BuildDetailedArm(Transform pivot, Color skin, Color jacket, Color jacketShadow, Color shirt, float side)
        {
            CharacterPart(pivot, "Shoulder", PrimitiveType.Sphere, V(0, -0.04f, 0), V(0.25f, 0.25f, 0.25f), Mat(jacket));
            CharacterPart(pivot, "UpperSleeve", PrimitiveType.Cylinder, V(0, -0.25f, 0), V(0.19f, 0.23f, 0.19f), Mat(jacket));
            CharacterPart(pivot, "Elbow", PrimitiveType.Sphere, V(0, -0.47f, 0), Vector3.one * 0.19f, Mat(jacketShadow));
            CharacterPart(pivot, "LowerSleeve", PrimitiveType.Cylinder, V(0, -0.58f, 0), V(0.16f, 0.17f, 0.16f), Mat(jacket));
            CharacterPart(pivot, "Cuff", PrimitiveType.Cylinder, V(0, -0.73f, 0), V(0.18f, 0.045f, 0.18f), Mat(shirt));
            CharacterPart(pivot, "Hand", PrimitiveType.Sphere, V(0, -0.82f, 0.015f), V(0.19f, 0.22f, 0.16f), Mat(skin));
            CharacterPart(pivot, "Thumb", PrimitiveType.Sphere, V(side * 0.085f, -0.81f, 0.035f), V(0.07f, 0.11f, 0.07f), Mat(skin), V(0, 0, side * 20f));
        }

        /// <summary>
        /// Leg parts run down from the hip pivot, ending with the sole at -0.79. Shoe, sole and
        /// lace are pushed forward in z so the foot points to the front.
        /// </summary>
        void BuildDetailedLeg(Transform pivot, Color trousers, Color trouserShadow, Color shoe, Color sole, float side)
        {
            CharacterPart(pivot, "Thigh", PrimitiveType.Cylinder, V(0, -0.20f, 0), V(0.22f, 0.23f, 0.22f), Mat(trousers));
            CharacterPart(pivot, "Knee", PrimitiveType.Sphere, V(0, -0.41f, 0), Vector3.one * 0.205f, Mat(trouserShadow));
            CharacterPart(pivot, "Shin", PrimitiveType.Cylinder, V(0, -0.53f, 0), V(0.185f, 0.17f, 0.185f), Mat(trousers));
            CharacterPart(pivot, "Shoe", PrimitiveType.Cube, V(0, -0.70f, 0.095f), V(0.30f, 0.17f, 0.43f), Mat(shoe));
            CharacterPart(pivot, "Sole", PrimitiveType.Cube, V(0, -0.79f, 0.105f), V(0.32f, 0.035f, 0.45f), Mat(sole));
            CharacterPart(pivot, "Lace", PrimitiveType.Cube, V(0, -0.66f, 0.315f), V(0.17f, 0.018f, 0.025f), Mat(Color.Lerp(shoe, Color.white, 0.25f)));
        }

        /// <summary>
        /// Index 0, and any value not listed, adds nothing: 1 is a fedora, 2 glasses, 3 a monocle
        /// with chain, 4 a headband, 5 earrings.
        /// </summary>
        void BuildCharacterAccessory(Transform visual, int accessory, float headY, Color hair, Color skin, Color gold)
        {
            switch (accessory)
            {
                case 1:
                    var shadow = new Color(0.11f, 0.09f, 0.075f);
                    CharacterPart(visual, "FedoraBrim", PrimitiveType.Cylinder, V(0, headY + 0.38f, 0), V(0.50f, 0.025f, 0.46f), Mat(shadow));
                    CharacterPart(visual, "FedoraCrown", PrimitiveType.Cylinder, V(0, headY + 0.50f, -0.02f), V(0.34f, 0.12f, 0.32f), Mat(shadow));
                    CharacterPart(visual, "FedoraBand", PrimitiveType.Cylinder, V(0, headY + 0.40f, -0.02f), V(0.355f, 0.035f, 0.335f), Mat(gold));
                    break;
                case 2: BuildGlasses(visual, headY + 0.045f, gold, true); break;
                // Passing false to BuildGlasses draws only the right-side frame, which together
                // with the chain forms the monocle.
                case 3: BuildGlasses(visual, headY + 0.045f, gold, false); CharacterPart(visual, "MonocleChain", PrimitiveType.Cube, V(0.25f, headY - 0.12f, 0.345f), V(0.018f, 0.32f, 0.012f), Mat(gold), V(0, 0, -8f)); break;
                case 4: CharacterPart(visual, "HeadbandFront", PrimitiveType.Cube, V(0, headY + 0.22f, 0.288f), V(0.62f, 0.075f, 0.025f), Mat(gold)); CharacterPart(visual, "HeadbandBow_L", PrimitiveType.Sphere, V(-0.26f, headY + 0.25f, 0.24f), V(0.15f, 0.1f, 0.06f), Mat(gold), V(0, 0, -25)); CharacterPart(visual, "HeadbandBow_R", PrimitiveType.Sphere, V(-0.14f, headY + 0.25f, 0.24f), V(0.15f, 0.1f, 0.06f), Mat(gold), V(0, 0, 25)); break;
                case 5: CharacterPart(visual, "Earring_L", PrimitiveType.Sphere, V(-0.36f, headY - 0.10f, 0f), Vector3.one * 0.075f, Mat(gold)); CharacterPart(visual, "Earring_R", PrimitiveType.Sphere, V(0.36f, headY - 0.10f, 0f), Vector3.one * 0.075f, Mat(gold)); break;
            }
        }

        void BuildGlasses(Transform visual, float y, Color metal, bool bothLenses)
        {
            // The loop runs twice, for sides -1 and 1, when bothLenses is true, and only once, for
            // side 1, when it is false.
            for (int side = bothLenses ? -1 : 1; side <= 1; side += 2)
            {
                float x = side * 0.135f;
                string s = side < 0 ? "L" : "R";
                CharacterPart(visual, "LensTop_" + s, PrimitiveType.Cube, V(x, y + 0.075f, 0.355f), V(0.20f, 0.018f, 0.015f), Mat(metal));
                CharacterPart(visual, "LensBottom_" + s, PrimitiveType.Cube, V(x, y - 0.075f, 0.355f), V(0.20f, 0.018f, 0.015f), Mat(metal));
                CharacterPart(visual, "LensOuter_" + s, PrimitiveType.Cube, V(x + side * 0.10f, y, 0.355f), V(0.018f, 0.15f, 0.015f), Mat(metal));
                CharacterPart(visual, "LensInner_" + s, PrimitiveType.Cube, V(x - side * 0.10f, y, 0.355f), V(0.018f, 0.15f, 0.015f), Mat(metal));
            }
            // The bridge is added only when there are two frames to join.
            if (bothLenses) CharacterPart(visual, "GlassesBridge", PrimitiveType.Cube, V(0, y, 0.355f), V(0.075f, 0.018f, 0.015f), Mat(metal));
        }

        /// <summary>
        /// Returns the palette index whose RGB is nearest by squared distance, ignoring alpha.
        /// Squared distance gives the same order as true distance without a square root. The strict
        /// comparison means a tie keeps the lower index, and an exact palette colour wins with
        /// distance 0.
        /// </summary>
        static int ClosestOutfitIndex(Color color)
        {
            int best = 0; float bestDistance = float.MaxValue;
            // Only palette indices 0 to 5 are checked.
            for (int i = 0; i < 6; i++)
            {
                Color c = PlayerCharacterProfile.GetOutfitColor(i);
                float d = (new Vector3(color.r, color.g, color.b) - new Vector3(c.r, c.g, c.b)).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// A simpler two-part arm, with a sleeve and a hand hanging down from the pivot.
        /// </summary>
        void BuildArm(Transform pivot, Color skin, Color outfit)
        {
            CharacterPart(pivot, "Sleeve", PrimitiveType.Cylinder, V(0,-0.28f,0), V(0.18f,0.28f,0.18f), Mat(outfit));
            CharacterPart(pivot, "Hand", PrimitiveType.Sphere, V(0,-0.61f,0), Vector3.one*0.19f, Mat(skin));
        }
        /// <summary>
        /// A simpler two-part leg, with a trouser and a shoe pushed slightly forward.
        /// </summary>
        void BuildLeg(Transform pivot, Color pants, Color shoes)
        {
            CharacterPart(pivot, "Trouser", PrimitiveType.Cylinder, V(0,-0.27f,0), V(0.20f,0.26f,0.20f), Mat(pants));
            CharacterPart(pivot, "Shoe", PrimitiveType.Cube, V(0,-0.6f,0.075f), V(0.28f,0.15f,0.39f), Mat(shoes));
        }
        /// <summary>
        /// Style wraps to 0 to 3, using Abs for negative values. Style 3 gets a flatter cap, 0 a
        /// front sweep, 2 a bun, and 1 only the cap. Heights are fixed around y 0.85 rather than
        /// taken from a head position.
        /// </summary>
        void BuildCartoonHair(Transform visual, Color hair, int style)
        {
            int safeStyle = Mathf.Abs(style) % 4;
            float height = safeStyle == 3 ? 0.32f : 0.38f;
            CharacterPart(visual, "Hair", PrimitiveType.Sphere, V(0, 0.85f, -0.015f), V(0.66f, height, 0.61f), Mat(hair));
            if (safeStyle == 0) CharacterPart(visual, "HairSweep", PrimitiveType.Sphere, V(-0.14f, 0.82f, 0.25f), V(0.34f, 0.15f, 0.12f), Mat(hair), V(0, 0, -12f));
            if (safeStyle == 2) CharacterPart(visual, "HairBun", PrimitiveType.Sphere, V(0, 0.82f, -0.29f), Vector3.one*0.27f, Mat(hair));
        }
    }
}
