// Stands in for the game's web service (play sessions, hi-scores, session checks, player names):
// HttpListener on 127.0.0.1, in memory. Protocol: the paths and fields handled below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class WebServiceStandIn : IDisposable
{
    private class HiScore
    {
        public float time;
    }

    private readonly HttpListener listener = new HttpListener();
    private readonly Thread thread;
    private readonly object sync = new object();

    private int lastLoggingID;
    private readonly Dictionary<int, int[]> playSessions = new Dictionary<int, int[]>();     // loggingID -> gameType, playerID, status, seconds
    private readonly Dictionary<string, List<HiScore>> hiScores = new Dictionary<string, List<HiScore>>();
    private readonly Dictionary<int, string> playerNames = new Dictionary<int, string>();
    private readonly HashSet<int> registeredPlayerIDs = new HashSet<int>();

    // port 0: a free port on 127.0.0.1 is picked
    public WebServiceStandIn(int port)
    {
        if (port == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        thread = new Thread(Serve) { IsBackground = true, Name = "WebServiceStandIn" };
        thread.Start();
    }

    // with the trailing slash, e.g. http://127.0.0.1:8765/
    public string BaseUrl { get; private set; }

    // a test's own setup only: session checks then answer RegisteredUser for this player (never more)
    public void RegisterUser(int playerID)
    {
        lock (sync) registeredPlayerIDs.Add(playerID);
    }

    public void Dispose()
    {
        try { listener.Stop(); listener.Close(); } catch (Exception) { }
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        string query = context.Request.Url.Query;
        Parse(query.StartsWith("?") ? query.Substring(1) : query, form);
        if (context.Request.HasEntityBody)
        {
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                Parse(reader.ReadToEnd(), form);
        }
        string path = context.Request.Url.AbsolutePath.Trim('/');
        int status = 200;
        string text;
        try
        {
            lock (sync) text = Handle(path, form);
            if (text == null) { status = 404; text = "Not Found"; }
        }
        catch (FormatException e)
        {
            status = 400;
            text = e.Message;
        }
        byte[] body = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private string Handle(string path, Dictionary<string, string> form)
    {
        switch (path)
        {
            case "playsession":
            {
                int playerID = Int(form, "playerID");
                string playerName = Str(form, "playerName");
                lastLoggingID++;
                playSessions[lastLoggingID] = new int[] { Int(form, "gameType"), playerID, 0, 0 };
                if (playerName.Length > 0 && !NameTaken(playerID, playerName)) playerNames[playerID] = playerName;
                return lastLoggingID.ToString(CultureInfo.InvariantCulture);
            }
            case "playsessionstatus":
            {
                int[] session;
                if (!playSessions.TryGetValue(Int(form, "loggingID"), out session)) return "ERROR Unknown play session";
                session[2] = Int(form, "status");
                session[3] = Int(form, "seconds");
                return "OK";
            }
            case "hiscore":
            {
                string scoreType = Str(form, "scoreTypeCode");
                if (scoreType.Length == 0) return "ERROR Missing score type";
                float time;
                if (!float.TryParse(Str(form, "time"), NumberStyles.Float, CultureInfo.InvariantCulture, out time)) return "ERROR Bad time";
                List<HiScore> list;
                if (!hiScores.TryGetValue(scoreType, out list)) hiScores[scoreType] = list = new List<HiScore>();
                int position = 1;
                foreach (HiScore score in list)
                    if (score.time < time) position++;
                list.Add(new HiScore { time = time });
                return position.ToString(CultureInfo.InvariantCulture);
            }
            case "checksession":
            {
                // no registered or paid players here, only those a test's own setup registered
                return registeredPlayerIDs.Contains(Int(form, "playerID")) ? "1" : "0";
            }
            case "playerdata":
            {
                int playerID = Int(form, "playerID");
                string playerName = Str(form, "playerName");
                if (Int(form, "submit") != 1) return "OK";
                if (NameTaken(playerID, playerName)) return "ERROR Please use another name - this one is in use!";
                playerNames[playerID] = playerName;
                return "OK";
            }
        }
        return null;
    }

    private bool NameTaken(int playerID, string playerName)
    {
        foreach (KeyValuePair<int, string> entry in playerNames)
            if (entry.Key != playerID && string.Equals(entry.Value, playerName, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    private static void Parse(string encoded, Dictionary<string, string> form)
    {
        foreach (string pair in encoded.Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
    }

    private static string Str(Dictionary<string, string> form, string name)
    {
        string value;
        return form.TryGetValue(name, out value) ? value : "";
    }

    private static int Int(Dictionary<string, string> form, string name)
    {
        string value = Str(form, name);
        if (value.Length == 0) return 0;
        int result;
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            throw new FormatException(string.Format("Field {0} is not a number: {1}", name, value));
        return result;
    }
}
