/*
 * Serializable save record for one character: its context URI, UID, grid position and modifier
 * snapshot. It can be built empty, deep-copied, or captured from a live Character.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class CharacterSaveData
{
    public string characterURI;
    public int UID;
    public CellPositionContext positionContext;
    public CharacterModifiersContext modifiersContext;
    
    /// <summary>
    /// Deep-copies the position and modifiers; the URI string and UID are copied as values.
    /// </summary>
    public CharacterSaveData(CharacterSaveData reference)
    {
        UID = reference.UID;
        positionContext = new CellPositionContext(reference.positionContext);
        modifiersContext = new CharacterModifiersContext(reference.modifiersContext);
        characterURI = reference.characterURI;
    }

    public CharacterSaveData()
    {
        modifiersContext = new CharacterModifiersContext();
    }

    /// <summary>
    /// Does not set positionContext; it stays null here.
    /// </summary>
    public CharacterSaveData(Character character)
    {
        characterURI = character.ContextUri;
        UID = character.UID;
        modifiersContext = new CharacterModifiersContext(character);
    }
}
