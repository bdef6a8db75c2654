/*
 * Lays out a nine-carriage sleeper train on a viaduct over a snowy gorge, with each interior room
 * and prop placed at fixed world coordinates. The build lives in one partial method that first
 * creates shared materials, then places terrain, rails and peaks, then loops over carriage centre
 * positions to place repeated shells. Gangways fill the gaps between carriages, and named set
 * pieces go into specific carriages by z range. The method then writes the player spawn into
 * _playerSpawn and appends thirty floor-level (y 0) positions to _environmentNpcSpawns without
 * clearing entries already in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Places every object of the sleeper train level at absolute coordinates, with z running
        /// from the rear platform at about -85 to the tunnel mouth at 91.
        /// </summary>
        void BuildSleeperTrain()
        {
            // z -68 lies inside the last carriage, which is centred at -72 and spans -80 to -64,
            // and x 4.5 is the line the gangways are centred on.
            _playerSpawn = V(4.5f, 0f, -68f);

            var duckBlue = Mat(new Color(0.045f,0.09f,0.18f));
            var duckRoyal = Mat(new Color(0.08f,0.17f,0.28f));
            var gold = Mat(new Color(0.7f,0.48f,0.14f));
            var oldIvory = Mat(new Color(0.76f,0.7f,0.58f));
            var claret = Mat(new Color(0.34f,0.035f,0.055f));
            var iron = Mat(new Color(0.19f,0.24f,0.27f));
            var porcelain = Mat(new Color(0.76f,0.77f,0.72f));
            var snow = Mat(new Color(0.73f,0.8f,0.88f));
            // Each material is a single instance shared by every object given it, so this
            // smoothness change holds for all rock surfaces built below.
            var matteRock = Mat(new Color(0.08f,0.11f,0.17f)); matteRock.SetFloat("_Smoothness",0.05f);
            var dark = Mat(new Color(0.08f,0.085f,0.1f));
            var hazard = Mat(new Color(0.52f,0.055f,0.04f));
            // The colour has an alpha of .48, and MakeTransparent is applied to this one shared
            // instance before any windows or mirrors use it.
            var glass = Mat(new Color(0.035f,0.095f,0.16f,0.48f)); MakeTransparent(glass);
            var specimenTeal = Mat(new Color(0.16f,0.62f,0.7f));
            // Nine carriage centres, 18 apart from front (72) to rear (-72). Index i becomes
            // Car_{i+1}, so Car_01 is at z 72. Each carriage spans z±8, which leaves a 2-unit gap
            // between neighbours for the gangways.
            float[] carriageMarkers = {72,54,36,18,0,-18,-36,-54,-72};

            // ── Snowfield, gorge, rails and viaduct ──
            Box("RovinaSnowfield", V(0,-2.45f,0), V(190,0.35f,210), snow, true);
            // The gorge is offset to z -8 and sits just above the snowfield surface, so it shows
            // as a darker strip.
            Box("RovinaGorge", V(0,-2.18f,-8), V(70,0.16f,190), matteRock, false);
            Box("RailWest", V(-4.5f,-1.72f,0), V(.34f,.34f,190), dark, true); Box("RailEast", V(4.5f,-1.72f,0), V(.34f,.34f,190), dark, true);
            // Seven crossbeams spaced 24 apart, from z -72 (i=0) to z 72 (i=6).
            for (int i=0;i<7;i++){ float z=-72+i*24f;
                Box($"ViaductCrossbeam_{i}", V(0,-2,z), V(18,.45f,.45f), dark, true);
                Box($"ViaductBraceW_{i}", V(-7.5f,-3,z), V(.4f,2.2f,.4f), dark, true);
                Box($"ViaductBraceE_{i}", V(7.5f,-3,z), V(.4f,2.2f,.4f), dark, true); }
            // Peaks alternate sides, with even i at negative x and odd i at positive x. Their
            // distance out cycles 34, 47, 60 by i%3, and z steps 18 from -78. For example, i=4
            // gives x -47 and z -6, with a last argument of 4*31+11=135.
            for (int i=0;i<10;i++) EpisodeMountainPeak($"RovinaPeak_{i}", V((i%2==0?-1:1)*(34+(i%3)*13),-2.3f,-78+i*18), 8+(i%3)*2, 19+(i%4)*3, matteRock, i*31+(i%2==0?11:-9));

            // Tunnel mouth ahead of the locomotive.
            Box("TunnelMouth", V(0,4.5f,91), V(28,13,4), matteRock, true);
            // Sits just in front of the TunnelMouth box, whose near face is at z 89.
            EpisodeWallZ("TunnelOpening", 88.9f, -12, 12, -1.5f, 10, 15, 8, new []{0f}, matteRock, .24f);

            // Carriage shells alternate colour: even indices use duckBlue and odd ones use
            // duckRoyal.
            for (int i=0;i<carriageMarkers.Length;i++) { float z=carriageMarkers[i]; var wood=i%2==0?duckBlue:duckRoyal;
                Box($"Car_{i+1:00}_Floor", V(0,0,z), V(14,.25f,16), darkWood, true);
                BuildCarriageWindowWall($"Car_{i+1:00}_West", -7, z, wood);
                BuildCarriageWindowWall($"Car_{i+1:00}_East", 7, z, wood);
                // End walls sit at z±8 on each carriage, and their array value 4.5 matches the x
                // on which gangways are centred.
                EpisodeWallZ($"Car_{i+1:00}_North", z+8, -7, 7, 0, 5.6f,3.2f,4.1f,new []{4.5f},wood,.24f);
                EpisodeWallZ($"Car_{i+1:00}_South", z-8, -7, 7, 0, 5.6f,3.2f,4.1f,new []{4.5f},wood,.24f);
                Box($"Car_{i+1:00}_Roof", V(0,5.72f,z), V(14.4f,.34f,16.3f), wood, true);
                // Three windows per side at z-4.6, z and z+4.6. The float goes into the name, so
                // Car_05 yields names like Car_05_WindowW_-4.6.
                foreach (float wz in new[]{z-4.6f,z,z+4.6f}) { Box($"Car_{i+1:00}_WindowW_{wz}", V(-6.84f,3,wz), V(.04f,1.75f,2.8f), glass, false); Box($"Car_{i+1:00}_WindowE_{wz}", V(6.84f,3,wz), V(.04f,1.75f,2.8f), glass, false); }
                // Two wheel pairs per carriage at z±5.1, each cylinder turned 90° about z after
                // creation.
                foreach (float wz in new[]{-5.1f,5.1f}) { Cyl($"Car_{i+1:00}_WheelW_{wz}", V(-6.45f,-1.02f,z+wz),1.15f,.72f,dark,true,true).transform.rotation=Quaternion.Euler(0,0,90); Cyl($"Car_{i+1:00}_WheelE_{wz}", V(6.45f,-1.02f,z+wz),1.15f,.72f,dark,true,true).transform.rotation=Quaternion.Euler(0,0,90); }
                // Only indices 0 and 5, Car_01 at z 72 and Car_06 at z -18, get the cool blue
                // practicals; all others are warm.
                var practical = i==0||i==5 ? new Color(.62f,.82f,1) : new Color(1,.76f,.39f);
                PtLight($"Car_{i+1:00}_PracticalA", V(4.5f,4.65f,z-3.5f),.07f,practical,1.55f,8);PtLight($"Car_{i+1:00}_PracticalB", V(4.5f,4.65f,z+3.5f),.07f,practical,1.55f,8);
            }
            // Covered gangways: floor, iron side shells, roof and threshold.
            for (int i=0;i<carriageMarkers.Length-1;i++){ float z=(carriageMarkers[i]+carriageMarkers[i+1])*.5f;
                // One gangway per adjacent carriage pair, eight in all, centred on the midpoint of
                // the two markers, e.g. (72+54)/2 = 63. The side shells at 2.95 and 6.05 are
                // 4.5±1.55.
                Box($"Gangway_{i+1:00}_Floor", V(4.5f,0,z), V(3.15f,.22f,2.2f), iron, true);
                Box($"Gangway_{i+1:00}_West", V(2.95f,2.2f,z), V(.18f,4.4f,2.1f), iron, true);
                Box($"Gangway_{i+1:00}_East", V(6.05f,2.2f,z), V(.18f,4.4f,2.1f), iron, true);
                Box($"Gangway_{i+1:00}_Roof", V(4.5f,4.42f,z), V(3.25f,.18f,2.15f), iron, true);
                Box($"Gangway_{i+1:00}_Threshold", V(4.5f,.15f,z), V(3,.06f,.22f), gold, false);
                PtLight($"Gangway_{i+1:00}_Blue", V(4.5f,3.9f,z), .05f, new Color(.38f,.62f,1), .75f, 4); }
            // Locomotive cab, control bank and forward service area.
            EpisodeWallZ("CabBulkhead", 74, -7,7,0, 5.2f,3.2f,3.8f, new []{0f,4.5f}, iron, .24f);
            // This cab area lies in Car_01 (z 64 to 80). The CabBulkhead wall above it at z 74 has
            // array values 0 and 4.5.
            Box("CabControlBank", V(0,1.35f,79), V(8,2.7f,.8f), iron, true); Box("CabTelemetryGlow", V(0,2.1f,78.55f), V(5.8f,1.1f,.06f), Glow(new Color(.18f,.58f,.75f)), false);
            // Four lockers stepping 3.8 in x: 5.9, 2.1, -1.7, -5.5.
            for (int i=0;i<4;i++) Box($"BrakeLocker_{i}", V(5.9f-i*3.8f,1.35f,64.8f), V(2.2f,2.7f,.75f), iron, true);
            Box("ForwardConverter", V(-5.7f,1.4f,71.7f), V(1.3f,2.8f,4.2f), iron, true);
            // Three booths at x -5.3, -1.8 and 1.7, each with its set placed .25 closer to
            // negative z.
            for (int i=0;i<3;i++){ Box($"TelephoneBooth_{i}", V(-5.3f+i*3.5f,2.4f,60.4f), V(2.8f,4.8f,.25f), oldIvory, true); Box($"TelephoneSet_{i}", V(-5.3f+i*3.5f,1.15f,60.15f), V(.8f,.65f,.45f), iron, true);}
            EpisodeDesk("BuyerCallTable", V(-1,0,49.3f), darkWood, 0);
            EpisodeShelf("TimetableArchive", V(5.5f,0,48), darkWood, 90); Box("BravaFalseBack", V(5.65f,2.2f,48), V(.08f,2.5f,2.8f), gold, false);

            // Sleeper A compartments with their doors and berths.
            EpisodeWallX("SleeperA_CorridorWall", 2.35f, 28.8f,43.2f,0,5.2f,2.45f,3.55f,new []{31.2f,36,40.8f},oldIvory,.24f);
            // Sleeper A occupies Car_03 (z 28 to 44). Dividers at 33.6 and 38.4 are the midpoints
            // between the three berth positions, which reuse the corridor wall's array values
            // 31.2, 36 and 40.8.
            foreach(var wz in new[]{33.6f,38.4f}) Box($"SleeperA_Divider_{wz}",V(-2.3f,2.6f,wz),V(9.2f,5.2f,.24f),oldIvory,true);
            foreach(var wz in new[]{31.2f,36f,40.8f}) EpisodeBench($"SleeperA_Berth_{wz}",V(-4.7f,0,wz),duckBlue,90);
            // Compartment four lies in Car_04 (z 10 to 26), and its wall's single array value 18
            // is that carriage's centre.
            EpisodeWallX("CompartmentFourWall", 2.35f, 10.8f,25.2f,0,5.2f,2.7f,3.65f,new []{18f},oldIvory,.24f);
            EpisodeBench("ConradBed",V(-4.8f,0,16),claret,90); Box("ConradBrassBedRail",V(-3.05f,1.05f,16),V(.12f,1.5f,3.6f),gold,true);
            // Compartment four: washstand, reading lamp, gel trace and service hatch.
            Box("CompartmentFourWashstand",V(-5.5f,.75f,22),V(2.2f,1.5f,1.4f),marble,true); Cyl("CompartmentFourWashbasin",V(-5.5f,1.55f,22),.78f,.16f,chrome,false,true);
            // The shade cylinder is flattened afterwards by setting localScale to (1.1, .25, 1.1).
            Box("ReadingLampStem",V(-2.7f,1.4f,20),V(.11f,2.8f,.11f),gold,true); Cyl("ReadingLampShade",V(-2.7f,2.75f,20),.55f,.5f,gold,false,true).transform.localScale=V(1.1f,.25f,1.1f);
            Cyl("ReadingLampPullChain",V(-2.25f,1.85f,20),.035f,1.65f,gold,false,true);
            // Shares x -2.25 and z 20 with the pull chain, at y 1 just below the chain's centre.
            Box("SalineGelTrace",V(-2.25f,1f,20),V(.16f,.06f,.3f),specimenTeal,false);
            // Hatch, readout and bridge share z 13.8 and step x from 2.22 to 2.15 to 2.05, so each
            // layer sits in front of the previous one on the corridor side.
            Box("CarFourServiceHatch",V(2.22f,1.7f,13.8f),V(.1f,2.7f,2.5f),iron,true);
            Box("CarFourCredentialReadout",V(2.15f,2.25f,13.8f),V(.08f,.8f,1.2f),Glow(new Color(.16f,.72f,.72f)),false);
            Box("GroundFaultBridge",V(2.05f,1.25f,13.8f),V(.08f,.16f,1.5f),hazard,false);
            // Sleeper B compartments.
            EpisodeWallX("SleeperB_CorridorWall", 2.35f, -7.2f,7.2f,0,5.2f,2.35f,3.55f,new []{-5.2f,-.7f,4.3f},oldIvory,.24f);
            // Sleeper B is in Car_05 (z -8 to 8). Both berths reuse two of the corridor wall's
            // array values, 4.3 and -0.7, and the dividers at -3.1 and 1.8 fall between those
            // values.
            foreach(var wz in new[]{-3.1f,1.8f}) Box($"SleeperB_Divider_{wz}",V(-2.3f,2.6f,wz),V(9.2f,5.2f,.24f),oldIvory,true);
            EpisodeBench("CompartmentFiveBerth",V(-4.7f,0,4.3f),duckBlue,90);
            EpisodeBench("CompartmentEightBerth",V(-4.7f,0,-.7f),duckBlue,90);
            // Staff pantry and vestibule.
            Box("StaffPantryCounter",V(-5.7f,.85f,-6),V(1.6f,1.7f,2),porcelain,true);
            Box("DiscardedGelWrapper",V(-3.9f,.09f,-6),V(.45f,.04f,.22f),specimenTeal,false);
            // Turned -7° about y so the pane is not flush with the carriage side.
            Box("CurvedVestibuleReflection",V(6.78f,2.8f,-6.2f),V(.04f,2.4f,2.4f),glass,false).transform.rotation=Quaternion.Euler(0,-7,0);
            // Conductor's office, courier cage and electrical bay.
            EpisodeDesk("ConductorTicketDesk",V(0.65f,0,-12.8f),darkWood,0); Box("TicketScanner",V(0.65f,1.25f,-12.8f),V(.75f,.6f,.8f),iron,true);
            Box("TicketReplayDisplay",V(0.65f,1.45f,-12.35f),V(.5f,.28f,.05f),Glow(new Color(.14f,.72f,.65f)),false); EpisodeBench("ConductorChair",V(1.75f,0,-15.40f),claret,90);
            Box("CourierCageWest",V(-6.1f,1.7f,-21),V(.16f,3.4f,9),gold,true);Box("CourierCageEast",V(-1.1f,1.7f,-21),V(.16f,3.4f,9),gold,true);
            // The cage footprint is x -6.1 to -1.1 by z -25.5 to -16.5. The 9-deep side boxes
            // centred at -21 end exactly at the north box and the south wall.
            Box("CourierCageNorth",V(-3.6f,1.7f,-16.5f),V(5,3.4f,.16f),gold,true);EpisodeWallZ("CourierCageSouth",-25.5f,-6.1f,-1.1f,0,3.4f,1.6f,2.8f,new []{-2f},gold,.16f);
            Box("VaneInnerCase",V(-4.2f,.58f,-23.80f),V(2.4f,1.1f,1.5f),duckBlue,true);Box("VaneCaseSeal",V(-4.2f,.68f,-23.02f),V(.7f,.28f,.05f),gold,false);
            Box("ElectricalBayPanel",V(2,1.8f,-22),V(.3f,3.5f,5.2f),iron,true);
            // Relays rise .55 apart from y 1 to 2.65, and only i==2 uses the hazard material.
            for (int i=0;i<4;i++) Box($"ElectricalRelay_{i}",V(1.78f,1f+i*.55f,-23.5f),V(.08f,.25f,.55f),i==2?hazard:specimenTeal,false);
            EpisodeDesk("LuisDiagnosticBench",V(0.2f,0,-18.2f),iron,90);

            // Dining car, kitchen and lounge bar.
            EpisodeWallZ("DiningKitchenDivide",-38.2f,-7,7,0,5.1f,3.2f,3.8f,new []{-4.5f,3.5f},oldIvory,.24f);
            // Two dining tables.
            foreach (var t in new[]{new Vector3(-1.7f,.76f,-34.2f),new Vector3(2.0f,.76f,-34.4f)}) {Box($"DiningTable_{t.x}_{t.z}",t,V(2.1f,.16f,1.1f),darkWood,true);Box($"DiningTableLeg_{t.x}_{t.z}",t+V(0,-.38f,0),V(.18f,.75f,.18f),gold,true);}
            // The divide at z -38.2 splits Car_07 (z -44 to -28), with the dining tables on the
            // forward side and the kitchen behind it. Each dining table's name embeds its own x
            // and z.
            Box("KitchenCenterIsland",V(-0.2f,.85f,-41.5f),V(2.2f,1.7f,5.3f),porcelain,true);Box("KitchenWestRange",V(-6.15f,1,-41.2f),V(1.25f,2,5.2f),iron,true);Box("KitchenEastPass",V(5.7f,1,-41.2f),V(1.1f,2,4.8f),porcelain,true);
            Box("KitchenServiceWindow",V(3.5f,2.6f,-38.05f),V(2.8f,1.1f,.08f),gold,false);
            // The lounge bar is in Car_08 (z -62 to -46), and the mirror runs along the counter
            // just outboard of it.
            Box("LoungeBarCounter",V(5.65f,.9f,-54.5f),V(1.2f,1.8f,11.5f),darkWood,true);Box("BottleMirror",V(6.15f,2.8f,-54.5f),V(.06f,2.3f,10.5f),glass,false);
            // Banquettes step 4.2 back from z -49.5: -49.5, -53.7 and -57.9.
            for(int i=0;i<3;i++) EpisodeBench("LoungeBanquette_"+i,V(-5.2f,0,-49.5f-i*4.2f),claret,90);Box("ChessTable",V(-1.5f,.72f,-55.7f),V(1.4f,.12f,1.4f),darkWood,true);

            // Observation lounge and rear platform.
            EpisodeBench("ObservationBanquetteWest",V(-5.7f,0,-69.5f),claret,90);EpisodeBench("ObservationBanquetteSouth",V(-2.5f,0,-77),claret,0);
            // The observation pieces sit in Car_09 (z -80 to -64).
            Box("ObservationBroadcastDesk",V(2.3f,0.82f,-75.8f),V(2.2f,1.64f,1.0f),darkWood,true);
            // Centred 2 behind Car_09's rear end at -80, with its 4-unit depth reaching -84.
            Box("RearPlatform",V(0,0,-82),V(13,.25f,4),iron,true);
            Box("RearRailWest",V(-6.35f,.65f,-82),V(.18f,1.3f,4),gold,true);Box("RearRailEast",V(6.35f,.65f,-82),V(.18f,1.3f,4),gold,true);Box("RearRailEnd",V(0,.65f,-83.85f),V(12.7f,1.3f,.18f),gold,true);
            // Turned 90° about x so the wheel faces along the train.
            Cyl("ManualCouplerWheel",V(0,1.25f,-82.8f),1.05f,.18f,hazard,false,true).transform.rotation=Quaternion.Euler(90,0,0);
            Box("CouplerLink",V(0,.35f,-84.7f),V(1.2f,.65f,2.0f),dark,true);

            // Five steps down from the rear platform to the maintenance cage.
            for(int i=0;i<5;i++){float t=(i+1)/5f;float y=Mathf.Lerp(0,-1.2f,t);float z=Mathf.Lerp(-80.2f,-84,t);Box($"MaintenanceStep_{i}",V(4.7f,y-.08f,z),V(2.3f,.22f,.95f),iron,true);}
            // The step loop above lerps t from .2 to 1, so step 0 is at y -.24 and z -80.96, and
            // step 4 lands at y -1.2 and z -84, the cage's height and centre. The ramp spans the
            // same start and end.
            Ramp("MaintenanceStairRamp",V(4.7f,.05f,-80.1f),V(4.7f,-1.15f,-84),2.25f);Box("RearMaintenanceCage",V(0,-1.2f,-84),V(8,.22f,3.2f),iron,true);Box("MaintenanceCageRailW",V(-4,-.55f,-84),V(.16f,1.3f,3.2f),gold,true);Box("MaintenanceCageRailE",V(4,-.55f,-84),V(.16f,1.3f,3.2f),gold,true);Box("MaintenanceCageRailEnd",V(0,-.55f,-85.5f),V(8,1.3f,.16f),gold,true);PtLight("RearEmergencyRed",V(0,3.8f,-81.3f),.09f,new Color(1,.12f,.08f),2.1f,10);

            // NPC spawn points.
            _environmentNpcSpawns.AddRange(new[]{
                new Vector3(4.4f,0,20f),new Vector3(-3.5f,0,-18f),new Vector3(3.2f,0,-13f),
                new Vector3(-3.5f,0,-31.5f),new Vector3(0.8f,0,-22f),new Vector3(-4f,0,53f),
                new Vector3(-3.8f,0,-4f),new Vector3(-4.6f,0,-41f),new Vector3(4.5f,0,13f),new Vector3(3.5f,0,66f),
                new Vector3(2.8f,0,-42f),new Vector3(-1.3f,0,-4f),new Vector3(4.5f,0,4f),new Vector3(0,0,76f),new Vector3(0,0,58f),new Vector3(3.7f,0,53f),
                new Vector3(0,0,-31.5f),new Vector3(-4f,0,-70f),new Vector3(-3f,0,-53f),new Vector3(-4.4f,0,-36f),new Vector3(1f,0,-71f),new Vector3(4.5f,0,-7f),new Vector3(3.4f,0,-32f),
                new Vector3(0,0,-53f),new Vector3(3.4f,0,-37f),new Vector3(-2f,0,-22f),new Vector3(-1f,0,-37f),
                new Vector3(-3.5f,0,66f),new Vector3(-3.5f,0,72f),new Vector3(5.4f,0,-55.9f)
            });
        }
    }
}
