/*
 * Serializable service settings plus the entity list passed between services and saved data. The
 * copy constructor duplicates the list, but the RepairEntityData objects stay shared between both
 * contexts.
 */
using System.Collections.Generic;

[System.Serializable]
public class RepairServiceContext
{
    public int maxEntities;
    public List<RepairEntityData> enititesData;
    public float amountPerDay = 100;
    public float costPerHP = 0.1f;

    public RepairServiceContext()
    {
        enititesData = new List<RepairEntityData>();
        maxEntities = 0;
    }

    public RepairServiceContext(RepairServiceContext reference)
    {
        amountPerDay = reference.amountPerDay;
        costPerHP = reference.costPerHP;
        maxEntities = reference.maxEntities;
        enititesData = new List<RepairEntityData>(reference.enititesData);
    }
}
