/*
 * Holds the depot's configured locomotive and carriage entries as a singleton created lazily from
 * a prefab, and answers which of them are on offer. GetCarriageDataList filters these entries by
 * item permission, date window, an exclusion list and station type. The achievement check gathers
 * the player's locomotives and unlocks the achievement only when they include every configured
 * locomotive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DepoHolder : MonoBehaviour {
    private static DepoHolder _instance;

    [Range(0f, 1f)]
    public float replaceOldCarriageClassRate = 0.5f;

    [Range(0f, 1f)]
    public float changeAssortmentRate = 0.5f;

    public List<CarriageDataContainer> locomotiveList;
    public List<CarriageDataContainer> carriageList;
    public DateTimeUnityEditorSpan updateSpan;
    public DateTimeUnityEditor startNewCarriageMessageData;

    public static DepoHolder Instance {
        get {
            if (_instance == null) //Initialize depo holder, if it none
            {
                // The first access instantiates the depot prefab from the GUI modifiers context;
                // later calls reuse that instance until Unity destroys it.
                GameObject depoPref = SpecialModifiersGUI.Context.PrefStationDepoHolder;
                _instance = Instantiate(depoPref).GetComponent<DepoHolder>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// True once the game date reaches the configured start date for the new-carriage message.
    /// </summary>
    public bool EnableShowMessageAboutNewCarriage { get { return startNewCarriageMessageData.SystemDateTime <= Game.timeLine.Date; } }

    //Return all items in depos by Uid (No copies)
    public List<int> GetUniqueCarriageUriList() {
        var retVal = new List<int>();

        // Locomotives come first, then carriages, and the result keeps that order.
        var allItems = new List<CarriageDataContainer>();
        allItems.AddRange(locomotiveList);
        allItems.AddRange(carriageList);
        foreach (var item in allItems) {
            int itemUid = item.CarriageUid;

            if (itemUid == DefaultConstants.InvalidItemId)
                continue;

            retVal.Add(itemUid);
        }

        return retVal;
    }

    /// <summary>
    /// Returns an empty list when both flags are false. An entry survives only if it has carriages,
    /// an allowed item, a context not already in exceptionList, a date window covering today and
    /// the requested station type.
    /// </summary>
    public List<CarriageDepoData> GetCarriageDataList(List<CarriageDepoData> exceptionList, EStationType type, bool isLoco, bool isCarriage) {
        var allItems = new List<CarriageDataContainer>();
        if (isLoco) {
            allItems.AddRange(locomotiveList);
        }
        if (isCarriage) {
            allItems.AddRange(carriageList);
        }

        var retVal = new List<CarriageDepoData>();
        var gameTime = Game.timeLine.Date;

        foreach (var item in allItems) {
            if (item == null || item.carriages.Count == 0) {
                continue;
            }

            var gameItem = ItemDataBase.GetItem(item.CarriageUid);
            if (gameItem == null || !gameItem.permissions.Allowed) {
                continue;
            }

            var itemContext = item.Context;
            // Exclusion is matched by the Context object, not by uid; the date test checks the
            // context's start time and using span against the current game date.
            if (itemContext == null ||
                exceptionList.Find(x => x.Context == itemContext) != null ||
                !MathHelper.IsDateIncluded(itemContext.startTime, itemContext.usingTimeSpan, gameTime)) {
                continue;
            }

            if (itemContext.stationTypeList.Contains(type)) {
                retVal.Add(new CarriageDepoData(item));
            }
        }

        return retVal;
    }

    //ACHIEVEMENTS
    public void CheckAchievementCollectAllLocomotives() {
        List<WorldMapTown> towns = Game.wmNodeManager.TownList;
        List<int> carriageUriList = new List<int>();

        foreach (var town in towns) {
            foreach (var data in town.Depo.PlayerCarriageData) {

                // Empty depot slots are skipped; otherwise the slot's first carriage decides
                // whether it is a locomotive, by having an engine prefab.
                if (data.carriages.Count == 0) continue;

                CarriageHolder item = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(data.carriages[0].carriageSaveData.itemTypeUID);
                if (item.Context.enginePrefab == null)
                    continue;

                if (!carriageUriList.Contains(data.CarriageUid))
                    carriageUriList.Add(data.CarriageUid);
            }
        }
        
        if (Train.userTrain != null) {
            foreach (Carriage carriage in Train.userTrain.Carriages) {
                if (carriage.IsLocomotive && !carriageUriList.Contains(carriage.BaseTypeID))
                    carriageUriList.Add(carriage.BaseTypeID);
            }
        }
        
        // Any configured locomotive missing from the collected uids ends the check; with an empty
        // locomotiveList the achievement unlocks at once.
        foreach (CarriageDataContainer dataLocomotive in locomotiveList) {
            if (!carriageUriList.Contains(dataLocomotive.CarriageUid))
                return;
        }

        SALManager.UnlockAchievement(EAchievement.TRAIN_COLLECT_ALL_LOCOMOTIVES);
    }
}
