using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the station arsenal settings: the turrets stations may offer, the update period and the
/// rates of removing and adding stock. The turret counterpart of DepoHolder.
/// </summary>
public class ArsenalHolder : MonoBehaviour {
    [Range(0f, 1f)]
    public float removeTurretRate = 0.5f;

    [Range(0f, 1f)]
    public float addTurretRate = 0.5f;

    public List<TurretSaveData> turretList;
    public DateTimeUnityEditorSpan updateSpan;

    /// <summary>
    /// Builds the arsenal offer for a station type. An entry is skipped when its item is missing or
    /// not allowed, its type is already in exceptionList, or it is outside its date window.
    /// </summary>
    public List<TurretArsenalData> GetTurretDataList(List<TurretSaveData> exceptionList, EStationType type) {
        var retVal = new List<TurretArsenalData>();
        var gameTime = Game.timeLine.Date;

        foreach (var item in turretList) {
            if (item == null) {
                continue;
            }

            var gameItem = ItemDataBase.GetItem(item.itemTypeUID);
            if (gameItem == null || !gameItem.permissions.Allowed) {
                continue;
            }

            var itemContext = item.GetTurretContext();
            if (itemContext == null ||
                exceptionList.Find(x => x.itemTypeUID == item.itemTypeUID) != null ||
                !MathHelper.IsDateIncluded(itemContext.startTime, itemContext.usingTimeSpan, gameTime)) {
                continue;
            }

            if (itemContext.stationTypeList.Contains(type)) {
                retVal.Add(new TurretArsenalData(new TurretSaveData(item)));
            }
        }

        return retVal;
    }
}
