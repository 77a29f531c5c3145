/*
 * Holds the saved carriages as a list and can deep-copy it. The first entry's item type UID
 * identifies the carriage definition. Context uses that UID to look up a CarriageHolder in
 * ItemDataBase.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;


[System.Serializable]
public class CarriageDataContainer
{
    public List<CarriageData> carriages;

    public CarriageDataContainer()
    {
        carriages = new List<CarriageData>();
    }

    public CarriageDataContainer(CarriageDataContainer reference)
    {
        carriages = new List<CarriageData>();
        foreach (CarriageData item in reference.carriages)
        {
            carriages.Add(new CarriageData(item));
        }
    }

    /// <summary>
    /// Returns null in two cases: the list is empty (CarriageUid gives -1), or the database has no
    /// holder for the UID.
    /// </summary>
    public CarriageContext Context 
    {
        get 
        {
            int uid = CarriageUid;
            if (uid == -1)
            {
                return null;
            }
            CarriageHolder holder = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(uid);

            return holder != null ? holder.Context : null;
        }
    }

    /// <summary>
    /// Only the first carriage decides the UID. An empty list logs an error and returns the -1
    /// sentinel, which Context checks for.
    /// </summary>
    public int CarriageUid
    {
        get
        {
            if (carriages.Count == 0)
            {
                Debug.LogError("Can't fine UID for CarriageData");
                return -1;
            }
            return carriages[0].carriageSaveData.itemTypeUID;
        }
    }
}
