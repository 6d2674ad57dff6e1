/// <summary>
/// Describes one level (arena): its names, its scene and the messages of the level chooser. One
/// object per level is shared by the game group and the level's LevelStatus.
/// </summary>
[System.Serializable]
public class LevelData {
    public string shortName;
    public string fullName;
    /// <summary>Name of the level's scene.</summary>
    public string fileName;
    public int levelID;
    /// <summary>Shown when the player has not qualified for the level yet.</summary>
    public string notQualifiedMsg;
    /// <summary>Shown for the first level that cannot be played yet.</summary>
    public string notAvailableMsg;

    // Instantiate copies the group's levels by value: a copy is the same level.
    public override bool Equals(object obj) { LevelData other = obj as LevelData; return other != null && other.levelID == levelID && other.fileName == fileName; }
    public override int GetHashCode() { return levelID; }
}
