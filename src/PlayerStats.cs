/// <summary>
/// A player's counters: the round counters of a team plus the kinds of crashes, as the crash
/// messages count them.
/// </summary>
public class PlayerStats : TeamStats {
    private int wallVictims;
    private int kamikazeCrashs;
    private int suicideCount;
    private int shotSelf;
    private int noRespectCrashs;

    public PlayerStats() {
    }

    public PlayerStats(int sessionCount, float levelTime, float playTime, int wins, int loses, int wallVictims, int kamikazeCrashs, int suicideCount, int shotSelf, int noRespectCrashs)
        : base(sessionCount, levelTime, playTime, wins, loses, 0) {
        this.wallVictims = wallVictims;
        this.kamikazeCrashs = kamikazeCrashs;
        this.suicideCount = suicideCount;
        this.shotSelf = shotSelf;
        this.noRespectCrashs = noRespectCrashs;
    }

    /// <summary>Players that crashed into this player's walls.</summary>
    public int WallVictims { get { return wallVictims; } }
    public int KamikazeCrashs { get { return kamikazeCrashs; } }
    /// <summary>Crashes into the own wall and falls.</summary>
    public int SuicideCount { get { return suicideCount; } }
    public int ShotSelf { get { return shotSelf; } }
    public int NoRespectCrashs { get { return noRespectCrashs; } }

    public void AddWallVictim() { wallVictims++; }
    public void AddKamikazeCrash() { kamikazeCrashs++; }
    public void AddSuicide() { suicideCount++; }
    public void AddShotSelf() { shotSelf++; }
    public void AddNoRespectCrash() { noRespectCrashs++; }
}
