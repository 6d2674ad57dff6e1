using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// Plays the engine player's part: settings, the stand-in servers on loopback, the scenes, the
/// frame loop, and typed commands from standard input (one per line):
///   wait SECONDS | frames N | click TEXT[#N] | key [ctrl+]KEY | type OLD[#N] NEW | slide N VALUE | drag X Y DX DY | screen | quit
/// (#N: the Nth control of the frame with that text). End of input ends the run.
/// </summary>
public static class Program
{
    static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    public static int Main(string[] args)
    {
        Settings settings = Settings.Load(args);
        if (!string.IsNullOrEmpty(settings.PrefsFile)) {
            Environment.SetEnvironmentVariable("GAME_PREFS_FILE", settings.PrefsFile);
        }
        if (!string.IsNullOrEmpty(settings.DataPath)) {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", settings.DataPath);
        }
        if (settings.Debug) {
            Environment.SetEnvironmentVariable("JCS_LOG_DEBUG", "1");
        }
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Scenes.Setup(settings);
        Console.WriteLine("Seed: {0} (--seed={0} replays this run)", settings.Seed);
        Engine.LoadScene(settings.TestPlay ? Scenes.TestPlayScene : Scenes.BootScene);

        bool realTime = settings.RealTime == "on" || (settings.RealTime == "auto" && !Console.IsInputRedirected);
        Thread reader = new Thread(ReadInput);
        reader.IsBackground = true;
        reader.Start();

        try {
            Loop(realTime);
        } finally {
            Servers.Stop();
        }
        return 0;
    }

    static void ReadInput()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null) {
            lines.Add(line);
        }
        lines.CompleteAdding();
    }

    static void Loop(bool realTime)
    {
        Stopwatch clock = Stopwatch.StartNew();
        double frameEnd = 0;
        while (!Engine.QuitRequested) {
            string line;
            if (realTime) {
                // between commands, frames run at the pace of the simulated clock
                if (!lines.TryTake(out line)) {
                    if (lines.IsCompleted) {
                        break;
                    }
                    Engine.Step();
                    frameEnd += 0.02;
                    double ahead = frameEnd - clock.Elapsed.TotalSeconds;
                    if (ahead > 0) {
                        Thread.Sleep(TimeSpan.FromSeconds(ahead));
                    } else if (ahead < -0.5) {
                        frameEnd = clock.Elapsed.TotalSeconds;
                    }
                    continue;
                }
            } else {
                try {
                    line = lines.Take();
                } catch (InvalidOperationException) {
                    break;  // end of input
                }
            }
            if (!Execute(line)) {
                break;
            }
            frameEnd = clock.Elapsed.TotalSeconds;
        }
        if (!Engine.QuitRequested) {
            // the player window closes: the game gets OnApplicationQuit
            Application.Quit();
            Engine.Step();
        }
    }

    /// <summary>Runs one command; false ends the run.</summary>
    public static bool Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) {
            return true;
        }
        List<string> words = Split(line);
        string cmd = words[0].ToLowerInvariant();
        try {
            switch (cmd) {
                case "wait":
                    RunFrames((int)Math.Ceiling(Float(words, 1) / 0.02 - 1e-6));
                    break;
                case "frames":
                    RunFrames((int)Float(words, 1));
                    break;
                case "click":
                    GUIHost.Click(Rest(line, words, 1));
                    Engine.Step();
                    break;
                case "key":
                    Engine.PressKey(Rest(line, words, 1).ToLowerInvariant());
                    Engine.Step();
                    break;
                case "type":
                    if (words.Count < 3) {
                        throw new FormatException("type OLD NEW");
                    }
                    GUIHost.Type(words[1], words[2]);
                    Engine.Step();
                    break;
                case "slide":
                    GUIHost.Slide((int)Float(words, 1), Float(words, 2));
                    Engine.Step();
                    break;
                case "drag":
                    Drag(Float(words, 1), Float(words, 2), Float(words, 3), Float(words, 4));
                    break;
                case "screen":
                    Console.Write(GUIHost.Screen());
                    Console.Out.Flush();
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("Unknown command: {0} (wait SECONDS, frames N, click TEXT[#N], key [ctrl+]KEY, type OLD[#N] NEW, slide N VALUE, drag X Y DX DY, screen, quit)", words[0]);
                    break;
            }
        } catch (FormatException e) {
            Console.WriteLine("Bad command '{0}': {1}", line, e.Message);
        } catch (ArgumentOutOfRangeException) {
            Console.WriteLine("Bad command '{0}': missing value", line);
        }
        Console.Out.Flush();
        return true;
    }

    /// <summary>Runs frames; the game's own Quit ends them early, as it ends the player.</summary>
    static void RunFrames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++) {
            Engine.Step();
        }
    }

    /// <summary>The left button pressed at (x, y) in screen pixels, moved by (dx, dy) over five frames, released.</summary>
    static void Drag(float x, float y, float dx, float dy)
    {
        Vector2 at = new Vector2(x, y);
        GUIHost.MouseEvent(EventType.MouseDown, at, Vector2.zero);
        Engine.Step();
        for (int i = 1; i <= 5; i++) {
            Vector2 next = new Vector2(x + dx * i / 5, y + dy * i / 5);
            GUIHost.MouseEvent(EventType.MouseDrag, next, new Vector2(next.x - at.x, next.y - at.y));
            at = next;
            Engine.Step();
        }
        GUIHost.MouseEvent(EventType.MouseUp, at, Vector2.zero);
        Engine.Step();
    }

    static float Float(List<string> words, int index)
    {
        return float.Parse(words[index], CultureInfo.InvariantCulture);
    }

    /// <summary>The text after the command word: a quoted word, else the rest of the line as typed.</summary>
    static string Rest(string line, List<string> words, int index)
    {
        if (words.Count <= index) {
            throw new FormatException("missing text");
        }
        string trimmed = line.Substring(words[0].Length).Trim();
        if (trimmed.StartsWith("\"")) {
            return words[index];
        }
        return trimmed;
    }

    /// <summary>Splits on blanks; "double quotes" keep blanks inside one word (""#2 is the word #2 after an empty text).</summary>
    static List<string> Split(string line)
    {
        List<string> words = new List<string>();
        int i = 0;
        while (i < line.Length) {
            while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
            if (i >= line.Length) break;
            if (line[i] == '"') {
                int end = line.IndexOf('"', i + 1);
                if (end < 0) end = line.Length;
                string quoted = line.Substring(i + 1, end - i - 1);
                i = Math.Min(end + 1, line.Length);
                int rest = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
                words.Add(quoted + line.Substring(rest, i - rest));
            } else {
                int start = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
                words.Add(line.Substring(start, i - start));
            }
        }
        return words;
    }
}
