// Stand-in host API (no engine counterpart): the in-process network behind Network, NetworkView and
// MasterServer. The runner registers game-server stand-ins by address and says where the master server is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What Unity's legacy networking sends over the wire runs here in one process as delegates:
    /// connect results, server RPCs and master-server failures wait in a queue, and client RPCs
    /// wait in a separate list. A NetworkHostPump component, created on first use on a GameObject
    /// kept across loads, runs the client list first and the queue after it; Disconnect also runs
    /// the client list. A generation counter, bumped on connect, disconnect and Reset, makes
    /// connection and RPC delegates queued under an older generation return without effect. RPC
    /// targets are found by reflection on the view's scripts' [RPC] methods, and host lists come
    /// from the registered servers' HostInfo.
    /// </summary>
    public static class NetworkHost
    {
        private class ServerEntry
        {
            public string ip;
            public int port;
            public IGameServerStandIn server;
        }

        private static readonly Dictionary<string, ServerEntry> servers = new Dictionary<string, ServerEntry>();
        private static readonly Dictionary<string, int> sceneIDs = new Dictionary<string, int>();
        private static int nextAllocatedID;
        private static List<Action> queue = new List<Action>();
        private static List<Action> toServer = new List<Action>();     // client -> server, flushed before a disconnect
        private static NetworkHostPump pump;

        private static ServerEntry connected;
        private static bool connecting;
        private static int generation;          // bumped on every connect/disconnect: stale messages are dropped
        private static int nextPlayerIndex;
        private static NetworkPlayer self;

        // "ip:port" of the master server stand-in (this machine); null: no master server, host lists fail
        public static string MasterServerAddress;

        internal static bool IsConnected { get { return connected != null; } }

        internal static NetworkPlayer Self { get { return self; } }

        public static void RegisterGameServer(string ip, int port, IGameServerStandIn server)
        {
            servers[Key(ip, port)] = new ServerEntry { ip = ip, port = port, server = server };
        }

        // clears connections, servers, master server, ids and queued messages (tests call it with Engine.Reset)
        public static void Reset()
        {
            servers.Clear();
            sceneIDs.Clear();
            nextAllocatedID = 0;
            queue = new List<Action>();
            toServer = new List<Action>();
            if (pump != null) Object.DestroyImmediate(pump.gameObject);
            pump = null;
            connected = null;
            connecting = false;
            generation++;
            nextPlayerIndex = 0;
            self = new NetworkPlayer();
            MasterServerAddress = null;
            Network.useNat = false;
            MasterServer.Reset();
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(-(++nextAllocatedID));
        }

        // the id the live scene view on the first object of this name has (same on client and server)
        public static NetworkViewID SceneViewID(string objectName)
        {
            return SceneViewIDOfKey(objectName + "#1");
        }

        // a game server stand-in sends an RPC to one connected player; it runs there next frame
        public static void SendRPC(IGameServerStandIn server, NetworkPlayer target, NetworkViewID viewID, string name, params object[] args)
        {
            int gen = generation;
            double timestamp = Network.time;
            Enqueue(delegate {
                if (gen != generation || connected == null || connected.server != server || target != self) return;
                NetworkView view = NetworkView.Find(viewID);
                if (view == null)
                {
                    Debug.LogWarning(string.Format("View ID {0} not found during lookup. Strange behaviour may occur ({1})", viewID, name));
                    return;
                }
                InvokeRPC(view, name, args, new NetworkMessageInfo(timestamp, new NetworkPlayer(0, connected.ip, connected.port)));
            });
        }

        internal static string NewSceneKey(NetworkView view)
        {
            string name = view.gameObject != null ? view.gameObject.name : "";
            HashSet<string> taken = new HashSet<string>();
            foreach (Object o in Object.FindObjectsOfType(typeof(NetworkView)))
            {
                NetworkView other = (NetworkView)o;
                if (other != view && other.sceneKey != null) taken.Add(other.sceneKey);
            }
            int n = 1;
            while (taken.Contains(name + "#" + n)) n++;
            return name + "#" + n;
        }

        internal static NetworkViewID SceneViewIDOfKey(string key)
        {
            int id;
            if (!sceneIDs.TryGetValue(key, out id))
            {
                id = sceneIDs.Count + 1;
                sceneIDs[key] = id;
            }
            return new NetworkViewID(id);
        }

        internal static HostData[] RequestHostList(string gameType)
        {
            List<HostData> list = new List<HostData>();
            if (MasterServerAddress == null)
            {
                Enqueue(delegate { SendNetworkMessage("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed); });
                return list.ToArray();
            }
            foreach (ServerEntry entry in servers.Values)
            {
                HostData info = entry.server.HostInfo;
                if (info == null || info.gameType != gameType) continue;
                list.Add(new HostData {
                    useNat = info.useNat, gameType = info.gameType, gameName = info.gameName,
                    connectedPlayers = info.connectedPlayers, playerLimit = info.playerLimit,
                    ip = new string[] { entry.ip }, port = entry.port, comment = info.comment
                });
            }
            return list.ToArray();
        }

        internal static NetworkConnectionError Connect(string[] ips, int port)
        {
            if (connected != null || connecting) return NetworkConnectionError.AlreadyConnectedToServer;
            if (ips == null || ips.Length == 0) return NetworkConnectionError.EmptyConnectTarget;
            connecting = true;
            int gen = ++generation;
            Enqueue(delegate {
                if (gen != generation) return;
                connecting = false;
                ServerEntry entry = null;
                foreach (string ip in ips)
                {
                    if (ip != null && servers.TryGetValue(Key(ip, port), out entry)) break;
                }
                if (entry == null)
                {
                    SendNetworkMessage("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                    return;
                }
                nextPlayerIndex++;
                self = new NetworkPlayer(nextPlayerIndex, "127.0.0.1", 50000 + nextPlayerIndex);
                connected = entry;
                generation++;
                SendNetworkMessage("OnConnectedToServer");
                entry.server.OnPlayerConnected(self);
            });
            return NetworkConnectionError.NoError;
        }

        internal static void Disconnect()
        {
            if (connecting)
            {
                connecting = false;
                generation++;
            }
            if (connected != null)
            {
                // what the client sent before disconnecting still reaches the server
                Run(TakeToServer());
                if (connected != null) Drop();
            }
        }

        private static void Drop()
        {
            ServerEntry entry = connected;
            NetworkPlayer player = self;
            connected = null;
            self = new NetworkPlayer();
            generation++;
            entry.server.OnPlayerDisconnected(player);
            SendNetworkMessage("OnDisconnectedFromServer");
        }

        internal static void SendFromClient(NetworkView view, string name, RPCMode mode, object[] args)
        {
            if (connected == null)
            {
                Debug.LogError(string.Format("Can't send RPC function '{0}' since no connection was started", name));
                return;
            }
            NetworkViewID viewID = view.viewID;
            if (mode == RPCMode.All)
            {
                InvokeRPC(view, name, args, new NetworkMessageInfo(Network.time, self));
            }
            ServerEntry entry = connected;
            NetworkPlayer sender = self;
            int gen = generation;
            toServer.Add(delegate {
                if (gen != generation || connected != entry) return;
                entry.server.OnRPC(sender, viewID, name, mode, args);
            });
            EnsurePump();
        }

        // runs once a frame from NetworkHostPump.Update: what was queued before this frame's pump
        internal static void Pump()
        {
            List<Action> sent = TakeToServer();
            List<Action> due = queue;
            queue = new List<Action>();
            Run(sent);
            Run(due);
        }

        private static List<Action> TakeToServer()
        {
            List<Action> sent = toServer;
            toServer = new List<Action>();
            return sent;
        }

        private static void Run(List<Action> actions)
        {
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        private static void Enqueue(Action action)
        {
            queue.Add(action);
            EnsurePump();
        }

        private static void EnsurePump()
        {
            if (pump == null)
            {
                GameObject go = new GameObject("NetworkHost");
                Object.DontDestroyOnLoad(go);
                pump = (NetworkHostPump)go.AddComponent(typeof(NetworkHostPump));
            }
        }

        // calls the [RPC] methods of that name on the view's object's scripts, filling a trailing NetworkMessageInfo
        internal static void InvokeRPC(NetworkView view, string name, object[] args, NetworkMessageInfo info)
        {
            bool found = false;
            foreach (Component c in view.gameObject.GetComponents(typeof(MonoBehaviour)))
            {
                MonoBehaviour mb = (MonoBehaviour)c;
                MethodInfo method = FindMethod(mb.GetType(), name, true);
                if (method == null) continue;
                found = true;
                ParameterInfo[] ps = method.GetParameters();
                object[] call = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo)
                    ? Append(args, info) : (object[])args.Clone();
                if (!Convert(ps, call))
                {
                    Debug.LogError(string.Format("RPC call failed because the function '{0}' in {1} does not take the right parameters", name, mb.GetType().Name));
                    continue;
                }
                Call(mb, method, call);
            }
            if (!found)
            {
                Debug.LogError(string.Format("RPC call failed because the function '{0}' does not exist in any script attached to '{1}'", name, view.gameObject.name));
            }
        }

        // sends a network message (OnConnectedToServer ...) to every live script that has it
        internal static void SendNetworkMessage(string name, params object[] args)
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                MonoBehaviour mb = (MonoBehaviour)o;
                if (!mb) continue;
                MethodInfo method = FindMethod(mb.GetType(), name, false);
                if (method == null) continue;
                int count = method.GetParameters().Length;
                if (count == 0) Call(mb, method, new object[0]);
                else if (count == args.Length) Call(mb, method, args);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, bool rpcOnly)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && (!rpcOnly || m.IsDefined(typeof(RPC), false))) return m;
                }
            }
            return null;
        }

        private static object[] Append(object[] args, object last)
        {
            object[] all = new object[args.Length + 1];
            args.CopyTo(all, 0);
            all[args.Length] = last;
            return all;
        }

        // numbers sent as another numeric type are converted as the receiving parameter declares
        private static bool Convert(ParameterInfo[] ps, object[] call)
        {
            if (ps.Length != call.Length) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                Type want = ps[i].ParameterType;
                object arg = call[i];
                if (arg == null ? !want.IsValueType : want.IsInstanceOfType(arg)) continue;
                if (arg is IConvertible && (want.IsPrimitive || want.IsEnum))
                {
                    try
                    {
                        call[i] = want.IsEnum ? Enum.ToObject(want, arg) : System.Convert.ChangeType(arg, want);
                        continue;
                    }
                    catch (Exception) { }
                }
                return false;
            }
            return true;
        }

        private static void Call(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(mb, args);
                if (result is IEnumerator) mb.StartCoroutine((IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException != null ? e.InnerException.ToString() : e.ToString());
            }
        }

        private static string Key(string ip, int port)
        {
            return (ip == "localhost" ? "127.0.0.1" : ip) + ":" + port;
        }
    }
}
