/*
 * Drives one scripted player. Initialize creates the player's PlayerData and joins it to a team,
 * then PlaySessionActions runs the actions array in order. Each action's coroutine is started on
 * this object and polled once per frame until IsDone, so a player's actions never overlap; null
 * entries are logged and skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlaySession : MonoBehaviour {
	private static readonly JCsLogger log = new JCsLogger(typeof(PlaySession));
	public PlayerData.VehicleType vehicleType;
	public Color wallColor;
	public string playerName;
	public int playerID;
	public PlaySessionGameGroup playSessionGameGroup;
	public PlayAction[] actions;
	
	#region Computed
	private PlayerData playerData;
	#endregion
	#region Get/Set
	public PlaySessionGameGroup PlaySessionGameGroup {
		get {
			return playSessionGameGroup;
		}
	}
	
	public PlayerData PlayerData {
		get {
			return playerData;
		}
	}
	#endregion
	
	/// <summary>
	/// Must run before PlaySessionActions, because actions read PlayerData.
	/// </summary>
	public void Initialize(GameGroupData gameGroup, TeamData team) {
		playerData = new PlayerData(playerID, playerName, wallColor);
		playerData.vehicleType = vehicleType;
		gameGroup.JoinTeam(team, playerData); // Add PlayerData to GameGroupData
	}
	
	public IEnumerator PlaySessionActions() {
		log.DebugFormat("Starting {1} actions of {0}", name, actions.Length);
		foreach (PlayAction action in actions) {
			if (action != null) {
				StartCoroutine(action.StartAction(this));
				// An action that never sets IsDone stalls every later action of this player.
				while (!action.IsDone) {
					yield return new WaitForEndOfFrame();
				}
			}
			else {
				log.WarnFormat("{0} has action == null!", name);
			}
		}
	}
}
