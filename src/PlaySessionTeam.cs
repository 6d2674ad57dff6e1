/*
 * Creates its team in the game group by ID, looks up the resulting TeamData and initializes each
 * PlaySession into that team.
 */
using UnityEngine;

public class PlaySessionTeam : MonoBehaviour {
	public int teamID;
	public string teamName = "";
	public PlaySession[] playSessions;
	private TeamData team;
	public TeamData Team {
		get {
			return team;
		}
	}
	
	public void Initialize(GameGroupData gameGroup) {
		gameGroup.RPCCreateTeam(teamID, teamName);
		team = gameGroup.GetTeam(teamID);
		foreach (PlaySession playSession in playSessions) {
			playSession.Initialize(gameGroup, team);
			// Add PlayerData to GameGroupData
		}
	}
}
