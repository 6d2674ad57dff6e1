/// <summary>
/// A team's counters: rounds, times and results (a player's stats add the crash kinds).
/// </summary>
public class TeamStats {
    private int sessionCount;
    private float levelTime;
    private float playTime;
    private int wins;
    private int loses;
    private int tieCount;
    private bool playTimeAdded;

    public TeamStats() {
    }

    public TeamStats(int sessionCount, float levelTime, float playTime, int wins, int loses, int tieCount) {
        this.sessionCount = sessionCount;
        this.levelTime = levelTime;
        this.playTime = playTime;
        this.wins = wins;
        this.loses = loses;
        this.tieCount = tieCount;
    }

    public int SessionCount { get { return sessionCount; } }
    public float LevelTime { get { return levelTime; } }
    public float PlayTime { get { return playTime; } }
    public int Wins { get { return wins; } }
    public int Loses { get { return loses; } }
    public int TieCount { get { return tieCount; } }

    /// <summary>
    /// Set once the round's ride was counted, so a crash and the round's end do not both add it;
    /// a new round clears it.
    /// </summary>
    public bool PlayTimeAdded {
        get { return playTimeAdded; }
        set { playTimeAdded = value; }
    }

    public void AddSession() { sessionCount++; }
    public void AddLevelTime(float seconds) { levelTime += seconds; }

    public void AddPlayTime(float seconds) {
        if (!playTimeAdded) {
            playTime += seconds;
            playTimeAdded = true;
        }
    }

    public void AddWin() { wins++; }
    public void AddLose() { loses++; }
    public void AddTie() { tieCount++; }
}
