/*
 * Serializable layout data for a station scene: positions and hidden rotations for the train and
 * slider anchor points of the hangar, crew and market, a train drop zone, a collider box, and two
 * cell grids. One grid is for the player's side and one for the station's side, each with a
 * position, its cells, row and column counts, and a column limit for characters.
 */
using System;
using UnityEngine;

[Serializable]
public class StationContext : BaseContext
{
    public Vector3 hangarTrainBonePosition;
    public Vector3 crewTrainBonePosition;
    public Vector3 marketTrainBonePosition;

    /// <summary>
    /// Rotations are hidden in the inspector, so they are set from code or data rather than edited
    /// by hand.
    /// </summary>
    [HideInInspector]
    public Quaternion
        hangarTrainBoneRotation;

    [HideInInspector]
    public Quaternion crewTrainBoneRotation;

    [HideInInspector]
    public Quaternion marketTrainBoneRotation;

    public Vector3 hangarSliderBonePosition;
    public Vector3 marketSliderBonePosition;

    [HideInInspector]
    public Quaternion
        hangarSliderBoneRotation;

    [HideInInspector]
    public Quaternion marketSliderBoneRotation;

    public Vector3 trainDropZonePosition;

    public Vector3 colliderSize;
    public Vector3 colliderCenter;

    #region Player field stateContexts
    [HideInInspector]
    public Vector3 playerGridPosition;
    /// <summary>
    /// Cells, row count and column count describe one grid and are meant to be read together.
    /// </summary>
    public CellContext[] playerGridCells;
    public int playerGridRowCount;
    public int playerGridColCount;
    /// <summary>
    /// The limit on columns that characters may occupy in this grid.
    /// </summary>
    public int playerMaxColForCharacters;

    #endregion Player field stateContexts

    #region Enemy field stateContexts
    [HideInInspector]
    public Vector3 stationGridPosition;
    public CellContext[] stationGridCells;
    public int stationGridRowCount;
    public int stationGridColCount;
    /// <summary>
    /// Same limit for the station-side grid.
    /// </summary>
    public int stationMaxColForCharacters;
    #endregion Enemy field stateContexts
}
