/*
 * Four ICallbackProvider implementations that route carriage index queries, additions, removals
 * and layout resets to a destination. EmptyCallBackProvider does nothing, MarketCallbackProvider
 * and OwnershipCallbackProvider forward to a CarriageSlider, and TrainCallbackProvider forwards to
 * a Train. Each adding provider sets the carriage's ownership and train-connection flags before
 * handing it over. The market provider clears both flags, the ownership provider marks the
 * carriage owned but unconnected, and the train provider marks it owned and connected.
 */
using UnityEngine;

public class EmptyCallBackProvider : ICallbackProvider
{
    public int GetIndexByPosition(Vector3 position)
    {
        return 0;
    }

    public void AddAtPosition(Carriage carriage, int position)
    {
    }

    public bool Remove(Carriage carriage)
    {
        // Reports success without removing anything.
        return true;
    }

    public void ResetOffsets()
    {
    }
}

public class MarketCallbackProvider : ICallbackProvider
{
    private readonly CarriageSlider _marketSlider;

    private bool _drawDebug = false;

    public MarketCallbackProvider(CarriageSlider slider)
    {
        _marketSlider = slider;
    }

    public int GetIndexByPosition(Vector3 position)
    {
        // May return Count, which AddEntity treats as appending.
        return _marketSlider.GetIndexByPosition(position);
    }

    public void AddAtPosition(Carriage carriage, int position)
    {
        if (_drawDebug)
        {
            Debug.Log("[MarketCallbackProvider] :: Add Carriage " + carriage.Name);
        }
        // The flags are set before AddEntity, which raises the slider's OnUpdate, so its handlers
        // already see the new ownership state.
        carriage.IsOwnedByPlayer = false;
        carriage.IsConnecterToTrain = false;

        _marketSlider.AddEntity(carriage, position);
    }

    public bool Remove(Carriage carriage)
    {
        if (_drawDebug)
        {
            Debug.Log("[MarketCallbackProvider] :: Remove Carriage " + carriage.Name);
        }

        return _marketSlider.RemoveEntity(carriage);
    }

    public void ResetOffsets()
    {
        // Re-lays the slider's carriages around its current selection without forcing.
        _marketSlider.UpdatePositions(false);
    }
}

public class OwnershipCallbackProvider : ICallbackProvider
{
    private readonly CarriageSlider _slider;

    private bool _drawDebug = false;

    public OwnershipCallbackProvider(CarriageSlider slider)
    {
        _slider = slider;
    }

    public int GetIndexByPosition(Vector3 position)
    {
        return _slider.GetIndexByPosition(position);
    }

    public void AddAtPosition(Carriage carriage, int position)
    {
        if (_drawDebug)
        {
            Debug.Log("[OwnershipCallbackProvider] :: Add Carriage " + carriage.Name);
        }
        carriage.IsConnecterToTrain = false;
        carriage.IsOwnedByPlayer = true;

        _slider.AddEntity(carriage, position);
    }

    public bool Remove(Carriage carriage)
    {
        if (_drawDebug)
        {
            Debug.Log("[OwnershipCallbackProvider] :: Remove Carriage " + carriage.Name);
        }

        return _slider.RemoveEntity(carriage);
    }

    public void ResetOffsets()
    {
        _slider.UpdatePositions(false);
    }
}

public class TrainCallbackProvider : ICallbackProvider
{
    private bool _drawDebug = false;

    public TrainCallbackProvider(Train train)
    {
        Train = train;
    }

    private Train Train { get; set; }

    public int GetIndexByPosition(Vector3 position)
    {
        // The train provider ignores the position and always answers index 0.
        return 0;
    }

    public void AddAtPosition(Carriage carriage, int position)
    {
        if (_drawDebug)
        {
            Debug.Log("[TrainCallbackProvider] :: Add Carriage " + carriage.Name);
        }
        carriage.IsConnecterToTrain = true;
        carriage.IsOwnedByPlayer = true;

        Train.AddCarriageAtPosition(carriage, position);
    }

    public bool Remove(Carriage carriage)
    {
        if (_drawDebug)
        {
            Debug.Log("[TrainCallbackProvider] :: Remove Carriage " + carriage.Name);
        }

        // Success is whatever Train.RemoveCarriage reports.
        return Train.RemoveCarriage(carriage);
    }

    public void ResetOffsets()
    {
        Train.ResetOffsets();
    }
}
