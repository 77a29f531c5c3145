/// <summary>
/// Pairs a carriage data container with the CarriageContext read from it at construction.
/// </summary>
public class CarriageDepoData
{        
    public CarriageDepoData(CarriageDataContainer dataContainer)
    {
        DataContainer = dataContainer;
        Context = dataContainer.Context;
    }

    public CarriageDataContainer DataContainer { get; private set; }
    public CarriageContext Context { get; private set; }
}
