/*
 * Lays out the alpine observatory level by calling shared builder helpers, then hands out NPC
 * positions from the spawn points it registers. BuildAlpineObservatory sets `_playerSpawn`, makes
 * local materials, and places floors, walls, a domed hall, props, a ring of mountains and point
 * lights. At the end it appends 30 ground-level points to `_environmentNpcSpawns`.
 * EnvironmentSpawnPosition reads that list, so positions drawn before the build runs come from a
 * small grid beside `_playerSpawn` instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        void BuildAlpineObservatory()
        {
            // The spawn falls inside CableStationFloor, whose 17-unit depth centred on z=-50.5
            // spans z -59 to -42.
            _playerSpawn = V(0, 0, -52);
            var snow = Mat(new Color(0.86f,0.91f,0.96f));
            var stone = Mat(new Color(0.24f,0.30f,0.37f)); stone.SetFloat("_Smoothness",0.08f);
            var night = Mat(new Color(0.12f,0.17f,0.23f));
            var wall = Mat(new Color(0.47f,0.56f,0.63f));
            var corridor = Mat(new Color(0.66f,0.72f,0.74f));
            var clean = Mat(new Color(0.54f,0.67f,0.70f));
            var service = Mat(new Color(0.18f,0.24f,0.25f));
            var warning = Mat(new Color(0.88f,0.42f,0.08f));
            var fire = Mat(new Color(0.58f,0.035f,0.025f));
            var evidenceWood = Mat(new Color(0.13f,0.30f,0.28f));
            var verdigris = Mat(new Color(0.08f,0.46f,0.50f));
            // The colour's alpha of 0.24 only becomes see-through once MakeTransparent has set up
            // the material; CleanRoomGlass, the cable car window, the call booth and the roof
            // hatch seal all share it.
            var glass = Mat(new Color(0.43f,0.72f,0.88f,0.24f)); MakeTransparent(glass);
            Box("CaelumSnowfield",V(0,-.36f,-4),V(180,.62f,170),snow,true); BuildAlpineSnowBoundary(snow);
            Box("CableStationFloor",V(0,0,-50.5f),V(30,.2f,17),night,true);
            Box("ArrivalLinkFloor",V(0,0,-36.5f),V(6,.2f,11),night,true);
            Box("MapRoomFloor",V(0,0,-22.5f),V(30,.2f,17),darkWood,true);
            Box("GeneratorGalleryFloor",V(-38,0,-23),V(14,.2f,16),night,true);
            Box("GeneratorLinkFloor",V(-23,0,-23),V(16,.2f,6),night,true);
            Box("CleanRoomWingFloor",V(-25.5f,0,-4),V(21,.2f,18),clean,true);
            Box("InstrumentSpineFloor",V(0,0,1),V(30,.2f,30),night,true);
            Box("EastScienceFloor",V(23.5f,0,1.5f),V(17,.2f,29),night,true);
            Box("CalibrationTunnelFloor",V(-18,0,15.5f),V(6,.2f,21),stone,true);
            Box("CalibrationTunnelTurn",V(-14.5f,0,23),V(7,.2f,6),stone,true);
            Box("DomeFloor",V(0,0,29.25f),V(27,.2f,26.5f),night,true);
            Box("WeatherBridgeFloor",V(22.25f,0,24),V(17.5f,.2f,6),night,true);
            Box("WeatherStationFloor",V(38.5f,0,25.5f),V(15,.2f,17),night,true);
            Box("WeatherGantryFloor",V(50,.1f,27),V(8,.2f,10),stone,true);
            // In each wall call, the array values lie inside the span set by the two numbers after
            // the wall's own coordinate. For example, -8 and 8 fall within x -15..15 here.
            EpisodeWallZ("CableStationSouth",-59,-15,15,0,5.2f,4,3.4f,new[]{-8f,8f},wall);
            EpisodeWallZ("CableStationNorth",-42,-15,15,0,5.2f,4.5f,3.5f,new[]{0f},wall);
            EpisodeWallX("CableStationWest",-15,-59,-42,0,5.2f,4,3.4f,new[]{-49f},wall);
            EpisodeWallX("CableStationEast",15,-59,-42,0,5.2f,4,3.4f,new[]{-49f},wall);
            Box("CableStationRoof",V(0,5.3f,-50.5f),V(30.5f,.24f,17.5f),stone,true);
            EpisodeWallZ("MapRoomSouth",-31,-15,15,0,5.4f,4.5f,3.5f,new[]{0f},corridor);
            EpisodeWallZ("MapRoomNorth",-14,-15,15,0,5.4f,4,3.5f,new[]{-8f,0f,8f},corridor);
            EpisodeWallX("MapRoomWest",-15,-31,-14,0,5.4f,4,3.5f,new[]{-23f},corridor);
            EpisodeWallX("MapRoomEast",15,-31,-14,0,5.4f,4,3.5f,new[]{-23f},corridor);
            Box("MapRoomRoof",V(0,WALL_H,-22.5f),V(30.5f,.24f,17.5f),stone,true);
            EpisodeWallZ("GeneratorSouth",-31,-45,-31,0,5.2f,4,3.4f,new[]{-38f},wall);
            EpisodeWallZ("GeneratorNorth",-15,-45,-31,0,5.2f,4,3.4f,new[]{-38f},wall);
            EpisodeWallX("GeneratorWest",-45,-31,-15,0,5.2f,4,3.4f,new[]{-23f},wall);
            EpisodeWallX("GeneratorEast",-31,-31,-15,0,5.2f,4,3.4f,new[]{-23f},wall);
            EpisodeWallZ("CleanRoomSouth",-13,-36,-15,0,5.2f,4,3.4f,new[]{-18.5f},corridor);
            EpisodeWallZ("CleanRoomNorth",5,-36,-15,0,5.2f,4,3.4f,new[]{-18f},corridor);
            EpisodeWallX("CleanRoomWest",-36,-13,5,0,5.2f,4,3.4f,new[]{-4f},corridor);
            // The glass material is passed to a wall helper, so this partition between the clean
            // room and the vestibule is see-through.
            EpisodeWallX("CleanRoomGlass",-23,-13,5,0,5.2f,3.5f,3.3f,new[]{-4f},glass);
            EpisodeWallX("VestibuleEast",-15,-13,5,0,5.2f,3.5f,3.3f,new[]{-4f},corridor);
            EpisodeWallX("TunnelWest",-21,5,26,0,3.4f,3,2.8f,new[]{8f},stone);
            EpisodeWallX("TunnelEast",-15,5,20,0,3.4f,3,2.8f,new[]{8f},stone);
            Box("CalibrationTunnelCeiling",V(-18,3.5f,15.5f),V(6.3f,.2f,21),stone,true);
            EpisodeWallX("EastScienceWest",15,-13,BEAM,0,5.2f,3.5f,3.4f,new[]{-7f,4f,SS_X},corridor);
            EpisodeWallX("EastScienceEast",32,-13,BEAM,0,5.2f,3.5f,3.4f,new[]{4f},wall);
            EpisodeWallZ("ServerLegalDivide",0,15,32,0,5.2f,3.5f,3.4f,new[]{20f},corridor);
            EpisodeWallZ("LegalArchiveDivide",7,15,32,0,5.2f,3.5f,3.4f,new[]{24f},corridor);
            EpisodeWallZ("EastScienceSouth",-13,15,32,0,5.2f,4,3.4f,new[]{23f},corridor);
            EpisodeWallZ("EastScienceNorth",16,15,32,0,5.2f,4,3.4f,new[]{23f},corridor);
            EpisodeWallX("OpticsControlDivide",5,-13,16,0,5.2f,3.5f,3.4f,new[]{-5f,10f},corridor);
            EpisodeWallZ("OpticsControlMid",2,5,15,0,5.2f,3.5f,3.4f,new[]{10f},corridor);
            // These short return walls pass an empty array, so no positions are given inside their
            // one-unit span.
            EpisodeWallX("OpticsSouthReturnWest",5,-14,-13,0,5.2f,3.5f,3.4f,new float[0],corridor);
            EpisodeWallX("OpticsSouthReturnEast",15,-14,-13,0,5.2f,3.5f,3.4f,new float[0],corridor);
            for (int i=0;i<16;i++)
            {
                // Each of the 16 segments covers 22.5°. `a` in radians drives placement, and `deg`
                // drives rotation.
                float a=i*Mathf.PI*2f/16,deg=i*360f/16;
                // Ten of the sixteen panels are built. Index 4 would sit at x=13.5, z=29 and index
                // 5 near x=12.5, z=23.8, where WeatherBridgeFloor starts. Index 8 would sit at
                // z=15.5, the north edge of InstrumentSpineFloor. Indices 10–12 leave the west
                // side open toward the calibration tunnel turn.
                if(i is 4 or 5 or 8 or 10 or 11 or 12) continue;
                // Rotating by `deg` about Y points the panel's thin local z axis toward the dome
                // centre (0, 29), so the 5.1-wide face runs along the 13.5 radius circle.
                Box("DomeWall_"+i,V(Mathf.Sin(a)*13.5f,2.7f,29+Mathf.Cos(a)*13.5f),V(5.1f,5.4f,.3f),wall,true).transform.rotation=Quaternion.Euler(0,deg,0);
            }
            // Eight ribs sit at radius 7, 45° apart, each pitched 28° and turned to its own angle,
            // up at y 6.3 above the dome.
            for (int i=0;i<8;i++) {float a=i*Mathf.PI*2/8;Box("DomeRib_"+i,V(Mathf.Sin(a)*7,6.3f,29+Mathf.Cos(a)*7),V(.22f,.22f,15.5f),chrome,false).transform.rotation=Quaternion.Euler(28,i*45,0);}
            EpisodeWallZ("WeatherStationSouth",17,31,46,0,5,3.5f,3.3f,new[]{38f},wall);
            EpisodeWallZ("WeatherStationNorth",34,31,46,0,5,3.5f,3.3f,new[]{42f},wall);
            EpisodeWallX("WeatherStationWest",31,17,34,0,5,4,3.3f,new[]{24f},wall);
            EpisodeWallX("WeatherStationEast",46,17,34,0,5,3.5f,3.3f,new[]{27f},wall);
            Box("WeatherStationRoof",V(38.5f,5.1f,25.5f),V(15.5f,.22f,17.5f),stone,true);
            Box("GantryRailNorth",V(50,1.05f,32),V(8,1.8f,.18f),wall); Box("GantryRailSouth",V(50,1.05f,22),V(8,1.8f,.18f),wall); Box("GantryRailEast",V(54,1.05f,27),V(.18f,1.8f,10),wall);
            Box("CableRailBed",V(-3.5f,.13f,-52),V(2.8f,.15f,15),service); Box("CableCar",V(-3.5f,1.45f,-47),V(5.2f,2.8f,7),wall); Box("CableCarWindow",V(-.88f,1.75f,-47),V(.05f,1.25f,4.2f),glass,false);
            // The three cases and their bands step 2.1 along x from -12. Each band sits 0.64
            // further along -z than its case's centre.
            for(int i=0;i<3;i++) {Box("MeridianM17Case_"+i,V(-12+i*2.1f,.62f,-55.5f),V(1.7f,1.15f,1.25f),verdigris); Box("MeridianM17Band_"+i,V(-12+i*2.1f,1.1f,-56.14f),V(1.35f,.14f,.04f),chrome,false);}
            Box("AvalancheAcrossLine",V(-3.5f,.8f,-61),V(18,1.6f,7),snow);
            // Peak height alternates with `i%2` and depth cycles with `i%3-1`. For i=3: x=0.7,
            // y=1.18, z=-27.35, radius 0.30.
            EpisodeDesk("MapReliefTable",V(0,0,-27),darkWood); for(int i=0;i<5;i++) Sph("MapReliefPeak_"+i,V(-1.4f+i*.7f,1.02f+i%2*.16f,-27+(i%3-1)*.35f),.22f+i%2*.08f,snow);
            Box("FelixCallBoothGlass",V(13.7f,2.1f,-24),V(.05f,3.8f,4.2f),glass,false);
            EpisodeDesk("VossTerminationFolio",V(-10.5f,0,-27.5f),darkWood,90); EpisodeDesk("MeridianLedgerTable",V(0,0,-17),evidenceWood);
            Box("MeridianLedger",V(0,.98f,-17),V(1.3f,.05f,.85f),verdigris,false);
            Box("CleanRoomNitrogenTank",V(-34,1.45f,2.6f),V(1.4f,2.9f,1.4f),chrome);
            Box("CleanRoomPurgePipe",V(-30,4.35f,4.5f),V(10,.18f,.18f),warning);
            Box("OxygenTelemetryPanel",V(-35.75f,2.1f,-7),V(.1f,2.4f,2.5f),Glow(new Color(.18f,.72f,1)),false);
            Box("VossBody",V(-30,.3f,-2),V(.8f,.36f,2.2f),Mat(new Color(.13f,.16f,.21f))); Sph("VossBodyHead",V(-30,.35f,-.65f),.38f,Mat(new Color(.68f,.54f,.43f)));
            Box("ServicePurgeController",V(-22.15f,2,-7.8f),V(.2f,3,2.8f),service); Box("PurgeBypassShim",V(-22,1.75f,-7.8f),V(.12f,.18f,.65f),warning,false);
            Box("TunnelCameraMount",V(-18,2.75f,10),V(.9f,.22f,.35f),service);
            for(int i=0;i<4;i++) Box("ServerRack_"+i,V(17.2f,1.55f,-10.5f + i*2.7f),V(2.2f,3.1f,1.7f),service);
            Box("ServerRackFireAnchor",V(17,1.7f,-7.8f),V(.05f,2.2f,1.2f),fire,false); Box("DeadUPSBay",V(25.8f,.55f,-11),V(2.2f,1,1.7f),night);
            Box("BadgeCloneShellAnchor",V(25.8f,1.08f,-11),V(.45f,.08f,.22f),warning,false);
            EpisodeDesk("LegalWorktable",V(29.5f,0,3.5f),darkWood,90);
            for(int i=0;i<4;i++) EpisodeShelf("PlateArchiveShelf_"+i,V(17.5f+i*4.1f,0,15),darkWood);
            EpisodeDesk("OpticsConsole",V(13.3f,0,-9),clean,90); EpisodeDesk("CryogenicsConsole",V(6.7f,0,-11.5f),clean,90);
            EpisodeDesk("SecondaryControlConsole",V(13.3f,0,8),clean,90);
            EpisodeDesk("LaserUplinkAnchor",V(13.3f,0,14),verdigris,90);
            Box("TelescopePier",V(0,.65f,29),V(3.2f,1.2f,3.2f),service);
            // The telescope body is tipped 32° up and turned 28° about Y above its pier.
            Box("PrimaryTelescope",V(0,3.15f,29),V(2.1f,2.1f,9.5f),chrome).transform.rotation=Quaternion.Euler(-32,28,0);
            Box("DomeEmergencyWheelAnchor",V(-11.5f,1.4f,33),V(.35f,2.8f,2.8f),warning);
            // The cylinder is rolled 90° about Z so its face stands upright against the emergency
            // wheel anchor plate.
            Cyl("DomeEmergencyWheel",V(-11.25f,1.7f,33),1.05f,.16f,chrome,false,true).transform.rotation=Quaternion.Euler(0,0,90);
            Box("RoofHatchFrame",V(-13.2f,1.7f,27.5f),V(.35f,3.4f,4.2f),wall); Box("RoofHatchIceSeal",V(-13,1.7f,27.5f),V(.05f,2.9f,3.6f),glass,false);
            Box("RoofContactIndicator",V(-12.9f,3.4f,27.5f),V(.12f,.28f,.75f),Glow(new Color(.15f,.9f,.45f)),false);
            EpisodeDesk("WeatherConsole",V(44.2f,0,28),clean,90); EpisodeDesk("UplinkConsole",V(38,0,32.2f),clean);
            EpisodeShelf("WeatherGearRack",V(32.5f,0,18.2f),service);
            Box("WeatherGantryFallAnchor",V(51.5f,.15f,29),V(.7f,.12f,2.2f),fire,false);
            // Three generator sets step 4.1 toward -z from z=-18, ending at z=-26.2, inside the
            // gallery floor's z -31..-15.
            for(int i=0;i<3;i++) Box("GeneratorSet_"+i,V(-42.5f,1.25f,-18-i*4.1f),V(3.2f,2.4f,3.2f),service);
            Box("GeneratorSwitchboard",V(-44.7f,2.1f,-23),V(.18f,3.6f,5.2f),Glow(new Color(.12f,.72f,.42f)),false);
            // Distance cycles through 67, 76 and 85 with `i%3`. The two size-like numbers cycle
            // with periods 3 and 4. For i=1: angle 30°, d=76, so the peak sits at x=38, z≈63.8
            // with arguments 12.2 and 27.5.
            for(int i=0;i<12;i++){float a=i*Mathf.PI*2/12,d=67+i%3*9;EpisodeMountainPeak("CaelumMountain_"+i,V(Mathf.Sin(a)*d,-.04f,-2+Mathf.Cos(a)*d),10+i%3*2.2f,24+i%4*3.5f,stone,i*29+8);}
            PtLight("CableStationPractical",V(0,LD_H,-50),.08f,new Color(1,.74f,.45f),2,17); PtLight("MapRoomPracticalA",V(-7,4.7f,-23),.08f,new Color(1,.78f,.52f),2.2f,15);
            PtLight("MapRoomPracticalB",V(7,4.7f,SS_AFT),.08f,new Color(1,.78f,.52f),2.2f,15); PtLight("GeneratorPractical",V(-38,4.3f,-23),.08f,new Color(.62f,.82f,1),2,15);
            PtLight("CleanRoomPractical",V(-29,LD_H,-4),.08f,new Color(.68f,.9f,1),2.3f,SUN); PtLight("ServiceHazardLight",V(-18,3.7f,-4),.08f,new Color(1,.42f,.16f),1.6f,10);
            PtLight("ServerPractical",V(23,LD_H,-7),.08f,new Color(.52f,.8f,1),2,SUN); PtLight("ArchivePractical",V(25,LD_H,11),.08f,new Color(.78f,1,.82f),1.8f,DN_X);
            PtLight("ControlPractical",V(10,LD_H,8),.08f,new Color(.55f,.82f,1),2,DN_X); PtLight("TunnelPractical",V(-18,2.8f,15),.07f,new Color(.7f,.84f,1),1.3f,10);
            PtLight("DomeInstrumentLight",V(0,6.5f,29),.09f,new Color(.48f,.72f,1),2.5f,22); PtLight("WeatherPractical",V(39,4.3f,25),.08f,new Color(.65f,.84f,1),2.2f,17); PtLight("GantryBeacon",V(52,3.2f,27),.09f,new Color(1,.24f,.12f),2,12);
            // AddRange appends, so running this method again would leave duplicate points in the
            // list. All 30 points sit at y=0 inside the rooms built above.
            _environmentNpcSpawns.AddRange(new[]{V(-7,0,-22),V(-3,0,-25),V(-12,0,27),V(22,0,-7),V(-39,0,-23),V(10,0,9),V(34,0,20),V(41,0,28),V(11,0,-24),V(4,0,-21),V(-8,0,-49),V(23,0,11),V(7,0,30),V(10,0,-5),V(8,0,-49),V(-12,0,-17),V(11,0,-17),V(10,0,13),V(23,0,3),V(-7,0,32),V(9,0,-9),V(-7,0,26),V(19,0,6),V(7,0,-17),V(29,0,11),V(36,0,29),V(-18,0,-5),V(34,0,16),V(40,0,18),V(-34,0,-22)});
        }

        /// <summary>
        /// Maps any spawn index to a position. Indices past the list length wrap around and are
        /// nudged so repeated picks don't stack on one point.
        /// </summary>
        Vector3 EnvironmentSpawnPosition(int index)
        {
            // With no registered points, positions form rows of five, 1.5 apart, in front of the
            // player spawn. Index 7 gives an offset of (5, 0, 4.5).
            if (_environmentNpcSpawns.Count == 0) return _playerSpawn + V(2f + (index % 5) * 1.5f, 0f, 3f + (index / 5) * 1.5f);
            var p = _environmentNpcSpawns[index % _environmentNpcSpawns.Count];
            // `ring` counts how many times the index has wrapped the list. With 30 points, indices
            // 0–29 are ring 0 and 30–59 are ring 1.
            int ring = index / _environmentNpcSpawns.Count;
            // Ring 0 keeps the exact point. Ring 1 adds (0, 0, 0.7), ring 2 adds (0.7, 0, 0.7),
            // and ring 3 adds (-0.7, 0, 1.4). For example, index 31 becomes (-3, 0, -24.3).
            if (ring > 0) p += V((ring % 3 - 1) * 0.7f, 0f, (ring / 3 + 1) * 0.7f);
            return p;
        }
    }
}
