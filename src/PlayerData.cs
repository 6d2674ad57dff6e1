using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player of the game: the local user, a computer player or a player of another client. Lives
/// across level loads; the cycle of the current round is linked through CycleParameters.
/// </summary>
public class PlayerData {
    /// <summary>
    /// Values are the indices of GUIMainConfig.PlayerModels and GUIMainConfig.PlayerPrefabs;
    /// negative values select the special models and prefabs (-1 is the first special one).
    /// </summary>
    public enum VehicleType {
        TRaceONCycleScott = -1,
        AirTurnCycle = 0,
        TRaceONCycleV08 = 1,
        TRaceONCycleV10 = 2,
        Airborne = 3,
        JumpmaStarr = 4,
        Airmaster = 5,
        TilTair = 6
    }

    private int uniqueID;
    private string playerName;
    // A field, not a property: the colour sliders set its r, g and b one by one.
    public Color WallColor;
    public VehicleType vehicleType = VehicleType.TRaceONCycleV10;

    private VehicleType maxQualifiedVehicleType = VehicleType.TRaceONCycleV10;
    private int maxQualifiedLevel = 1;
    private NetworkManager.SecurityLevel securityLevel = NetworkManager.SecurityLevel.Unregistered;
    private PlayerStats stats = new PlayerStats();

    private int difficultyLevel = 10;
    private int proactiveLevel = 1;

    private bool isAlive = false;
    private bool isReadyToPlay = false;
    private bool wantsForcePlay = false;
    private bool isUserControlled = false;
    private bool isScriptControlled = false;
    private bool isPlayerAI = false;

    private TeamData team;
    private GameGroupData gameGroup;
    private CycleParameters cycleParameters;
    private LevelDataInstance votedLevel;

    // collected power-ups per type, and how many areas of a type the cycle is in right now
    private Dictionary<PowerUp.PowerUpType, int> powerUps = new Dictionary<PowerUp.PowerUpType, int>();
    private Dictionary<PowerUp.PowerUpType, int> powerUpAreas = new Dictionary<PowerUp.PowerUpType, int>();

    private List<Projectile> projectiles = new List<Projectile>();

    private PlayerData spectatorOf;
    private List<PlayerData> spectators = new List<PlayerData>();

    public PlayerData(int uniqueID, string playerName, Color wallColor) {
        this.uniqueID = uniqueID;
        this.playerName = playerName;
        this.WallColor = wallColor;
    }

    public int UniqueID {
        get { return uniqueID; }
        set { uniqueID = value; }
    }

    public string PlayerName {
        get { return playerName; }
        set { playerName = value; }
    }

    public VehicleType CurrentVehicleType {
        get { return vehicleType; }
        set { vehicleType = value; }
    }

    public VehicleType MaxQualifiedVehicleType {
        get { return maxQualifiedVehicleType; }
        set { maxQualifiedVehicleType = value; }
    }

    public int MaxQualifiedLevel {
        get { return maxQualifiedLevel; }
        set { maxQualifiedLevel = value; }
    }

    /// <summary>
    /// The cycle prefab of the current vehicle type, from GUIMainConfig's player prefabs.
    /// </summary>
    public Transform VehiclePrefab {
        get {
            int index = (int)vehicleType;
            if (index < 0) {
                return GUIMainConfig.Instance.PlayerPrefabsSpecial[-1 - index];
            }
            return GUIMainConfig.Instance.PlayerPrefabs[index];
        }
    }

    public NetworkManager.SecurityLevel SecurityLevel {
        get { return securityLevel; }
        set { securityLevel = value; }
    }

    public PlayerStats Stats {
        get { return stats; }
        set { stats = value; }
    }

    public int DifficultyLevel {
        get { return difficultyLevel; }
        set { difficultyLevel = value; }
    }

    public int ProactiveLevel {
        get { return proactiveLevel; }
        set { proactiveLevel = value; }
    }

    public bool IsAlive {
        get { return isAlive; }
        set { isAlive = value; }
    }

    public bool IsReadyToPlay {
        get { return isReadyToPlay; }
        set { isReadyToPlay = value; }
    }

    public bool WantsForcePlay {
        get { return wantsForcePlay; }
        set { wantsForcePlay = value; }
    }

    /// <summary>Steered by this machine's user through the keyboard.</summary>
    public bool IsUserControlled {
        get { return isUserControlled; }
        set { isUserControlled = value; }
    }

    /// <summary>Steered by a play session's actions.</summary>
    public bool IsScriptControlled {
        get { return isScriptControlled; }
        set { isScriptControlled = value; }
    }

    /// <summary>A test client that logs in and plays as a computer player.</summary>
    public bool IsPlayerAI {
        get { return isPlayerAI; }
        set { isPlayerAI = value; }
    }

    /// <summary>
    /// Online every player but the local one is moved by the messages of its own client.
    /// </summary>
    public bool IsNetworkControlled {
        get {
            return NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive
                && GameManager.Instance != null && this != GameManager.Instance.PlayerSelfData;
        }
    }

    public TeamData Team {
        get { return team; }
        set { team = value; }
    }

    public bool IsInTeam {
        get { return team != null; }
    }

    public GameGroupData GameGroup {
        get { return gameGroup; }
        set { gameGroup = value; }
    }

    public CycleParameters CycleParameters {
        get { return cycleParameters; }
        set { cycleParameters = value; }
    }

    public LevelDataInstance VotedLevel {
        get { return votedLevel; }
        set { votedLevel = value; }
    }

    /// <summary>
    /// Collected ones plus one while the cycle is inside an area of that type.
    /// </summary>
    public int PowerUpCount(PowerUp.PowerUpType type) {
        return powerUps.GetValueOrDefault(type) + (IsInPowerUpArea(type) ? 1 : 0);
    }

    public void AddPowerUp(PowerUp.PowerUpType type) {
        powerUps[type] = powerUps.GetValueOrDefault(type) + 1;
    }

    /// <summary>
    /// Inside an area of that type the use is free; otherwise one collected power-up is used.
    /// </summary>
    public void UsePowerUp(PowerUp.PowerUpType type) {
        int count = powerUps.GetValueOrDefault(type);
        if (!IsInPowerUpArea(type) && count > 0) {
            powerUps[type] = count - 1;
        }
    }

    public void PowerUpAreaEntered(PowerUp.PowerUpType type) {
        powerUpAreas[type] = powerUpAreas.GetValueOrDefault(type) + 1;
    }

    public void PowerUpAreaLeft(PowerUp.PowerUpType type) {
        powerUpAreas[type] = Math.Max(0, powerUpAreas.GetValueOrDefault(type) - 1);
    }

    /// <summary>
    /// Power-ups belong to a round.
    /// </summary>
    public void ClearPowerUps() {
        powerUps.Clear();
        powerUpAreas.Clear();
    }

    private bool IsInPowerUpArea(PowerUp.PowerUpType type) {
        return powerUpAreas.GetValueOrDefault(type) > 0;
    }

    /// <summary>
    /// A copy, so projectiles may be removed while callers iterate it.
    /// </summary>
    public List<Projectile> Projectiles {
        get { return new List<Projectile>(projectiles); }
    }

    public void AddProjectile(Projectile projectile) {
        projectiles.Add(projectile);
    }

    public void RemoveProjectile(Projectile projectile) {
        projectiles.Remove(projectile);
    }

    /// <summary>The player this one watches in spectator mode, or null.</summary>
    public PlayerData SpectatorOf {
        get { return spectatorOf; }
    }

    public void AddSpectator(PlayerData spectator) {
        if (!spectators.Contains(spectator)) {
            spectators.Add(spectator);
        }
        spectator.spectatorOf = this;
    }

    public void RemoveSpectator(PlayerData spectator) {
        spectators.Remove(spectator);
        if (spectator.spectatorOf == this) {
            spectator.spectatorOf = null;
        }
    }

    public int SpectatorCount {
        get { return spectators.Count; }
    }

    /// <summary>The spectators' names, comma separated.</summary>
    public string GetSpectatorList() {
        List<string> names = new List<string>(spectators.Count);
        foreach (PlayerData spectator in spectators) {
            names.Add(spectator.PlayerName);
        }
        return string.Join(", ", names.ToArray());
    }

    public override string ToString() {
        return string.Format("{0} [{1}]", playerName, uniqueID);
    }
}
