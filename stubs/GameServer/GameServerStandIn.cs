// Stands in for the game's server (lobby part only): answers the client's server RPCs with the
// client RPCs the game defines, in process through NetworkHost. Every login gets in as Unregistered;
// it runs no game rounds.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameServerStandIn : IGameServerStandIn
{
    private class Player
    {
        public NetworkPlayer connection;
        public int id;
        public bool registered;
        public string name = "";
        public float r, g, b;
    }

    private class Team
    {
        public int id;
        public string name;
        public List<int> members = new List<int>();
    }

    private class Group
    {
        public int id;
        public string name;
        public NetworkViewID view, networkAccessView, timeManagerView;
        public List<int> members = new List<int>();
        public List<Team> teams = new List<Team>();
    }

    private const int Unregistered = 0;     // NetworkManager.SecurityLevel.Unregistered

    private readonly HostData hostInfo;
    private readonly Dictionary<NetworkPlayer, Player> players = new Dictionary<NetworkPlayer, Player>();
    private readonly List<Group> groups = new List<Group>();
    private int lastPlayerID;
    private int lastGroupID;

    // names of the client's scene objects whose views carry the manager RPCs (same on client and server)
    public string NetworkManagerObject = "NetworkManager";
    public string GameManagerObject = "GameManager";

    // what a new (unregistered) login is qualified for: a new PlayerData's level 1 and VehicleType.TRaceONCycleV10
    public int NewPlayerMaxQualifiedLevel = 1;
    public int NewPlayerMaxQualifiedVehicle = 2;

    public GameServerStandIn(string gameType, string gameName, string version, int playerLimit)
    {
        hostInfo = new HostData { gameType = gameType, gameName = gameName, comment = version, playerLimit = playerLimit };
    }

    public HostData HostInfo
    {
        get
        {
            hostInfo.connectedPlayers = players.Count;
            return hostInfo;
        }
    }

    public void OnPlayerConnected(NetworkPlayer connection)
    {
        Player player = new Player { connection = connection, id = ++lastPlayerID };
        players[connection] = player;
        Send(player, NetworkManagerView, "RPCStartAssigningPlayerID", player.id);
    }

    public void OnPlayerDisconnected(NetworkPlayer connection)
    {
        Player player;
        if (!players.TryGetValue(connection, out player)) return;
        players.Remove(connection);
        LeaveGroups(player.id, null);
        if (player.registered) SendAll(NetworkManagerView, "RPCOnPlayerDisconnected", player.id);
    }

    public void OnRPC(NetworkPlayer sender, NetworkViewID viewID, string name, RPCMode mode, object[] args)
    {
        Player player;
        if (!players.TryGetValue(sender, out player)) return;
        if (mode != RPCMode.Server)
        {
            // All / Others: the server runs it and relays it to the other players
            foreach (Player other in players.Values)
                if (other != player && other.registered) Send(other, viewID, name, args);
            if (name == "RPCDeleteGameGroup") groups.RemoveAll(g => g.id == Convert.ToInt32(args[0]));
            Group group = GroupOfView(viewID);
            if (group != null) KeepLobbyState(group, name, args);
            return;
        }
        switch (name)
        {
            case "RPCRegisterUserServer":
                RegisterUser(player, (string)args[3], Convert.ToSingle(args[4]), Convert.ToSingle(args[5]), Convert.ToSingle(args[6]));
                return;
            case "RPCChangePlayerDataServer":
                ChangePlayerData(player, (string)args[0], Convert.ToSingle(args[1]), Convert.ToSingle(args[2]), Convert.ToSingle(args[3]), Convert.ToInt32(args[4]));
                return;
            case "RPCCreateGameGroupOnServer":
                AnnounceGroup(null, NewGroup((string)args[0]));
                return;
            case "RPCPlayerChangedVehicleServer":
                SendAll(viewID, "RPCPlayerChangedVehicle", player.id, Convert.ToInt32(args[0]));
                return;
        }
        Debug.Log(string.Format("Game server stand-in: {0} from player {1} is not answered (it runs no rounds)", name, player.id));
    }

    private void RegisterUser(Player player, string playerName, float r, float g, float b)
    {
        if (groups.Count == 0) NewGroup(string.Format("Game Group {0}", groups.Count));
        player.name = playerName;
        player.r = r; player.g = g; player.b = b;
        Send(player, NetworkManagerView, "RPCAssignPlayerUniqueID", player.id, player.name, r, g, b,
             NewPlayerMaxQualifiedLevel, NewPlayerMaxQualifiedVehicle, Unregistered);
        player.registered = true;
        foreach (Player other in players.Values)
        {
            if (!other.registered) continue;
            Send(other, NetworkManagerView, "RPCRegisterUser", player.id, player.name, r, g, b, true, Unregistered);
            if (other != player)
                Send(player, NetworkManagerView, "RPCRegisterUser", other.id, other.name, other.r, other.g, other.b, false, Unregistered);
        }
        foreach (Group group in groups) AnnounceGroup(player, group);
        // a new login is put in the first group
        groups[0].members.Add(player.id);
        SendAll(groups[0].view, "RPCJoinGameGroup", player.id);
        Send(player, NetworkManagerView, "RPCPlayerFullyRegistered", player.id);
    }

    private void ChangePlayerData(Player player, string playerName, float r, float g, float b, int operationCode)
    {
        if (operationCode == 1)
        {
            foreach (Player other in players.Values)
            {
                if (other != player && string.Equals(other.name, playerName, StringComparison.OrdinalIgnoreCase))
                {
                    Send(player, NetworkManagerView, "RPCChangePlayerDataStatus", 1);
                    return;
                }
            }
            player.name = playerName;
            player.r = r; player.g = g; player.b = b;
            SendAll(NetworkManagerView, "RPCChangePlayerData", player.id, player.name, r, g, b);
        }
        Send(player, NetworkManagerView, "RPCChangePlayerDataStatus", 0);
    }

    private Group NewGroup(string name)
    {
        Group group = new Group {
            id = ++lastGroupID, name = name,
            view = NetworkHost.AllocateViewID(), networkAccessView = NetworkHost.AllocateViewID(), timeManagerView = NetworkHost.AllocateViewID()
        };
        groups.Add(group);
        return group;
    }

    // to one player, or to all registered players when player is null
    private void AnnounceGroup(Player player, Group group)
    {
        foreach (Player to in players.Values)
        {
            if (!to.registered || (player != null && to != player)) continue;
            Send(to, GameManagerView, "RPCCreateGameGroup", group.view, group.networkAccessView, group.timeManagerView, group.name);
            Send(to, GameManagerView, "RPCPullSessionData", group.view, group.id, group.name);
            if (player == null) continue;
            foreach (int member in group.members) Send(to, group.view, "RPCJoinGameGroup", member);
            foreach (Team team in group.teams)
            {
                Send(to, group.view, "RPCCreateTeam", team.id, team.name);
                foreach (int member in team.members) Send(to, group.view, "RPCJoinTeam", team.id, member);
            }
        }
    }

    // the group and its teams as the lobby RPCs (relayed to the others) change them, for later logins
    private void KeepLobbyState(Group group, string name, object[] args)
    {
        switch (name)
        {
            case "RPCCreateTeam":
                group.teams.Add(new Team { id = Convert.ToInt32(args[0]), name = (string)args[1] });
                break;
            case "RPCJoinTeam":
                int playerID = Convert.ToInt32(args[1]);
                foreach (Team team in group.teams)
                {
                    team.members.Remove(playerID);
                    if (team.id == Convert.ToInt32(args[0])) team.members.Add(playerID);
                }
                break;
            case "RPCDeleteTeam":
                group.teams.RemoveAll(team => team.id == Convert.ToInt32(args[0]));
                break;
            case "RPCRenameTeam":
                foreach (Team team in group.teams)
                    if (team.id == Convert.ToInt32(args[0])) team.name = (string)args[1];
                break;
            case "RPCJoinGameGroup":
                LeaveGroups(Convert.ToInt32(args[0]), group);
                if (!group.members.Contains(Convert.ToInt32(args[0]))) group.members.Add(Convert.ToInt32(args[0]));
                break;
            case "RPCRenameGameGroup":
                group.name = (string)args[0];
                break;
        }
    }

    private void LeaveGroups(int playerID, Group except)
    {
        foreach (Group group in groups)
        {
            if (group == except) continue;
            group.members.Remove(playerID);
            foreach (Team team in group.teams) team.members.Remove(playerID);
        }
    }

    private Group GroupOfView(NetworkViewID viewID)
    {
        foreach (Group group in groups)
            if (group.view == viewID) return group;
        return null;
    }

    private NetworkViewID NetworkManagerView { get { return NetworkHost.SceneViewID(NetworkManagerObject); } }

    private NetworkViewID GameManagerView { get { return NetworkHost.SceneViewID(GameManagerObject); } }

    private void Send(Player to, NetworkViewID viewID, string name, params object[] args)
    {
        NetworkHost.SendRPC(this, to.connection, viewID, name, args);
    }

    private void SendAll(NetworkViewID viewID, string name, params object[] args)
    {
        foreach (Player to in players.Values)
            if (to.registered) Send(to, viewID, name, args);
    }
}
