using UnityEngine;

/// <summary>
/// A level as a game group offers it: the level's data and the votes for it.
/// </summary>
public class LevelDataInstance {
    private LevelData metaData;
    private int voteCount;

    public LevelDataInstance(LevelData metaData) {
        this.metaData = metaData;
    }

    public LevelData MetaData {
        get { return metaData; }
    }

    /// <summary>
    /// True once the level's scene is fully downloaded and can be loaded.
    /// </summary>
    public bool IsReady {
        get { return Application.CanStreamedLevelBeLoaded(metaData.fileName); }
    }

    /// <summary>Players of the group that voted for this level.</summary>
    public int VoteCount {
        get { return voteCount; }
        set { voteCount = value; }
    }
}
