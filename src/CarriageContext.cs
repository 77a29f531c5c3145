/*
 * Serializable definition of a carriage type. It holds prefab references with hidden URI fields,
 * turret and device slots, physical and combat stats, service dates and history text. Cells and
 * CarriageElementSlotList are loaded lazily from the view prefab at GetViewURI(0) and cached.
 * Cells also derives RowCount and ColumnCount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Pairs a cell position with the item that fills it as a turret.
/// </summary>
[Serializable]
public class TurretSelector
{
    public CellPositionContext position;
    public ItemSelector turretItem;
}
/// <summary>
/// Like TurretSelector, plus an isEnabled flag.
/// </summary>
[Serializable]
public class DeviceSelector
{
    public bool isEnabled;
    public CellPositionContext position;
    public ItemSelector deviceItem;
}
[Serializable]
public class CarriageContext : ItemContext
{
    [Header("Common")]
    public GameObject enginePrefab;
    public GameObject tenderPrefab;
    public GameObject healingRoomPrefab;
    public MountPoint[] mountPoints;
    public GameObject tenderCarriageReference;
    [HideInInspector]
    public string engineUri = string.Empty;
    [HideInInspector]
    public string tenderUri = string.Empty;
    [HideInInspector]
    public string tenderCarriageUri = string.Empty;
    [HideInInspector]
    public string healingRoomUri = string.Empty;
    [HideInInspector]
    public string soundsUri = string.Empty;
    [HideInInspector]
    public string carriageUpgradeUIUri = string.Empty;

    [Header("Turrets and devices")]
    public TurretSelector[] turrets;
    public DeviceSelector device;

    [Header("Carriage properties")]
    public float width;
    public float length;
    public float hp;
    public int goodsVolume;
    public int maxCrewSize;
    public int maxPassengerSize;
    public EPassengerCarriageClass passengerCarriageClass;
    [EnumFlag("Carriage type")]
    public ECarriageType carriageType;
    [Tooltip("Horse power")]
    public float brakingForce;
    public Vector3 tailJointOffset = Vector3.zero;
    public Vector3 headJointOffset = Vector3.zero;
    public float armorDensity;
    public float armorThickness;
    public float wallEvasion;
    public float acceptDamageCoeff;
    public float durability;
    public float flammability;
    public float floorCoeff;
    public int maxFixPointCountInCarriage = 3;
    [Range(0, 50)]
    public float armor = 10;
    public float smuggleCoefficient = 1;
    public float damageByExcessMaxSpeed = 5;
    public float emergencyBrakingRatio = 1;
    public float ramRatio = 1;
    public float maxMileageRate = 1;

    /// <summary>
    /// Set only by Cells: RowCount is the highest row index plus one, and ColumnCount is the cell
    /// count divided by RowCount. RowCount is only ever raised through Max, so it keeps the largest
    /// value seen across loads and assignments.
    /// </summary>
    public int RowCount { get; private set; }
    public int ColumnCount { get; private set; }

    List<FixSlot> _carriageElemetSlotList;

    CellContext[] _cells;
    public QuestItemRef tenderCarriage;
    public GameObject soundsPrefab;
    [Header("Carriage class")]
    public DateTimeUnityEditor startTime;
    public DateTimeUnityEditorSpan usingTimeSpan;
    public List<EStationType> stationTypeList;
    public GameObject carriageUpgradeUI;
    [Header("Locomotive dialog")]
    public int yearStartUsing = 1861;
    public string creatorName = "Big industrial company";
    [Header("Carriage upgrades")]
    public CarriageUpgadesContext upgadesContext;
    public int yearFinishUsing;
    [NonLocalizable]
    public string wikiUri;
    public Sprite historyImage;
    [Multiline]
    public string historicalDescription;

    /// <summary>
    /// Ensures upgadesContext is never null, even when no upgrades are configured.
    /// </summary>
    public CarriageContext()
    {
        upgadesContext = new CarriageUpgadesContext();
    }

    public CellContext[] Cells
    {
        get
        {
            String uri = GetViewURI(0);
            // A non-empty cache is returned as is. An empty view URI also returns the current
            // field unchanged, which may be null.
            if (_cells != null && _cells.Length > 0 || string.IsNullOrEmpty(uri))
            {
                return _cells;
            }
            GameObject carriage = Preloader.LoadGameObject(uri, false);
            // true includes inactive children, so disabled cells still count.
            CellContextHolder[] holders = carriage.GetComponentsInChildren<CellContextHolder>(true);
            _cells = new CellContext[holders.Length];
            for (int i = 0; i < holders.Length; i++)
            {
                _cells[i] = holders[i].context;
                RowCount = Mathf.Max(RowCount, holders[i].context.row + 1);
            }
            // Example: 12 holders with rows 0 to 2 give RowCount 3 and ColumnCount 4.
            ColumnCount  = _cells.Length / RowCount;
            return _cells;
        }
        set
        {
            foreach (CellContext context in value)
            {
                RowCount = Mathf.Max(RowCount, context.row + 1);
            }
            ColumnCount = value.Length / RowCount;
            _cells = value;
        }
    }

    /// <summary>
    /// Loads the first CarriageView under the view prefab and copies its slots into a new list,
    /// cached once non-null. If the view has no slots the field stays null, so the next read loads
    /// the prefab again.
    /// </summary>
    public List<FixSlot> CarriageElementSlotList
    {
        get
        {
            String uri = GetViewURI(0);
            if (_carriageElemetSlotList != null || string.IsNullOrEmpty(uri))
            {
                return _carriageElemetSlotList;
            }
            GameObject carriage = Preloader.LoadGameObject(uri, false);
            CarriageView view = carriage.GetComponentsInChildren<CarriageView>(true)[0];
            if (view != null && view.carriageElementSlots != null)
            {
                _carriageElemetSlotList = new List<FixSlot>();
                foreach (FixSlot slot in view.carriageElementSlots)
                {
                    _carriageElemetSlotList.Add(slot);
                }
            }
            return _carriageElemetSlotList;
        }
        set
        {
            _carriageElemetSlotList = value;
        }
    }

    /// <summary>
    /// True exactly when engineUri is non-empty.
    /// </summary>
    public bool HasEngine()
    {
        return !string.IsNullOrEmpty(engineUri);
    }
}
