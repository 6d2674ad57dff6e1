using System.Collections.Generic;

/// <summary>
/// A team of a game group: its members, its counters and, during a round, its TRaceONTeam in the
/// level.
/// </summary>
public class TeamData {
    private int uniqueID;
    private string teamName;
    private List<PlayerData> teamMembers = new List<PlayerData>(5);
    private TeamStats stats = new TeamStats();
    private TRaceONTeam tRaceONTeam;
    private bool hasAlivePlayers;

    /// <summary>
    /// The ID stays 0 until the game group gives the team its own.
    /// </summary>
    public TeamData(string teamName) {
        this.teamName = teamName;
    }

    public int UniqueID {
        get { return uniqueID; }
        set { uniqueID = value; }
    }

    public string TeamName {
        get { return teamName; }
        set { teamName = value; }
    }

    public List<PlayerData> TeamMembers {
        get { return teamMembers; }
    }

    public TeamStats Stats {
        get { return stats; }
        set { stats = value; }
    }

    public TRaceONTeam TRaceONTeam {
        get { return tRaceONTeam; }
        set { tRaceONTeam = value; }
    }

    /// <summary>
    /// Set when the team is spawned for a round; true while one of its members still rides.
    /// </summary>
    public bool HasAlivePlayers {
        get {
            if (!hasAlivePlayers) {
                return false;
            }
            foreach (PlayerData player in teamMembers) {
                if (player.IsAlive) {
                    return true;
                }
            }
            return false;
        }
        set { hasAlivePlayers = value; }
    }

    public override string ToString() {
        return string.Format("{0} [{1}]", teamName, uniqueID);
    }
}
