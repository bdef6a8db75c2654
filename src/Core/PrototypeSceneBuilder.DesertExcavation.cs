/*
 * Builds the desert excavation map from primitive boxes, cylinders and spheres. Each piece is
 * placed in world coordinates by its centre and full size. BuildDesertExcavation first sets the
 * player spawn and a shared material palette. It then lays the ground, the horizon dunes and the
 * flush road strips, raises each camp building, the glass tomb pavilion, the service channel, the
 * generator yard and the necropolis, and ends with lights, signs and NPC spawn points. Every piece
 * goes through the class's helpers, and the method writes _playerSpawn and appends to
 * _environmentNpcSpawns.
 */
using System.Collections.Generic;
using MurderMystery.Mystery;
using MurderMystery.Player;
using MurderMystery.UI;
using TMPro;
using UMaterial = UnityEngine.Material;
using UnityEngine;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Takes no input and returns nothing; its results are the scene objects built by the
        /// helpers and the two spawn fields, and because the NPC list is appended to rather than
        /// replaced, each call adds another 30 spawn points.
        /// </summary>
        void BuildDesertExcavation()
        {
            // The spawn sits at the south end of SouthGateRoad, which is 22 long and centred on
            // z=-43, so the road spans z=-54 to -32.
            _playerSpawn = V(0, 0, -54);
            // Mat is called once per colour here and the variable is passed to many pieces, so
            // changing one colour here recolours everything built with that variable.
            var sand = Mat(new Color(.66f,.43f,.22f));
            var sandLit = Mat(new Color(.76f,.53f,.29f));
            // Only the dune material gets this lower _Smoothness; the ground, roads and floors
            // keep whatever Mat gives them.
            sandLit.SetFloat("_Smoothness", .03f);
            var packedMud = Mat(new Color(.62f,.48f,.30f));
            var limestone = Mat(new Color(.76f,.65f,.46f));
            var trench = Mat(new Color(.25f,.16f,.12f));
            var mortar = Mat(new Color(.46f,.31f,.20f));
            var paleTan = Mat(new Color(.68f,.59f,.42f));
            var cedar = Mat(new Color(.46f,.37f,.27f));
            var boardMat = Mat(new Color(.25f,.15f,.09f));
            var steel = Mat(new Color(.18f,.23f,.24f));
            var greenLight = Mat(new Color(.13f,.35f,.52f));
            var redLight = Mat(new Color(.19f,.18f,.38f));
            var clinicWhite = Mat(new Color(.73f,.75f,.73f));
            var meridianTeal = Mat(new Color(.12f,.36f,.38f));
            var xray = Mat(new Color(.31f,.2f,.48f));
            var glass = Mat(new Color(.46f,.72f,.76f,.25f));
            var mummy = Mat(new Color(.16f,.19f,.2f));
            // glass already has alpha .25 in its colour; it is made transparent here, before any
            // pavilion or dustlock wall uses it.
            MakeTransparent(glass);

            // Displaced sand/searched mud separates stratigraphy without flat map colour.
            Box("DesertGround", V(0,-.42f,0), V(180,.75f,160), sand, true);
            for (int i=0;i<9;i++)
            {
                // Angles step by 40° plus 0, 6 or 12° from i%3, and the radius cycles 68, 74, 80,
                // 86; i=1 gives 46° at radius 74 and i=8 gives 332° at radius 68, so the nine
                // mounds ring the camp.
                float a=(i*40f+i%3*6f)*Mathf.Deg2Rad; float d=68+i%4*6f;
                // Mound centres shift 2 north; width cycles 28/34/40 and depth 22/26/18 (i=0 gives
                // 28 by 22 with height 3.5), and the last integer differs per mound: 11, 48, 85
                // and so on.
                EpisodeDuneMound($"HorizonDune_{i}", V(Mathf.Cos(a)*d,-.04f,Mathf.Sin(a)*d+2), 28+i%3*6, 18+(i+1)%3*4, 3.5f+i%3*.5f, sandLit, i*37+11);
            }
            // Low gravel/rut roads replace the former lobby and hallway geometry.
            Box("SouthGateRoad", V(0,-.015f,-43), V(8,.06f,22), mortar, collider:false);
            Box("CentralCampSpine", V(0,-.012f,-13), V(8,.06f,38), mortar, collider:false);
            Box("CampCrossRoute", V(0,-.01f,-18.5f), V(92,.055f,5), mortar, collider:false);
            Box("WestCaseRoute", V(-23,-.008f,-18), V(5,.05f,SS_X), boardMat, collider:false);
            Box("EastFreightRoute", V(32,-.008f,-17), V(7,.05f,8), meridianTeal, collider:false);

            // Stern: Qasr Ilyun Operations.
            Box("DonorStationFloor", V(0,.03f,-43), V(BEAM,.08f,9), cedar);
            Box("DonorStationRoof", V(0,4.4f,-43), V(17,.2f,10), paleTan);
            // Interpolating the float yields names such as DonorPost_-8; front posts stand at
            // z=-47 and rear posts at z=-39, 4 either side of the floor centre at z=-43.
            foreach (float x in new[]{-8f,-2f,2f,8f}) Box($"DonorPost_{x}", V(x,2.2f,-47), V(.2f,4.4f,.2f), boardMat);
            foreach (float x in new[]{-8f,-2f,2f,8f}) Box($"DonorRearPost_{x}", V(x,2.2f,-39), V(.2f,4.4f,.2f), boardMat);
            EpisodeDesk("JournalCallDesk", V(-5,0,-43), boardMat, 90);
            EpisodeDesk("DonorCallDesk", V(5,0,-43), boardMat, 90);
            Cyl("SatelliteMast", V(7,3.4f,-40), .14f, 6.8f, steel);
            // The sphere's transform is flattened to 2.6 by .35 by 2.6 and tilted 18° about X and
            // 24° about Z to form the dish.
            var dish=Sph("SatelliteDish", V(7,6.5f,-40), 1, steel); dish.transform.localScale=new Vector3(2.6f,.35f,2.6f); dish.transform.rotation=Quaternion.Euler(18,0,24);

            // Mess: field kitchen and ration hall are one cluster.
            Box("MessFloor", V(-32,.03f,-31), V(20,.08f,15), cedar);
            Box("MessRoof", V(-32,4.4f,-31), V(21,.2f,BEAM), paleTan);
            Box("MessWestWall", V(-42,2.1f,-31), V(.22f,4.2f,15), paleTan);
            Box("MessNorthWall", V(-32,2.1f,-23.5f), V(20,4.2f,.22f), paleTan);
            // Posts land at x=-40, -34.7, -29.4 and -24.1 along the south edge at z=-38.4; only
            // the west and north sides get walls.
            for (int i=0;i<4;i++) Box($"MessPost_{i}", V(-40+i*5.3f,2.2f,-38.4f), V(.2f,4.4f,.2f), boardMat);
            EpisodeDesk("MessServingLine", V(-38,0,-27), boardMat);
            EpisodeDesk("MessSeedTable", V(-31,0,-27), boardMat);
            Box("RationScanner", V(-41,1.15f,-34), V(1.1f,2.3f,.7f), steel);
            Box("RationScreen", V(-40.62f,1.55f,-34), new Vector3(.05f,.65f,.65f), greenLight, false);

            // Flight Shed and Drone Control / Edit.
            Box("FlightShedFloor", V(-52,.03f,-26), V(BEAM,.08f,18), steel);
            Box("FlightShedRoof", V(-52,5,-26), V(17,.25f,19), cedar);
            Box("FlightShedWest", V(-60,2.5f,-26), V(.25f,5,18), cedar);
            Box("FlightShedNorth", V(-52,2.5f,-17), V(BEAM,5,.25f), cedar);
            Box("GroundedAircraftBody", V(-55,1.15f,-29), V(3,2.1f,9), steel);
            Box("GroundedAircraftWing", V(-55,1.35f,-29), V(10,.18f,2.2f), steel);
            // chrome is not a local of this method, so it is a member of the class or its base;
            // rotating 90° about Z maps the rotor's local Y axis onto world X, laying it flat.
            Cyl("AircraftRotor", V(-55,2.8f,-29), .18f, 9, chrome).transform.rotation=Quaternion.Euler(0,0,90);
            Box("DroneTrailerFloor", V(-13,.04f,-30), V(BEAM,.1f,SUN), steel);
            // These coordinates line up with the trailer shell: x=-21 and x=-5 are 8 either side
            // of the floor centre x=-13, z=-37 and -23 are the south and north wall lines, and the
            // opening at -30 is the floor's centre line.
            EpisodeWallX("DroneTrailerWest", -21, -37,-23, height:4.6f,thickness:4, depth:3.4f, apertures:new[]{-30f}, material:cedar, doorYOffset:.24f);
            EpisodeWallX("DroneTrailerEast", -5, -37,-23, height:4.6f,thickness:4, depth:3.4f, apertures:new[]{-30f}, material:cedar, doorYOffset:.24f);
            EpisodeWallZ("DroneTrailerSouth", -37,-21,-5, height:4.6f,thickness:4, depth:3.4f, apertures:new[]{-13f}, material:cedar, doorYOffset:.24f);
            Box("DroneTrailerNorth", V(-13,2.3f,-23), V(BEAM,4.6f,.24f), cedar);
            Box("DroneTrailerRoof", V(-13,4.7f,-30), V(16.4f,.2f,14.4f), cedar);
            EpisodeDesk("DroneControlDesk", V(-17,0,-27), steel);
            EpisodeDesk("SoundEditDesk", V(-9,0,-27), steel);
            // Monitors sit at x=-19.2, -17.0 and -14.8, just south of DroneTrailerNorth at z=-23.
            for(int i=0;i<3;i++) Box($"DroneMonitor_{i}", V(-19.2f+i*2.2f,1.8f,-23.2f), new Vector3(1.7f,1.1f,.12f), greenLight, false);

            // Epigraphy, Translation and Version Bureau.
            Box("EpigraphyFloor", V(-31,.03f,-8), V(21,.08f,BEAM), cedar);
            EpisodeWallX("EpigraphyWest", -41.5f, -16,0, height:4.6f,thickness:4, depth:3.4f, apertures:new[]{-8f}, material:paleTan, doorYOffset:.24f);
            Box("EpigraphyEast", V(-20.5f,2.3f,-8), V(.24f,4.6f,BEAM), paleTan);
            // As in the drone trailer, the wall spans the floor's x range -41.5 to -20.5 (21 wide
            // about -31), with its one opening at the centre x=-31.
            EpisodeWallZ("EpigraphySouth", -16,-41.5f,-20.5f, height:4.6f,thickness:5, depth:3.5f, apertures:new[]{-31f}, material:paleTan, doorYOffset:.24f);
            Box("EpigraphyNorth", V(-31,2.3f,0), V(21,4.6f,.24f), paleTan);
            Box("EpigraphyRoof", V(-31,4.7f,-8), V(21.4f,.2f,16.4f), paleTan);
            EpisodeDesk("NouraTranslationDesk", V(-27,0,-5), boardMat);
            EpisodeDesk("BlackwoodDigitizer", V(-38,0,-3), boardMat);
            EpisodeDesk("AminaVersionDesk", V(-27,0,-13), boardMat);
            // Panels land at x=-38, -34.5, -31, -27.5 and -24; only i==2, centred on the room at
            // x=-31, takes redLight, and each sits at z=-.18, just south of EpigraphyNorth at z=0.
            for(int i=0;i<5;i++) Box($"TranslationPanel_{i}",V(-38+i*3.5f,2.3f,-.18f),new Vector3(2.7f,2.5f,.1f),i==2?redLight:limestone,false);

            // Archive & Registry trailer.
            Box("ArchiveTrailerFloor", V(-51,.04f,-5), V(BEAM,.1f,SUN), steel);
            Box("ArchiveWest", V(-59,2.3f,-5), V(.24f,4.6f,SUN), cedar);
            // The east wall spans z=-12 to 2, matching ArchiveSouth and ArchiveNorth, and opens at
            // the floor centre z=-5.
            EpisodeWallX("ArchiveEast", -43,-12,2, height:4.6f,thickness:4, depth:3.4f, apertures:new[]{-5f}, material:cedar, doorYOffset:.24f);
            Box("ArchiveSouth", V(-51,2.3f,-12), V(BEAM,4.6f,.24f), cedar);
            Box("ArchiveNorth", V(-51,2.3f,2), V(BEAM,4.6f,.24f), cedar);
            Box("ArchiveRoof", V(-51,4.7f,-5), V(16.4f,.2f,14.4f), cedar);
            EpisodeDesk("ArchiveScanner", V(STERN_Z,0,-8), steel);
            EpisodeShelf("ArchiveCases", V(-56,0,-8), boardMat, 90);

            // Remains lab / clinic in white enamel.
            Box("RemainsClinicFloor", V(11,.04f,-28), V(SS_X,.1f,SUN), limestone);
            // ClinicWest opens at z=-28, the floor centre, and ends at ClinicNorth's line z=-21.
            EpisodeWallX("ClinicWest", 5,LD_STERN,-21, height:4.6f,thickness:4, depth:3.4f, apertures:new[]{-28f}, material:clinicWhite, doorYOffset:.24f);
            Box("ClinicEast", V(17,2.3f,-28), V(.24f,4.6f,SUN), clinicWhite);
            Box("ClinicSouth", V(11,2.3f,LD_STERN), V(SS_X,4.6f,.24f), clinicWhite);
            Box("ClinicNorth", V(11,2.3f,-21), V(SS_X,4.6f,.24f), clinicWhite);
            Box("ClinicRoof", V(11,4.7f,-28), V(12.4f,.2f,14.4f), clinicWhite);
            EpisodeDesk("RemainsExamTable", V(8,0,-24), limestone);
            EpisodeDesk("ClinicTreatmentTable", V(14,0,-31), limestone);

            // Intake Lab: artefact handling.
            Box("IntakeLabFloor", V(32,.04f,-29), V(24,.1f,18), clinicWhite);
            EpisodeWallX("IntakeWest", 20,-38,-20, height:4.8f,thickness:5, depth:3.6f, apertures:new[]{-29f}, material:clinicWhite, doorYOffset:.24f);
            Box("IntakeEast", V(44,2.4f,-29), V(.24f,4.8f,18), clinicWhite);
            Box("IntakeSouth", V(32,2.4f,-38), V(24,4.8f,.24f), clinicWhite);
            // IntakeNorth at z=-20 runs the floor's full width from x=20 to 44 (24 about 32) and
            // opens at the centre x=32; IntakeWest likewise opens at the floor centre z=-29.
            EpisodeWallZ("IntakeNorth", -20,20,44, height:4.8f,thickness:5, depth:3.6f, apertures:new[]{32f}, material:clinicWhite, doorYOffset:.24f);
            Box("IntakeRoof", V(32,4.9f,-29), V(24.4f,.2f,18.4f), clinicWhite);
            EpisodeDesk("IntakePhotoTable", V(33,0,-29), steel);
            EpisodeDesk("CustodyDesk", V(23,0,-34), steel, 90);
            Box("IntakeCameraStand", V(39,1.4f,-28), V(.25f,2.8f,.25f), steel);
            Box("IntakeCamera", V(39,2.7f,-28), V(1.1f,.55f,.75f), steel);

            // Freight Truck 7 and Meridian Freight Holdings' separated desks.
            Box("FreightFloor", V(36,.04f,-6), V(22,.1f,17), steel);
            // FreightWest spans z=-14.5 to 2.5, the floor's 17 depth about -6, and opens at -6;
            // FreightSouth opens at the floor centre x=36.
            EpisodeWallX("FreightWest", 25,-14.5f,2.5f, height:4.9f,thickness:5, depth:3.7f, apertures:new[]{-6f}, material:clinicWhite, doorYOffset:.24f);
            Box("FreightEast", V(47,2.45f,-6), V(.24f,4.9f,17), clinicWhite);
            EpisodeWallZ("FreightSouth", -14.5f,25,47, height:4.9f,thickness:5, depth:3.7f, apertures:new[]{36f}, material:clinicWhite, doorYOffset:.24f);
            Box("FreightNorth", V(36,2.45f,2.5f), V(22,4.9f,.24f), clinicWhite);
            Box("FreightRoof", V(36,5,-6), V(22.4f,.2f,17.4f), clinicWhite);
            // Crates i=0 and 1 sit at x=39 and 44 on z=0, and i=2 and 3 at the same x on z=-11.5,
            // with i==2 in meridianTeal; each band sits at z-1.51, 0.01 past the crate's 1.5
            // half-depth, so it lies just proud of the south face.
            for(int i=0;i<4;i++){float x=39+(i%2)*5;float z=i<2?0:-11.5f; Box($"MeridianCrate_{i}", V(x,.9f,z), new Vector3(4.5f,1.8f,3), i==2?meridianTeal:boardMat,true); Box($"CrateBand_{i}",V(x,1.25f,z-1.51f),new Vector3(2.5f,.35f,.05f),clinicWhite,false);}
            EpisodeDesk("FreightMirrorTerminal", V(34,0,-4), steel);
            // FreightEast's inner face is at 47-.12=46.88; a panel .08 thick centred at 46.82
            // spans 46.78 to 46.86, so it hangs just inside that face.
            Box("XrayPanelA", V(46.82f,2.5f,-10), new Vector3(.08f,3,4), xray, false);
            Box("XrayPanelB", V(46.82f,2.5f,-4.5f), new Vector3(.08f,3,4), xray,false);
            Box("FreightOfficeDivider", V(SS_FWD,2.45f,-1), V(.24f,4.9f,7), clinicWhite);
            EpisodeDesk("CeliaBoardCallDesk", V(44,0,-6), meridianTeal, 90);

            // Tomb landscape and Necropolis terrace, puzzle-visible from the camp dunes.
            Box("SurveyTrenchCut", V(-27,-.02f,18), V(10,.08f,34), trench, collider:false);
            Box("TrenchWestEdge", V(-32,.18f,18), V(.45f,.36f,34), packedMud);
            Box("TrenchEastEdge", V(-22,.18f,18), V(.45f,.36f,34), packedMud);
            // Boards run from z=2.5 to 32.65 in steps of 3.35; each is 2.7 deep, leaving 0.65
            // gaps, and 8.8 wide inside the 10-wide cut, which spans z=1 to 35.
            for(int i=0;i<10;i++) Box($"TrenchBoard_{i}", V(-27,.07f,2.5f+i*3.35f),new Vector3(8.8f,.12f,2.7f),boardMat,true);
            Box("TrenchCrossingSouth",V(-27,.16f,9),new Vector3(SS_X,.16f,3.4f),boardMat,true);
            Box("TrenchCrossingNorth",V(-27,.16f,29),new Vector3(SS_X,.16f,3.4f),boardMat,true);
            // Each post's centre is at half its height (1.15 of 2.3, .75 of 1.5), so both rise
            // from y=0 to different heights.
            Box("AttackLinePostA",V(-30,1.15f,20),V(.18f,2.3f,.18f),redLight,true);
            Box("AttackLinePostB",V(-24,.75f,20),V(.18f,1.5f,.18f),redLight,true);
            Box("PavilionSlab",V(0,.05f,19),new Vector3(26,.14f,24),limestone,true);
            EpisodeWallX("PavilionGlassWest",-13,7,31, height:5.4f,thickness:4,depth:3.8f,material:glass,doorYOffset:.12f);
            EpisodeWallX("PavilionGlassEast",DN_X,7,31, height:5.4f,thickness:4,depth:3.8f,material:glass,doorYOffset:.12f);
            // The slab is 26 by 24 about (0,19), so its south edge is z=7 and its west edge x=-13;
            // only this south wall has an opening, at x=0.
            EpisodeWallZ("PavilionGlassSouth",7,-13,DN_X, height:5.4f,thickness:5,depth:3.8f,apertures:new[]{0f},material:glass,doorYOffset:.12f);
            EpisodeWallZ("PavilionGlassNorth",31,-13,DN_X, height:5.4f,thickness:4,depth:3.8f,material:glass,doorYOffset:.12f);
            Box("PavilionGlassRoof",V(0,5.45f,19),new Vector3(26,.12f,24),glass,false);
            // The inner pair at x=±2.55 flanks the south opening at x=0, while the north row,
            // whose wall has no opening, gets a post at x=0 instead.
            foreach(float x in new[]{-13f,-2.55f,2.55f,13f}) Box($"PavilionFrameSouth_{x}",V(x,2.7f,7),new Vector3(.18f,5.4f,.18f),steel);
            foreach(float x in new[]{-13f,0,13f}) Box($"PavilionFrameNorth_{x}",V(x,2.7f,31),new Vector3(.18f,5.4f,.18f),steel);
            // Side posts repeat every 8 from z=7 to 31 on both x=-13 and x=13, meeting the corner
            // posts of the south and north rows.
            foreach(float z in new[]{7f,15f,23f,31f}){Box($"PavilionFrameWest_{z}",V(-13,2.7f,z),new Vector3(.18f,5.4f,.18f),steel);Box($"PavilionFrameEast_{z}",V(13,2.7f,z),new Vector3(.18f,5.4f,.18f),steel);}
            Box("DustlockFloor",V(0,.06f,LD_H),new Vector3(8,.14f,5),limestone);
            Box("DustlockWest",V(-4,2.2f,LD_H),new Vector3(.12f,4.4f,5),glass);
            Box("DustlockEast",V(4,2.2f,LD_H),new Vector3(.12f,4.4f,5),glass);
            // The dustlock's south wall opens at x=0, in line with the pavilion's south opening,
            // between the dustlock walls at x=±4.
            EpisodeWallZ("DustlockSouth",2,-4,4, height:4.4f,thickness:4,depth:3.5f,apertures:new[]{0f},material:glass,doorYOffset:.12f);
            Box("DustlockRoof",V(0,4.45f,LD_H),new Vector3(8,.12f,5),glass,false);
            Box("TombDais",V(0,.28f,24),new Vector3(10,.55f,8),packedMud);
            Box("RoyalSarcophagus",V(0,1.05f,25),new Vector3(4.8f,1.5f,6.8f),Mat(new Color(.19f,.34f,.36f)));
            Box("SarcophagusLid",V(0,1.85f,25),new Vector3(5.2f,.24f,7.2f),limestone);
            // Rotating 90° about Z lays the cylinder along X; the head sphere at x=-5.25 sits just
            // west of the body's centre at -4.2.
            Cyl("ImranBody",V(-4.2f,.38f,18),.34f,1.8f,mummy,false).transform.rotation=Quaternion.Euler(0,0,90);
            Sph("ImranHead",V(-5.25f,.36f,18),.34f,mummy);
            Box("OxygenDisplay",V(10.8f,1.7f,30.82f),new Vector3(2.3f,1.4f,.12f),greenLight,false);
            Cyl("OxygenProbe",V(8,1.7f,30.7f),.18f,1.4f,chrome);
            Box("NorthServiceChannel",V(0,.02f,34),new Vector3(34,.08f,5),trench,collider:false);
            // Boards sit at x=-15 to 15 in steps of 3, inside the 34-wide channel (x=-17 to 17).
            for(int i=0;i<11;i++)Box($"ServiceBoard_{i}",V(-15+i*3,.08f,34),new Vector3(2.5f,.12f,4.2f),boardMat,true);
            Box("TrenchToServiceBridge", V(-19.5f,.12f,33.5f),new Vector3(5,.16f,4),boardMat);
            Box("LoggerGrate",V(7,.18f,36.2f),new Vector3(3,.35f,.35f),steel);
            Box("BypassConsole",V(10,1.2f,35.8f),new Vector3(2.5f,2.4f,1.1f),steel);
            // Rotating 90° about X points the wheel's axis along Z; at z=35.18 it sits against the
            // console's south face at 35.8-1.1/2=35.25.
            Cyl("BypassWheel",V(10,1.35f,35.18f),.58f,.16f,greenLight,false).transform.rotation=Quaternion.Euler(90,0,0);
            Box("CalibrationCapRack",V(13,1.1f,35.8f),new Vector3(2.2f,2.2f,.9f),redLight);
            Box("GeneratorPad",V(34,.04f,22),new Vector3(18,.1f,18),steel);
            // The two generators sit at z=17.5 and 27, roughly 4.5 either side of the pad centre
            // z=22, both at x=39.5.
            Box("GeneratorPrimary",V(39.5f,1.35f,17.5f),new Vector3(6.5f,2.7f,3.5f),Mat(new Color(.16f,.25f,.2f)));
            Box("GeneratorBackup",V(39.5f,1.35f,27),new Vector3(6.5f,2.7f,3.5f),Mat(new Color(.19f,.22f,.18f)));
            // Fixed service plinths/braces replace suspended nitrogen or fish-tank style tubes.
            for(int i=0;i<4;i++) Cyl($"NitrogenCylinder_{i}",V(27+i*1.25f,1.35f,21),.42f,2.7f,greenLight);
            Box("CylinderRack",V(28.9f,1.35f,21),new Vector3(6,.18f,1.4f),steel);
            Box("FixedNitrogenPipeEast",V(25,1.25f,36.2f),new Vector3(16,.22f,.22f),greenLight);
            Box("FixedNitrogenPipeSouth",V(33,1.25f,29.3f),new Vector3(.22f,.22f,13.8f),greenLight);
            // Eight posts stand at 45° steps on a radius-10 circle round the pad centre (34,22):
            // i=0 gives (44,22) and i=1 about (41.07,29.07). On the axes they stand 1 beyond the
            // 18-wide pad's edge, while the diagonal posts fall inside its corners.
            for(int i=0;i<8;i++){float angle=i*Mathf.PI*.25f; Box($"GeneratorFencePost_{i}",V(34+Mathf.Cos(angle)*10,1.2f,22+Mathf.Sin(angle)*10),new Vector3(.16f,2.4f,.16f),boardMat);}
            Box("NecropolisTerrace",V(0,.02f,51),new Vector3(42,.12f,18),packedMud);
            // Centred at y=4 with height 8, the back wall rises from the ground at z=60, the north
            // edge of the terrace, which spans z=42 to 60.
            Box("NecropolisBack",V(0,4,60),new Vector3(42,8,1.5f),packedMud);
            Box("NecropolisWingWest",V(-20,2.5f,52),new Vector3(2,5,BEAM),packedMud);
            Box("NecropolisWingEast",V(20,2.5f,52),new Vector3(2,5,BEAM),packedMud);
            // Columns land at x=-15 to 15 in steps of 6 with heights cycling 3.5, 4.7 and 5.9; y
            // is half the height, the same centre convention the Box walls use (y=2.1 for height
            // 4.2).
            for(int i=0;i<6;i++){float x=-15+i*6;float h=3.5f+(i%3)*1.2f;Cyl($"BrokenTempleColumn_{i}",V(x,h*.5f,54),.65f,h,packedMud);}

            // Lamps are sparse and named for camp chores; there are no chandeliers or casino-style fixtures.
            foreach(var p in new[]{V(-32,4.8f,-31),V(-13,4.8f,-30),V(-31,4.8f,-8),V(-51,4.8f,-5),V(11,4.8f,-28),V(32,5,-29),V(0,5,-43)}) PtLight($"CampLamp_{p.x}_{p.z}",p,.1f,new Color(1,.66f,.3f),2f,17);
            // The four pavilion lights form a grid over the slab at x=±8 and z=14 and 25.
            foreach(var p in new[]{V(-8,4.8f,14),V(8,4.8f,14),V(-8,4.8f,25),V(8,4.8f,25)}) PtLight($"PavilionLight_{p.x}_{p.z}",p,.09f,new Color(.62f,.86f,1),2.1f,15);
            PtLight("ServiceHazardWest",V(-9,3.5f,34),.1f,new Color(.3f,.58f,1),1.9f,13);
            PtLight("ServiceHazardEast",V(10,3.5f,34),.1f,new Color(.3f,.58f,1),1.9f,13);
            PtLight("GeneratorWorkLight",V(34,WALL_H,22),.1f,new Color(1,.62f,.25f),2.2f,18);
            PtLight("FreightVioletA",V(30,4.6f,-6),.1f,new Color(.68f,.48f,1f),1.9f,14);
            PtLight("FreightVioletB",V(42,4.6f,-6),.1f,new Color(.68f,.48f,1f),1.9f,14);

            // A small set of signboards names the sites.
            Sign("QASR ILYUN OPERATIONS", V(0,4.8f,STERN_Z),180);
            Sign("MESS / RATION", V(-32,4,-38.4f),180);
            Sign("FLIGHT SHED", V(-44.15f,4,-26),-90);
            Sign("DRONE CONTROL / EDIT", V(-13,4,-36.85f),180);
            Sign("EPIGRAPHY", V(-31,4,-15.85f),180);
            Sign("ARCHIVE / REGISTRY", V(-43.15f,4,-5),-90);
            Sign("REMAINS LAB / CLINIC", V(5.15f,4,-28),90);
            Sign("ARTIFACT INTAKE", V(20.15f,4.1f,-29),90);
            Sign("MERIDIAN FREIGHT", V(25.15f,4.1f,-6),90);
            Sign("SURVEY TRENCH",V(-27,2.3f,.8f),180);
            Sign("TOMB SEVEN",V(0,4.6f,7.15f),180);
            Sign("NORTH SERVICE",V(0,2.7f,36.35f),0);
            Sign("GENERATOR / GAS",V(34,4,13.15f),180);

            // Thirty ground-level points (y=0) are appended with AddRange, so any spawns already
            // in the list are kept; they spread across the camp buildings, the area between trench
            // and pavilion, and the generator yard.
            _environmentNpcSpawns.AddRange(new[] {
                V(3,0,-44),V(28,0,-30),V(-28,0,-8),V(30,0,17),
                V(-29,0,-30),V(27,0,-35),V(-9,0,-34),V(-17,0,-30),
                V(-8,0,4),V(-52,0,-26),V(-35,0,-6),V(-48,0,-4),
                V(33,0,-10),V(27,0,-10),V(42,0,-6),V(8,0,-28),
                V(38,0,23),V(14,0,-28),V(-17,0,-34),V(-3,0,-45),
                V(-36,0,-31),V(-54,0,-4),V(-3,0,-41),V(11,0,-24),
                V(11,0,-50),V(-34,0,-12),V(36,0,-34),V(30,0,25),
                V(-11,0,-50),V(-26,0,-35),
            });
        }
    }
}
