/*
 * Component that attaches a SaveGameData object to a scene object.
 */
using UnityEngine;
using ModelPart.SaveGame;

public class SaveHolder : MonoBehaviour 
{	
	public SaveGameData saveData;
}
