/*
 * Collects the game's shared constants: sentinel ids, fixed resource paths, geometry defaults,
 * float tolerances, search limits and input timing, plus one mutable static counter.
 */
using UnityEngine;

public static class DefaultConstants {
    public const string Header = "Ishikari";

    public const string TrainSoundsURI = "Database/System/Sounds/Locomotive/TrainSounds";

    public const int InvalidGameLevel = -1;
    public const int PortlandNodeId = 5;

    /// <summary>
    /// The -1 ids mark an absent id; DepoHolder skips carriage uids equal to InvalidItemId.
    /// </summary>
    public const int InvalidId = -1;
    public const int InvalidTownId = -1;
    public const int InvalidItemId = -1;
    public const int InvalidPersonId = -1;

    public const int DefaultSecondaryWeaponId = -2;
    public const int DefaultSliderId = 1000;
    public const int TransportBaseId = -100;

    public const int TurretId = -9999;

    /// <summary>
    /// Built once at class initialisation from Unity's per-user writable data folder.
    /// </summary>
    public static readonly string LogsFolder = Application.persistentDataPath + "/logs";

    public static readonly Vector3 RailroadDirection = new Vector3(1f, 0f, 0f);
    public static readonly Vector3 DefaultRotationAxis = new Vector3(0f, 1f, 0f);
    public const float MaxTrainSpeed = 20f;

    public const float Tollerance = 0.000001f;
    public const float AngleTollerance = 0.1f;
    public const float SqrDistanceTollerance = 0.0001f;

    public const int CellLookupRadius = 3;
    public const int MaxPathLen = 32;

    /// <summary>
    /// Mutable shared static state, unlike the constants around it.
    /// </summary>
    public static int nextActionId = 0;

    public const float DoubleClickDelayTime = 0.5f;
}
