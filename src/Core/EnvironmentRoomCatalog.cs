/*
 * Holds a fixed table of named rooms for each environment key. Each room has a box, a review
 * position and a yaw, all built by the Room constructor from a few numbers. ForEnvironment is the
 * only way to read the table and returns the rooms for one key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    public static class EnvironmentRoomCatalog
    {
        /// <summary>
        /// Immutable once built: every field is readonly and set only by the constructor.
        /// </summary>
        public sealed class Room
        {
            public readonly string Name;
            public readonly Bounds Bounds;
            public readonly Vector3 ReviewPosition;
            public readonly float ReviewYaw;
            /// <summary>
            /// x and z are the room's centre and width and depth its full extents on those axes,
            /// since Bounds takes a centre and a size; floor is the floor height, and viewX and
            /// viewZ place the review point in the same world coordinates.
            /// </summary>
            public Room(string name, float x, float floor, float z, float width,
                float depth, float viewX, float viewZ, float yaw = 0f)
            {
                Name = name;
                // The box is always 3.4 tall, centred 1.5 above floor, so it runs from 0.2 below
                // the floor to 3.2 above it; Sky lounge (0, 7, -9, 24, 22) spans x -12 to 12, y
                // 6.8 to 10.2 and z -20 to 2.
                Bounds = new Bounds(
                    new Vector3(x, floor + 1.5f, z), new Vector3(width, 3.4f, depth));
                // The review point sits 1.15 above the floor regardless of room size; for Sky
                // lounge it is (1, 8.15, -18), inside that room's box.
                ReviewPosition = new Vector3(viewX, floor + 1.15f, viewZ);
                // Stored exactly as passed; when omitted it is 0, and the tables use values from 0
                // up to 330.
                ReviewYaw = yaw;
            }
        }
        /// <summary>
        /// Keys are matched exactly, case included, by the default string comparer. Within one
        /// environment, rooms at the same x and z are told apart by floor height, as the yacht's
        /// levels at -7, 0, 7 and 14 show; fractional and negative floors also occur.
        /// </summary>
        static readonly Dictionary<string, Room[]> Rooms = new Dictionary<string, Room[]>
        {
            ["yacht"] = new[]
            {
                new Room("Grand salon", 0, 0, 10, 32, 20, -2, 9, 0),
                new Room("Dining room", -4.5f, 0, 27, 23, 14, -7, 23, 0),
                new Room("Galley", 11.5f, 0, 27, 9, 14, 11, 24, 65),
                new Room("Piano bar", 0, 0, -13, 32, 26, 1, -16, 80),
                new Room("Library", -9.25f, 0, -33, 13.5f, 14, -7, -30, 190),
                new Room("Smoking room", 9.25f, 0, -33, 13.5f, 14, 7, -32, 160),
                new Room("Casino", 0, 0, 39, 32, 10, -2, 37, 70),
                new Room("Bow lounge", 0, 0, 49.5f, 32, 11, 0, 46, 0),
                new Room("Sky lounge", 0, 7, -9, 24, 22, 1, -18, 0),
                new Room("Fitness studio", -7, 7, 10, 10, 16, -6, 12, 195),
                new Room("Spa", 7, 7, 10, 10, 16, 5, 10, 55),
                new Room("Private study", -7, 7, 24, 10, 12, -5, 25, 230),
                new Room("Captain's cabin", 7, 7, 24, 10, 12, 5, 24, 135),
                new Room("Wheelhouse", 0, 7, 35, 24, 10, 0, 34, 0),
                new Room("Sun deck", 0, 14, 10, 24, 60, 0, 8, 0),
                new Room("Engine room", 0, -7, -29.5f, 32, 13, 0, -25, 180),
                new Room("Medical bay", -9.5f, -7, 16.5f, 13, 11, -7, 15, 270),
                new Room("Crew mess", -9.5f, -7, 28.5f, 13, 13, -5, 26, 290),
                new Room("Crew quarters", 9.5f, -7, 21, 13, 10, 8, 21, 90),
                new Room("Laundry", 9.5f, -7, 30.5f, 13, 9, 12, 28, 40),
                new Room("Guest cabins", 0, -7, -6, 32, 34, 0, -8, 0)
            },
            ["alpine_observatory"] = new[]
            {
                new Room("Cable railway", 0, 0, -50.5f, 30, 17, 1, -52, 325),
                new Room("Donor map room", 0, 0, -22.5f, 30, 17, 0, -24, 305),
                new Room("Generator gallery", -38, 0, -23, 14, 16, -36, -23, 270),
                new Room("Spectrograph clean room", -29.5f, 0, -4, 13, 18, -27, -5, 300),
                new Room("Service vestibule", -19, 0, -4, 8, 18, -18, -8, 0),
                new Room("Instrument hall", -5, 0, 1, 20, 30, -5, -5, 0),
                new Room("Optics laboratory", 10, 0, -5.5f, 10, 15, 9, -6, 130),
                new Room("Control room", 10, 0, 9, 10, 14, 9, 6, 60),
                new Room("Data server", 23.5f, 0, -6.5f, 17, 13, 22, -8, 270),
                new Room("Legal workroom", 23.5f, 0, 3.5f, 17, 7, 25, 3, 90),
                new Room("Plate archive", 23.5f, 0, 11.5f, 17, 9, 23, 10, 0),
                new Room("Telescope dome", 0, 0, 29, 27, 27, 4, 22, 330),
                new Room("Weather station", 38.5f, 0, 25.5f, 15, 17, 37, 23, 40)
            },
            ["art_deco_theatre"] = new[]
            {
                new Room("Grand lobby", 0, 0, -45, 72, 16, 0, -47, 0),
                new Room("Auditorium", 0, 0, -18, 54, 38, 0, -23, 0),
                new Room("Orchestra pit", 0, -1.3f, 4.5f, 28, 7, 0, 4.5f, 90),
                new Room("Lyric stage", 0, 0.25f, 19.5f, 48, 23, 0, 18, 180),
                new Room("Fly rail", -30.5f, 0.25f, 19.5f, 11, 23, -29, 17, 0),
                new Room("Prop vault", 30.5f, 0, 14.5f, 11, 13, 30, 12, 20),
                new Room("Dressing corridor", 30.5f, 0, 28, 11, 14, 30, 26, 0),
                new Room("Costume workroom", 26, 0, 42.5f, 20, 15, 28, 38, 20),
                new Room("Theatre archive", -29, 0, 42, 14, 16, -29, 39, 0),
                new Room("Dimmer room", -15.5f, 0, 42, 13, 16, -15, 38, 0),
                new Room("Projection booth", 0, 4.6f, -30, 20, 10, -4, -30, 90),
                new Room("Lower crossover", 0, -3.2f, 21, 48, 14, 0, 19, 90)
            },
            ["desert_excavation"] = new[]
            {
                new Room("Operations camp", 0, 0, -43, 18, 10, 0, -47, 0),
                new Room("Mess tent", -32, 0, -31, 20, 15, -31, -33, 0),
                new Room("Flight shed", -52, 0, -26, 16, 18, -49, -30, 320),
                new Room("Drone control", -13, 0, -30, 16, 14, -13, -32, 0),
                new Room("Epigraphy workshop", -31, 0, -8, 21, 16, -31, -10, 0),
                new Room("Archive trailer", -51, 0, -5, 16, 14, -49, -3, 230),
                new Room("Remains clinic", 11, 0, -28, 12, 14, 11, -29, 325),
                new Room("Intake laboratory", 29, 0, -29, 20, 16, 29, -31, 20),
                new Room("Glass tomb pavilion", 0, 0, 16, 24, 18, 0, 10, 0),
                new Room("Survey route", -31, 0, 22, 23, 16, -32, 22, 270),
                new Room("Meridian freight", 36, 0, -6, 22, 17, 33, -10, 20)
            },
            ["sleeper_train"] = new[]
            {
                new Room("Cab and converter", 0, 0, 72, 14, 16, 4.5f, 74, 340),
                new Room("Telephone salon", 0, 0, 54, 14, 16, 0, 55, 0),
                new Room("First class sleeper", 0, 0, 36, 14, 16, -1, 36, 270),
                new Room("Compartment four", 0, 0, 18, 14, 16, -0.5f, 18, 270),
                new Room("Sleeper and pantry", 0, 0, 0, 14, 16, -1, 4.3f, 270),
                new Room("Conductor and baggage", 0, 0, -18, 14, 16, 4, -17, 280),
                new Room("Dining car", 0, 0, -33, 14, 10, 0, -30, 180),
                new Room("Kitchen", 0, 0, -41, 14, 6, 3, -41, 270),
                new Room("Bar lounge", 0, 0, -54, 14, 16, 1, -51, 200),
                new Room("Observation salon", 0, 0, -72, 14, 16, 3, -73, 300)
            },
            ["venetian_palazzo"] = new[]
            {
                new Room("Arrival gallery", 0, 0, -27, 28, 26, 0, -26, 0),
                new Room("Courtyard", 0, 0, 0, 28, 28, 6, 4, 315),
                new Room("Auction ballroom", -27, 0, -7, 26, 44, -24, -7, 200),
                new Room("Chapel archive", -27, 0, -34.5f, 26, 11, -26, -33, 180),
                new Room("Dry map room", -27, 0, 27.5f, 26, 25, -27, 24, 330),
                new Room("Authentication gallery", 27, 0, -9, 26, 40, 25, -12, 0),
                new Room("Mirrored salon", 27, 0, 16, 26, 10, 25, 16, 90),
                new Room("Register vault", 27, 0, 30.5f, 26, 19, 24, 29, 120),
                new Room("Loading bay", 27, 0, -34.5f, 26, 11, 27, -33, 90),
                new Room("Manuscript room", -24, 7, 29, 32, 22, -26, 25, 0),
                new Room("Tidal archive", -27, -6, 25, 26, 30, -25, 24, 270),
                new Room("Flood machinery", 0, -6, 27, 27, 26, 0, 25, 45)
            }
        };
        /// <summary>
        /// Returns the shared array for the key, so callers see rooms in listed order and get the
        /// same instance on every call; an unknown key yields an empty list rather than null.
        /// </summary>
        public static IReadOnlyList<Room> ForEnvironment(string key)
        {
            // A null key makes TryGetValue throw ArgumentNullException instead of falling back to
            // the empty list.
            return Rooms.TryGetValue(key, out Room[] rooms) ? rooms : System.Array.Empty<Room>();
        }
    }
}
