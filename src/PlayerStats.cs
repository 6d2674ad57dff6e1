/// <summary>
/// A player's counters: rounds, times and the kinds of crashes, as the crash messages count them.
/// </summary>
public class PlayerStats {
    private int sessionCount;
    private float levelTime;
    private float playTime;
    private int wins;
    private int loses;
    private int wallVictims;
    private int kamikazeCrashs;
    private int suicideCount;
    private int shotSelf;
    private int noRespectCrashs;
    private bool playTimeAdded;

    public PlayerStats() {
    }

    public PlayerStats(int sessionCount, float levelTime, float playTime, int wins, int loses, int wallVictims, int kamikazeCrashs, int suicideCount, int shotSelf, int noRespectCrashs) {
        this.sessionCount = sessionCount;
        this.levelTime = levelTime;
        this.playTime = playTime;
        this.wins = wins;
        this.loses = loses;
        this.wallVictims = wallVictims;
        this.kamikazeCrashs = kamikazeCrashs;
        this.suicideCount = suicideCount;
        this.shotSelf = shotSelf;
        this.noRespectCrashs = noRespectCrashs;
    }

    public int SessionCount { get { return sessionCount; } }
    public float LevelTime { get { return levelTime; } }
    public float PlayTime { get { return playTime; } }
    public int Wins { get { return wins; } }
    public int Loses { get { return loses; } }
    /// <summary>Players that crashed into this player's walls.</summary>
    public int WallVictims { get { return wallVictims; } }
    public int KamikazeCrashs { get { return kamikazeCrashs; } }
    /// <summary>Crashes into the own wall and falls.</summary>
    public int SuicideCount { get { return suicideCount; } }
    public int ShotSelf { get { return shotSelf; } }
    public int NoRespectCrashs { get { return noRespectCrashs; } }

    /// <summary>
    /// Set once the ride of the current round was counted, so a crash and the round's end do not
    /// both add it; starting the engine clears it.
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
    public void AddWallVictim() { wallVictims++; }
    public void AddKamikazeCrash() { kamikazeCrashs++; }
    public void AddSuicide() { suicideCount++; }
    public void AddShotSelf() { shotSelf++; }
    public void AddNoRespectCrash() { noRespectCrashs++; }
}
