// The start: does the Unity player's part for the game in src/ (registers the scenes, runs frames, feeds input).
// Nothing is drawn and nothing is heard: the screen is a text listing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Parses the options, registers the scenes, then runs a frame loop. Each pass of the loop does
/// three things in order: due releases, then that frame's scripted input events, then one RunFrames
/// call.
/// </summary>
internal static class Program
{
    // Each scene holds a Main Camera and the scene's own setup component from src/.
    private static readonly (string scene, string setup)[] Scenes =
    {
        ("MainMenuScene", "StageSelectionSetup"),
        ("ShootingScene", "ShootingSceneSetup"),
        ("MagazineLoadingScene", "MagazineLoadingScreen"),
        ("GalleryScene", "MagazineGalleryUI"),
    };

    private static int Main(string[] args)
    {
        // Defaults are the main menu, 600 frames (10 s at the 60 per second the start message
        // divides by), no input script or prefs file, seed 0 and no final listing.
        string scene = "MainMenuScene", input = null, prefs = null;
        int frames = 600, seed = 0;
        bool screen = false;
        for (int i = 0; i < args.Length; i++)
        {
            // Each option that takes a value reads the next argument through ++i. An unknown
            // argument prints the usage and returns exit code 2 before anything is set up.
            switch (args[i])
            {
                case "--scene": scene = args[++i]; break;
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--input": input = args[++i]; break;
                case "--prefs": prefs = args[++i]; break;
                case "--seed": seed = int.Parse(args[++i]); break;
                case "--screen": screen = true; break;
                default:
                    Console.Error.WriteLine("usage: host [--scene NAME] [--frames N] [--input FILE] [--prefs FILE] [--seed N] [--screen]");
                    return 2;
            }
        }

        // Reset runs before registration and the scene check, so every run starts from the given
        // prefs file and seed.
        StandIn.Reset(prefsFile: prefs, seed: seed);
        RegisterScenes();
        // A scene is known only if RegisterScenes registered it, so a setup type not found in the
        // Game assembly makes its scene unknown here.
        if (!StandIn.HasScene(scene))
        {
            Console.Error.WriteLine($"Unknown scene '{scene}'. Registered scenes: {string.Join(", ", StandIn.RegisteredScenes)}");
            return 2;
        }

        // Without --input the event table is empty and the loop only runs frames.
        SortedDictionary<int, List<string[]>> events = input != null ? ReadInput(input) : new SortedDictionary<int, List<string[]>>();
        Console.WriteLine($"[Host] Loading {scene}, running {frames} frames ({frames / 60f:0.##} s)");
        StandIn.LoadScene(scene);
        // Releases are actions due on a later frame. The tap and click events add them to let go
        // of a key or button one frame after pressing it.
        var releases = new List<(int frame, Action action)>();
        for (int frame = 1; frame <= frames; frame++)
        {
            bool listNow = false;
            // Due releases run before this frame's events, so a key tapped on frame 10 is up for
            // frame 11 and can be pressed again by an event on frame 11.
            foreach (var r in releases.FindAll(r => r.frame == frame)) r.action();
            releases.RemoveAll(r => r.frame == frame);
            if (events.TryGetValue(frame, out List<string[]> list))
                foreach (string[] e in list) listNow |= Apply(e, frame, releases);
            StandIn.RunFrames(1);
            if (listNow) PrintScreen(frame);
            // On quit, frames becomes the last frame run, so the final listing and the done
            // message report where the run stopped.
            if (StandIn.HasQuit) { frames = frame; break; }
        }
        if (screen) PrintScreen(frames);
        Console.WriteLine($"[Host] Done after {frames} frames");
        return 0;
    }

    private static void RegisterScenes()
    {
        foreach (var (scene, setup) in Scenes)
        {
            // The type is looked up in the assembly named Game. An entry whose type is not found
            // is skipped, so its scene never gets registered.
            Type setupType = Type.GetType(setup + ", Game");
            if (setupType == null) continue;
            // The factory runs on each load of the scene and builds a fresh orthographic camera at
            // z = -10 with size 5, which is 10 world units tall. It then builds an object named
            // after the setup type that carries that component.
            StandIn.RegisterScene(scene, () =>
            {
                var cam = new GameObject("Main Camera");
                cam.tag = "MainCamera";
                Camera c = cam.AddComponent<Camera>();
                c.orthographic = true;
                c.orthographicSize = 5f;
                cam.transform.position = new Vector3(0, 0, -10);
                new GameObject(setup).AddComponent(setupType);
            });
        }
    }

    // One event per line: FRAME down|up|tap KEY, FRAME mouse|click X Y, FRAME scroll DY, FRAME screen. '#' starts a comment.
    private static SortedDictionary<int, List<string[]>> ReadInput(string path)
    {
        var events = new SortedDictionary<int, List<string[]>>();
        foreach (string raw in File.ReadAllLines(path))
        {
            // Text after the first '#' is dropped, so a line holding only a comment becomes empty
            // and is skipped.
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            // Null separators split on whitespace. parts[0] is the frame, parts[1] the kind and
            // the rest its arguments. A non-numeric frame throws FormatException.
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int frame = int.Parse(parts[0]);
            // Events of one frame keep their file order, while the sorted keys let frames appear
            // in any order in the file.
            if (!events.TryGetValue(frame, out List<string[]> list)) events[frame] = list = new List<string[]>();
            list.Add(parts);
        }
        return events;
    }

    private static bool Apply(string[] e, int frame, List<(int, Action)> releases)
    {
        // Numbers parse with the invariant culture, so '.' is the decimal point whatever the
        // machine's locale.
        float F(int i) => float.Parse(e[i], CultureInfo.InvariantCulture);
        switch (e[1])
        {
            case "down": StandIn.KeyDown(e[2]); break;
            case "up": StandIn.KeyUp(e[2]); break;
            case "tap":
                StandIn.KeyDown(e[2]);
                string key = e[2];
                // The release runs at the start of the next frame's pass, before that frame's
                // events.
                releases.Add((frame + 1, () => StandIn.KeyUp(key)));
                break;
            case "mouse": StandIn.MoveMouse(F(2), F(3)); break;
            case "click":
                StandIn.MoveMouse(F(2), F(3));
                StandIn.MouseButton(true);
                // A click moves the pointer, holds the button for this one frame and lets go at
                // the start of the next.
                releases.Add((frame + 1, () => StandIn.MouseButton(false)));
                break;
            case "scroll": StandIn.Scroll(F(2)); break;
            // A screen event returns before the echo below, so it is never logged; it only asks
            // Main for a listing.
            case "screen": return true;
            // Main does not catch this, so an unknown kind ends the run.
            default: throw new FormatException("Unknown input event: " + string.Join(" ", e));
        }
        // The echo skips e[0], since the frame number is already printed in the prefix.
        Console.WriteLine($"[Host] frame {frame}: {string.Join(" ", e, 1, e.Length - 1)}");
        return false;
    }

    private static void PrintScreen(int frame)
    {
        Console.WriteLine($"[Host] Screen at frame {frame}:");
        Console.Write(StandIn.ListScreen());
    }
}
