using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// The runner's settings: read from a small ini file (key = value, # comments), then from
/// command-line flags (--key=value or --key value) which win. See README.md.
/// </summary>
public class Settings
{
    /// <summary>PlayerPrefs file; empty keeps GAME_PREFS_FILE or the stand-in's default.</summary>
    public string PrefsFile = "";

    /// <summary>Start the game-server stand-in (and its master server) in this process.</summary>
    public bool GameServer = true;
    /// <summary>Loopback address the stand-in game server and master server answer on.</summary>
    public string GameServerAddress = "127.0.0.1";
    public int GameServerPort = 25002;
    public int MasterServerPort = 23457;

    /// <summary>Start the web-service stand-in on 127.0.0.1; port 0 takes a free port.</summary>
    public bool WebService = true;
    public int WebServicePort = 0;
    /// <summary>Set when the web service runs: its base URL, handed to WebAccess by the startup scene.</summary>
    public string WebServiceURL = "";

    /// <summary>GameManager.startPlaySession / playSessionID: run the scripted play session of the startup scene.</summary>
    public bool PlaySession = false;
    public int PlaySessionID = 0;
    /// <summary>GameManager.isTestPlay.</summary>
    public bool TestPlay = false;
    /// <summary>Application.dataPath (screenshots go to its screenshots folder); empty: "Data" next to the program.</summary>
    public string DataPath = "";

    /// <summary>on: frames run in real time between commands; off: only as commands say; auto: on for a keyboard, off for piped input.</summary>
    public string RealTime = "auto";

    /// <summary>Random.seed at the start: from the clock unless a seed setting replays a run (code that makes its own Settings, as tests do, keeps 0).</summary>
    public int Seed = 0;

    /// <summary>Print debug log lines too (JCsLogger debug level).</summary>
    public bool Debug = false;

    public static Settings Load(string[] args)
    {
        Settings s = new Settings { Seed = (int)DateTime.Now.Ticks };
        Dictionary<string, string> flags = ParseArgs(args);
        string file;
        if (!flags.TryGetValue("settings", out file)) {
            file = Path.Combine(AppContext.BaseDirectory, "settings.ini");
            if (!File.Exists(file)) {
                file = Path.Combine("example", "settings.ini");
            }
        }
        if (File.Exists(file)) {
            foreach (string raw in File.ReadAllLines(file)) {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(";")) {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) {
                    continue;
                }
                s.Set(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
        } else if (flags.ContainsKey("settings")) {
            Console.Error.WriteLine("Settings file not found: " + file);
        }
        // the environment names the prefs file unless a flag does
        string envPrefs = Environment.GetEnvironmentVariable("GAME_PREFS_FILE");
        if (!string.IsNullOrEmpty(envPrefs)) {
            s.PrefsFile = envPrefs;
        }
        foreach (KeyValuePair<string, string> kv in flags) {
            if (kv.Key != "settings") {
                s.Set(kv.Key, kv.Value);
            }
        }
        return s;
    }

    static Dictionary<string, string> ParseArgs(string[] args)
    {
        Dictionary<string, string> flags = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++) {
            string a = args[i];
            if (!a.StartsWith("--")) {
                Console.Error.WriteLine("Ignoring argument: " + a);
                continue;
            }
            a = a.Substring(2);
            int eq = a.IndexOf('=');
            if (eq >= 0) {
                flags[a.Substring(0, eq)] = a.Substring(eq + 1);
            } else if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) {
                flags[a] = args[++i];
            } else {
                flags[a] = "on";
            }
        }
        return flags;
    }

    public void Set(string key, string value)
    {
        switch (key.ToLowerInvariant()) {
            case "prefs": PrefsFile = value; break;
            case "gameserver": GameServer = Bool(value); break;
            case "gameserver.address": GameServerAddress = value; break;
            case "gameserver.port": GameServerPort = Int(value); break;
            case "masterserver.port": MasterServerPort = Int(value); break;
            case "webservice": WebService = Bool(value); break;
            case "webservice.port": WebServicePort = Int(value); break;
            case "playsession": PlaySession = Bool(value); break;
            case "playsession.id": PlaySessionID = Int(value); break;
            case "testplay": TestPlay = Bool(value); break;
            case "datapath": DataPath = value; break;
            case "realtime": RealTime = value.ToLowerInvariant(); break;
            case "debug": Debug = Bool(value); break;
            case "seed": if (value != "") Seed = Int(value); break;
            default: Console.Error.WriteLine("Unknown setting: " + key); break;
        }
    }

    static bool Bool(string v)
    {
        v = v.ToLowerInvariant();
        return v == "on" || v == "true" || v == "yes" || v == "1";
    }

    static int Int(string v)
    {
        return int.Parse(v, CultureInfo.InvariantCulture);
    }
}
