/*
 * A small summary copied out of a full SaveGameData: version, edition flags, progress, money,
 * time, names and an optional screenshot.
 */
using System;
using UnityEngine;

[Serializable]
public class SimpleSaveData
{
	public int saveDataVersion;

	public bool isTrainiumEdition;
	public bool needDLC1 = false;
	public EGameProgress gameProgress;

	public Texture2DSerialized screen;
	public float money;
	public long gameTime;
	public string sceneName;
	public string stationCaption;
	public string gameName;
	public string gameGuid;

	public SimpleSaveData() { }

	public SimpleSaveData(SaveGameData saveGame)
	{
		saveDataVersion = saveGame.saveDataVersion;
		isTrainiumEdition = saveGame.isTrainiumEdition;
		needDLC1 = saveGame.needDLC1;
		gameProgress = saveGame.gameProgress;
		// The screenshot is copied only when the save has one; otherwise screen stays null.
		if (saveGame.screen != null)
		{
			screen = new Texture2DSerialized(saveGame.screen);
		}
		money = saveGame.playerData.money;
		// When the player record has no scene name, the scene and station caption come from the
		// world map's last visited station instead.
		if (String.IsNullOrEmpty(saveGame.playerData.sceneName))
		{
			sceneName = saveGame.wmNodeManagerData.LastVisitedStationSceneName;
			stationCaption = saveGame.wmNodeManagerData.currentStationCaption;
		}
		else
		{
			sceneName = saveGame.playerData.sceneName;
			stationCaption = saveGame.playerData.stationCaption;
		}
		gameTime = saveGame.timeLineData.currentGameDate;
		gameName = saveGame.gameName;
		gameGuid = saveGame.gameGuid;
	}
}
