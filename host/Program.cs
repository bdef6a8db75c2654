// The example that does Unity's part: creates the scene, steps its frames in real time (about 30 fps),
// hands the player's typed commands (one a line on standard input) to the engine stand-in and prints
// the screen as text. Without MURDER_MYSTERY_API_URL / --api-url it starts the game server stand-in.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using MurderMystery.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;

if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(GameServerStandIn.ApiUrlVariable)) && !args.Contains("--api-url"))
    Environment.SetEnvironmentVariable(GameServerStandIn.ApiUrlVariable, GameServerStandIn.Start());

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Add(line);
    lines.Add("quit");
}) { IsBackground = true }.Start();
// Ctrl+C and SIGTERM quit too (the in-process server's console lifetime would otherwise swallow them).
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, _ => lines.Add("quit"));
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => lines.Add("quit"));

var clock = Stopwatch.StartNew();
var next = TimeSpan.Zero;
void Frame()
{
    Engine.Step();
    next += TimeSpan.FromSeconds(Engine.Settings.FrameDelta);
    var delay = next - clock.Elapsed;
    if (delay > TimeSpan.Zero) Thread.Sleep(delay);
    else if (delay < TimeSpan.FromSeconds(-1)) next = clock.Elapsed;
}
void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

Engine.Boot(() => new GameObject("PrototypeSceneBuilder").AddComponent<PrototypeSceneBuilder>());
while (true)
{
    if (!lines.TryTake(out var line)) { Frame(); continue; }
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    string command = words.Length > 0 ? words[0].ToLowerInvariant() : "", rest = words.Length > 1 ? words[1].Trim() : "";
    if (command == "quit") break;
    switch (command)
    {
        case "": break;
        case "screen":
            foreach (var text in UIDriver.Screen()) Console.WriteLine(text);
            break;
        case "click":
            if (!UIDriver.Click(rest)) Console.WriteLine($"no button '{rest}'");
            break;
        case "type":
            // The field may be quoted when its name or placeholder holds spaces: type "Display name" Ada
            int split = rest.StartsWith('"') ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
            string field = split > 0 ? rest[..split].Trim('"') : rest, value = split > 0 ? rest[split..].Trim() : "";
            if (!UIDriver.Type(field, value)) Console.WriteLine($"no input field '{field}'");
            break;
        case "key":
            var keyArgs = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (keyArgs.Length == 0 || !TryKey(keyArgs[0], out var key)) { Console.WriteLine($"no key '{rest}'"); break; }
            int hold = keyArgs.Length > 1 && int.TryParse(keyArgs[1], out var n) && n > 0 ? n : 1;
            InputHost.Press(key);
            Frames(hold);
            InputHost.Release(key);
            break;
        case "mouse":
            var delta = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (delta.Length != 2 || !TryFloat(delta[0], out var dx) || !TryFloat(delta[1], out var dy))
            { Console.WriteLine("usage: mouse <dx> <dy>"); break; }
            // The game's camera looks with the mouse while its right button is held: held for this frame.
            InputHost.HoldRightButton(true);
            InputHost.SetMouseDelta(new Vector2(dx, dy));
            Frame();
            InputHost.HoldRightButton(false);
            break;
        case "drag":
            // drag <object> <dx> <dy> [frames]: the object's name may hold spaces ("Swipe to look").
            var dragArgs = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            int dragFrames = 10;
            if (dragArgs.Count >= 4 && int.TryParse(dragArgs[^1], out var f) && f > 0 && TryFloat(dragArgs[^2], out _) && TryFloat(dragArgs[^3], out _))
            { dragFrames = f; dragArgs.RemoveAt(dragArgs.Count - 1); }
            if (dragArgs.Count < 3 || !TryFloat(dragArgs[^2], out var ddx) || !TryFloat(dragArgs[^1], out var ddy))
            { Console.WriteLine("usage: drag <object> <dx> <dy> [frames]"); break; }
            string dragged = string.Join(" ", dragArgs.Take(dragArgs.Count - 2)).Trim('"');
            if (!UIDriver.Drag(dragged, new Vector2(ddx, ddy), dragFrames, Frame)) Console.WriteLine($"no object '{dragged}'");
            break;
        case "tap":
            var point = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (point.Length != 2 || !TryFloat(point[0], out var px) || !TryFloat(point[1], out var py))
            { Console.WriteLine("usage: tap <x> <y>"); break; }
            if (!UIDriver.Tap(new Vector2(px, py), Frame)) Console.WriteLine($"nothing to tap at {px} {py}");
            break;
        case "wait":
            if (!TryFloat(rest, out var seconds) || seconds < 0)
            { Console.WriteLine("usage: wait <seconds>"); break; }
            Frames((int)Math.Round(seconds / Engine.Settings.FrameDelta));
            break;
        default:
            Console.WriteLine($"unknown command '{command}' (screen, click, type, key, mouse, drag, tap, wait, quit)");
            break;
    }
    Frame();
}

static bool TryFloat(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

static bool TryKey(string name, out Key key)
{
    name = name.ToLowerInvariant() switch
    {
        "up" or "down" or "left" or "right" => name + "Arrow",
        "shift" or "ctrl" or "alt" => "Left" + name,
        "esc" => "Escape",
        "return" => "Enter",
        var d when d.Length == 1 && char.IsDigit(d[0]) => "Digit" + d,
        _ => name,
    };
    return Enum.TryParse(name, true, out key) && !int.TryParse(name, out _);
}

/// <summary>Starts the game server stand-in (stubs/GameServer) inside this process on a free loopback port.</summary>
public static class GameServerStandIn
{
    /// <summary>The setting the game reads for its API base URL.</summary>
    public const string ApiUrlVariable = "MURDER_MYSTERY_API_URL";

    /// <summary>Runs the server's entry point on a background thread, waits until it accepts connections
    /// and returns its API base URL (http://127.0.0.1:PORT/api/v1).</summary>
    public static string Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        Exception failure = null;
        string[] serverArgs =
        {
            "--urls", $"http://127.0.0.1:{port}",
            "--Logging:LogLevel:Default=Warning", "--Logging:Console:LogToStandardErrorThreshold=Trace",
        };
        var thread = new Thread(() =>
        {
            try { Assembly.Load("GameServer").EntryPoint.Invoke(null, new object[] { serverArgs }); }
            catch (Exception e) { failure = e; }
        }) { IsBackground = true, Name = "GameServer" };
        thread.Start();

        var deadline = Stopwatch.StartNew();
        while (deadline.Elapsed < TimeSpan.FromSeconds(30))
        {
            if (!thread.IsAlive) throw new InvalidOperationException("The game server stand-in stopped.", failure);
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return $"http://127.0.0.1:{port}/api/v1";
            }
            catch (SocketException) { Thread.Sleep(50); }
        }
        throw new TimeoutException("The game server stand-in did not answer on port " + port + ".");
    }
}
