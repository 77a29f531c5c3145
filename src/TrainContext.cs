/*
 * Serializable train setup whose constructor points the view at a fixed model path and gives
 * locomotive, tender and carriages non-null empty defaults, with coal consumption rate 1.
 */
using System.Collections.Generic;

[System.Serializable]
public class TrainContext : BaseContext
{
    public string name = string.Empty;
    public float wmCoalConsumptionRate;
    public CarriageData locomotiveData;
    public CarriageData tenderData;
    public List<CarriageData> carriageData;

    public TrainContext()
    {
        viewUri = new[] { "Database/System/Trains/TrainJoeModel" };
        locomotiveData = new CarriageData();
        tenderData = new CarriageData();
        carriageData = new List<CarriageData>();
        wmCoalConsumptionRate = 1.0f;
    }
}
