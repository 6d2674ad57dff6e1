using UnityEngine;
using Xunit;

/// <summary>
/// The multiplayer lobby against the game-server stand-in: the test-client login, teams, game
/// groups, ready, disconnect, and the login without a server.
/// </summary>
public class LobbyTests
{
    [Fact]
    public void TestClientLogsInAndIsRegisteredInTheServersGroup()
    {
        LogIn();
        PlayerData self = GameManager.Instance.PlayerSelfData;
        Assert.True(Harness.Screen("Successfully connected to game server"));
        Assert.Equal(1, self.UniqueID);                  // the id the server gave
        Assert.Equal(NetworkManager.SecurityLevel.Unregistered, self.SecurityLevel);
        Assert.Same(self, NetworkManager.Instance.GetPlayer(1));
        GameGroupData group = GameManager.Instance.CurrentGameGroup;
        Assert.Equal("Game Group 0", group.GameGroupName);
        Assert.Contains(self, group.Players);
        foreach (string page in new[] { "Game Groups", "Teams", "Team Stats", "Player Stats" }) {
            Assert.True(Harness.Screen("\"" + page + "\""), page);
        }
        Assert.True(Harness.Screen("Disconnect"));
    }

    [Fact]
    public void TeamsJoinLeaveDeleteAndReadyWithAnotherPlayersRpcs()
    {
        LogIn();
        GameGroupData group = GameManager.Instance.CurrentGameGroup;
        PlayerData self = GameManager.Instance.PlayerSelfData;
        Harness.Click("+");
        Assert.Equal(1, group.TeamCount);
        TeamData mine = group.GetTeamByIndex(0);
        Harness.Click("Join");
        Assert.Same(mine, self.Team);
        Assert.Contains(self, mine.TeamMembers);
        Assert.True(Harness.Screen("Leave"));
        Assert.False(Harness.Screen("button \"-\""));   // a team with a member is not deleted
        // one team, one player: not ready to play
        Assert.True(Harness.Screen("(disabled) button \"[P]lay\""));

        // another player comes in as the server tells it: registered, in this group, in its own team
        FromServer(NetworkManager.Instance.networkView, "RPCRegisterUser", 7, "Bash", 0f, 1f, 0f, true, 0);
        FromServer(group.networkView, "RPCJoinGameGroup", 7);
        FromServer(group.networkView, "RPCCreateTeam", 900, "Bash's Team");
        FromServer(group.networkView, "RPCJoinTeam", 900, 7);
        Assert.Equal(2, group.Players.Count);
        Assert.Equal(2, group.TeamsWithPlayersGeneral);
        Assert.True(Harness.Screen("Bash's Team"));

        // a player has one vote: a new vote takes it from the level voted before
        LevelDataInstance one = group.Levels[0], two = group.Levels[1];
        Page("Select Level", "\"Vote\"");
        Harness.Click("Vote");
        Assert.Same(one, self.VotedLevel);
        FromServer(group.networkView, "RPCRegisterLevelVote", 7, one.MetaData.levelID);
        Assert.Equal(2, one.VoteCount);
        Harness.Click("Vote");   // the next level's: the voted one shows none
        Assert.Equal(1, one.VoteCount);
        Assert.Equal(1, two.VoteCount);

        // the stats pages list the counters the server sends
        Page("Game Configuration", "\"Team Stats\"");
        FromServer(group.networkView, "RPCUpdateTeamStats", 900, 4, 61f, 59f, 3, 1, 0);
        FromServer(NetworkManager.Instance.networkView, "RPCUpdatePlayerStats", 7, 5, 70f, 65f, 2, 3, 9, 1, 0, 0, 0);
        Harness.Click("Team Stats");
        Assert.True(Harness.Screen("\"61s\"") && Harness.Screen("\"59s\""));
        Harness.Click("Player Stats");
        Assert.True(Harness.Screen("\"70s\"") && Harness.Screen("\"65s\""));
        Harness.Click("Teams");

        // two teams with players: [P]lay marks the player ready, the button then shows Waiting
        Harness.Click("[P]lay");
        Assert.True(self.IsReadyToPlay);
        Assert.True(group.IsServerWaitingForPlayers);
        Assert.False(group.IsPlaying);
        Assert.True(Harness.RunUntil(() => Harness.Screen("Waiting"), 2f));

        // the other player leaves its team: the empty team can be deleted
        FromServer(group.networkView, "RPCJoinTeam", -1, 7);
        Assert.Null(NetworkManager.Instance.GetPlayer(7).Team);
        Assert.Empty(group.GetTeam(900).TeamMembers);
        Harness.Click("-");
        Assert.Null(group.GetTeam(900));
        Assert.Same(mine, self.Team);

        Harness.Click("Leave");
        Assert.Null(self.Team);
        Assert.Empty(mine.TeamMembers);
        // a team deleted with members in it sets them free
        FromServer(group.networkView, "RPCJoinTeam", mine.UniqueID, 7);
        FromServer(group.networkView, "RPCDeleteTeam", mine.UniqueID);
        Assert.Null(NetworkManager.Instance.GetPlayer(7).Team);
        Assert.Equal(0, group.TeamCount);
    }

    [Fact]
    public void GroupsAreCreatedJoinedRenamedAndKeptByTheServerOverDisconnect()
    {
        LogIn();
        PlayerData self = GameManager.Instance.PlayerSelfData;
        GameGroupData first = GameManager.Instance.CurrentGameGroup;
        string newName = self.PlayerName + "'s Game";
        Harness.Click("Game Groups");
        Assert.False(Harness.Screen("Create new Game Group"));   // one player: the pool does not allow it
        NetworkManager.Instance.minPlayersPerGameGroup = 0;
        Harness.Click("Create new Game Group");
        Assert.True(Harness.RunUntil(() => FindGroup(newName) != null, 1f));
        GameGroupData created = FindGroup(newName);
        Assert.Same(first, GameManager.Instance.CurrentGameGroup);   // created, not joined
        Assert.Empty(created.Players);

        Harness.Click("Join");
        Assert.Same(created, GameManager.Instance.CurrentGameGroup);
        Assert.Contains(self, created.Players);
        Assert.DoesNotContain(self, first.Players);
        GUIHost.Type(newName, "Arena Two");
        Engine.Frames(2);
        Assert.Equal("Arena Two", created.GameGroupName);
        Harness.Click("Teams");
        Harness.Click("+");

        // Disconnect: an offline default group
        Harness.Click("Disconnect");
        Assert.False(Network.isClient);
        Assert.StartsWith("Default_", GameManager.Instance.CurrentGameGroup.GameGroupName);
        Assert.Null(GameManager.Instance.CurrentGameGroupsCopy.Find(g => g.GameGroupName == "Arena Two"));
        Assert.True(Harness.RunUntil(() => Harness.Screen("Start Testclient") && Harness.Screen("Quit"), 3f));

        // logging in again, the server hands back what the lobby's RPCs told it
        Harness.Click("Start Testclient");
        Assert.True(Harness.RunUntil(() => NetworkManager.Instance.HasConnected, 5f));
        Assert.Equal(2, self.UniqueID);
        Assert.Equal("Game Group 0", GameManager.Instance.CurrentGameGroup.GameGroupName);
        GameGroupData kept = FindGroup("Arena Two");
        Assert.NotNull(kept);
        Assert.Equal(1, kept.TeamCount);
        Assert.Empty(kept.Players);
    }

    [Fact]
    public void WithoutTheServerTheLoginEndsInServerNotFound()
    {
        Harness.Boot();
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found - please retry!"), 10f));
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server not found - please try again later!"), 1f));
        Assert.False(NetworkManager.Instance.IsRequestingHostList);
        Assert.False(Network.isClient);
        Assert.True(Harness.Screen("Start Testclient"));   // the menu box is back
        Assert.StartsWith("Default_", GameManager.Instance.CurrentGameGroup.GameGroupName);

        // a server of another version is listed, but not joined
        NetworkManager nm = NetworkManager.Instance;
        NetworkHost.RegisterGameServer("127.0.0.1", 25002, new GameServerStandIn(nm.mpGameTypeName, nm.mpGameName, "V0.01", 10));
        Harness.Click("Start Testclient");
        Assert.True(Harness.RunUntil(() => Harness.Screen("Server currently running is for version V0.01, this build is for " + nm.mpGameComment), 2f));
        Engine.Run(1f);
        Assert.False(Network.isClient);
    }

    [Fact]
    public void TheSecondEmptyFieldOfTheGameConfigurationPageSendsAChatLine()
    {
        LogIn();
        Assert.True(Harness.RunUntil(() => Harness.Screen("button \"Send\""), 5f), GUIHost.Screen());
        Program.Execute("type \"\"#2 Hello");
        Harness.Key("return");
        Assert.True(Harness.Screen("label \"" + GameManager.Instance.PlayerSelfData.PlayerName + ": Hello\""), GUIHost.Screen());
    }

    static void LogIn()
    {
        Harness.Boot(gameServer: true);
        Assert.True(Harness.RunUntil(() => NetworkManager.Instance.HasConnected && Network.isClient, 10f), GUIHost.Screen());
    }

    // an RPC from the game-server stand-in to this client, as the server sends it; it runs next frame
    static void FromServer(NetworkView view, string rpc, params object[] args)
    {
        NetworkHost.SendRPC(Servers.GameServer, Network.player, view.viewID, rpc, args);
        Engine.Frames(2);
    }

    // the configuration pages switch once the box has faded out
    static void Page(string toggle, string shows)
    {
        Harness.Click(toggle);
        Assert.True(Harness.RunUntil(() => Harness.Screen(shows), 2f), toggle);
    }

    static GameGroupData FindGroup(string name)
    {
        return GameManager.Instance.CurrentGameGroupsCopy.Find(g => g.GameGroupName == name);
    }
}
