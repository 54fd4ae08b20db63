// The start: does the Unity player's part for the game's scene and no more. It makes
// the GameObject that holds Futile and TRGame, then runs the player loop, one command a
// line from standard input (see README): screen, tap, drag, key, type, wait, pause,
// resume, quit.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        string dataDir = "PlayerData";
        // The loop stops one short of the end, so a "--data" given as the last argument has no
        // value and is ignored. If "--data" is given more than once, the last one wins.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") dataDir = args[i + 1];
        }
        // --editor runs the game as in the Unity editor, where its cheat keys work, on a desktop (no on-screen keyboard)
        if (Array.IndexOf(args, "--editor") >= 0)
        {
            // These are set before Boot and before the scene is made, so the game sees an editor
            // desktop from its first frame.
            Application.platform = RuntimePlatform.OSXEditor;
            Application.isEditor = true;
            SystemInfo.deviceType = DeviceType.Desktop;
        }
        UnityPlayer.Boot(dataDir);
        GameObject scene = new GameObject("Futile");
        scene.AddComponent<Futile>();
        scene.AddComponent<TRGame>();
        // One frame runs before any input is read, so the scene is running before the first
        // command arrives.
        UnityPlayer.Frame();

        string line;
        while (!UnityPlayer.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and "#" lines are not echoed and run no frame.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // Quit returns straight away, with no further frame.
            if (!Run(line)) return 0;
            UnityPlayer.Frame();
        }
        // the end of input closes the app, as quit does
        if (!UnityPlayer.quitRequested)
        {
            // End of input pauses the app as quit does. A quit the game asked for itself sends
            // nothing here.
            UnityPlayer.Send("OnApplicationPause", true);
        }
        return 0;
    }

    // the command's word i as a number; false when it is missing or not a number
    static bool Num(string[] w, int i, out float v)
    {
        v = 0;
        return i < w.Length && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    // screen points (origin at the centre) to Unity's pixels (origin bottom left)
    static Vector2 Pixels(float x, float y)
    {
        // Example with halfWidth 240 and displayScale 2: x -240 becomes pixel 0, and x 0 becomes
        // pixel 480.
        return new Vector2((x + Futile.screen.halfWidth) * Futile.displayScale, (y + Futile.screen.halfHeight) * Futile.displayScale);
    }

    static void Touch(float x, float y, TouchPhase phase)
    {
        // Each phase gets a frame of its own, so Began and Ended never reach the game in the same
        // frame.
        UnityPlayer.Touch(Pixels(x, y), phase);
        UnityPlayer.Frame();
    }

    // false to end
    static bool Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The line is trimmed and not empty, so w[0] always exists. rest is the text after the
        // command word, inner spaces kept: "tap Depart now" gives "Depart now".
        string rest = line.Length > w[0].Length ? line.Substring(w[0].Length + 1) : string.Empty;
        switch (w[0])
        {
            case "screen":
                foreach (string l in FScreenDump.Describe()) Console.WriteLine(l);
                foreach (string l in AudioSource.Describe()) Console.WriteLine(l);
                return true;
            case "tap":
                Vector2 p;
                // Exactly two numbers are taken as a point. Anything else is looked up as a name
                // on screen.
                if (w.Length == 3 && Num(w, 1, out p.x) && Num(w, 2, out p.y)) { }
                else if (!FScreenDump.Find(rest, out p))
                {
                    Console.WriteLine("nothing named " + rest + " on screen");
                    return true;
                }
                Console.WriteLine("tapped " + rest + " at " + p.x.ToString("0.#", CultureInfo.InvariantCulture) + "," + p.y.ToString("0.#", CultureInfo.InvariantCulture));
                Touch(p.x, p.y, TouchPhase.Began);
                Touch(p.x, p.y, TouchPhase.Ended);
                return true;
            case "drag":
                float x1, y1, x2, y2;
                if (!Num(w, 1, out x1) || !Num(w, 2, out y1) || !Num(w, 3, out x2) || !Num(w, 4, out y2))
                {
                    Console.WriteLine("drag takes X1 Y1 X2 Y2");
                    return true;
                }
                Touch(x1, y1, TouchPhase.Began);
                // Five moves, the last one on the end point. Dragging x from 0 to 100 gives moves
                // at 20, 40, 60, 80 and 100.
                for (int i = 1; i <= 5; i++) Touch(x1 + (x2 - x1) * i / 5, y1 + (y2 - y1) * i / 5, TouchPhase.Moved);
                Touch(x2, y2, TouchPhase.Ended);
                return true;
            case "key":
                // "Shift+" is 6 characters long. The rest must be spelled as a KeyCode name, for
                // example "Shift+A".
                bool shift = rest.StartsWith("Shift+");
                KeyCode key;
                if (Enum.TryParse(shift ? rest.Substring(6) : rest, out key)) UnityPlayer.KeyDown(key, shift);
                else Console.WriteLine("unknown key: " + rest);
                return true;
            case "type":
                // Only the two-character escapes \n and \b turn into newline and backspace. Other
                // backslashes stay as typed.
                UnityPlayer.Type(rest.Replace("\\n", "\n").Replace("\\b", "\b"));
                return true;
            case "wait":
                float seconds;
                if (!Num(w, 1, out seconds))
                {
                    Console.WriteLine("wait takes SECONDS");
                    return true;
                }
                Stopwatch clock = Stopwatch.StartNew();
                // The loop runs at 60 frames a second and does frames - 1 of them; Main runs the
                // last one. "wait 2" gives 119 frames here and 1 after.
                int frames = (int)(seconds * 60);
                for (int i = 1; i < frames && !UnityPlayer.quitRequested; i++)
                {
                    UnityPlayer.Frame();
                    // Frame i is due at i/60 seconds, so frame 30 is due at 500 ms. When behind,
                    // the loop does not sleep and does not skip frames.
                    int ahead = (int)(i * 1000 / 60 - clock.ElapsedMilliseconds);
                    if (ahead > 0) Thread.Sleep(ahead);
                }
                return true;
            case "pause":
            case "resume":
                // pause and resume send the same message: true for pause, false for resume.
                UnityPlayer.Send("OnApplicationPause", w[0] == "pause");
                return true;
            case "quit":
                UnityPlayer.Send("OnApplicationPause", true);
                return false;
            default:
                Console.WriteLine("unknown command: " + w[0]);
                return true;
        }
    }
}
