/*
 * Sets up the station's carriage screen. Prepare loads the player's and the market's carriages
 * from the town depot into chains, builds a slider and callback provider for each, and sizes the
 * train drop zone from the station context. Activate shows the sliders and registers this manager
 * as the drag visitor provider, and GetDragVisitor then picks a cached visitor by the drop zone
 * under a position. SaveData writes slider contents back to the depot, and DestroyInstance clears
 * the cached visitors and tears the sliders down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StationCarriageManager : Singleton<StationCarriageManager>, IDragVisitorProvider
{
    /// <summary>
    /// Drop zone box centered on the drop position plus the collider offset, using the collider's x
    /// and z size and a fixed height of 10.
    /// </summary>
    public Bounds trainBounds;

    private LinkedList<Carriage> _marketCarriages;
    private LinkedList<Carriage> _playerCarriages;
    private EmptyCallBackProvider _emptyProvider;
    private bool _activated;
    /// <summary>
    /// The visitor caches are static, so they outlive an instance; ClearDragVisitorProvider resets
    /// them so that a new instance does not reuse visitors built around old providers.
    /// </summary>
    private static TrainDragVisitor _cachedTrainDragVisitor;
    private static OwnershipDragVisitor _cachedOwnershipDragVisitor;
    private static EmptyDragVisitor _cachedEmptyDragVisitor;
    private static MarketDragVisitor _cachedMarketDragVisitor;

    public Vector3 ColliderSize { get; set; }
    public Vector3 ColldierCenter { get; set; }
    public Vector3 Position { get; set; }

    public WorldMapTown Town { get; private set; }

    public CarriageSlider PlayerCarriageSlider { get; private set; }
    public CarriageSlider MarketCarriageSlider { get; private set; }

    public TrainCallbackProvider TrainProvider { get; private set; }
    public OwnershipCallbackProvider OwnershipProvider { get; private set; }
    public MarketCallbackProvider MarketProvider { get; private set; }

    public void Prepare(WorldMapTown town, StationContext context)
    {
        Town = town;
        //-зыгрузка
        LoadCarriages(Town.Depo.PlayerCarriageData, out _playerCarriages, true);
        LoadCarriages(Town.Depo.MarketCarriageData, out _marketCarriages, false);

        Position = context.trainDropZonePosition;
        ColliderSize = context.colliderSize;
        ColldierCenter = context.colliderCenter;

        trainBounds = new Bounds(Position + ColldierCenter, new Vector3(ColliderSize.x, 10, ColliderSize.z));

        TrainProvider = new TrainCallbackProvider(Train.userTrain);

        PlayerCarriageSlider = CarriageSlider.Factory.Instance.CreateMVCFromUri(CarriageSlider.DefaultSliderModelURI, true);
        PlayerCarriageSlider.Position = context.hangarSliderBonePosition;
        PlayerCarriageSlider.Init(_playerCarriages);

        OwnershipProvider = new OwnershipCallbackProvider(PlayerCarriageSlider);

        MarketCarriageSlider = CarriageSlider.Factory.Instance.CreateMVCFromUri(CarriageSlider.DefaultMarketSliderModelURI, true);
        MarketCarriageSlider.Position = context.marketSliderBonePosition;
        MarketCarriageSlider.Init(_marketCarriages);

        MarketProvider = new MarketCallbackProvider(MarketCarriageSlider);

        _emptyProvider = new EmptyCallBackProvider();


        // Activating and then deactivating each slider right after Init leaves both inactive until
        // Activate is called.
        PlayerCarriageSlider.ActivateSlider();
        MarketCarriageSlider.ActivateSlider();
        PlayerCarriageSlider.DeactivateSlider();
        MarketCarriageSlider.DeactivateSlider();
    }

    public void Activate()
    {
        // Repeat calls return early, so sliders and provider registration happen only once per
        // activation.
        if (_activated)
        {
            return;
        }

        _activated = true;

        PlayerCarriageSlider.ActivateSlider();
        MarketCarriageSlider.ActivateSlider();
        DragVisitorFactory.SetProvider(this);

        foreach (var carriage in Train.userTrain.Carriages)
        {
            carriage.ShowItemViews(false);
        }
    }

    private bool IsInTrainDropZone(Vector3 position)
    {
        return trainBounds.Contains(position);
    }

    private bool IsInOwnershipDropZone(Vector3 position)
    {
        return PlayerCarriageSlider != null && PlayerCarriageSlider.IsInZone(position);
    }

    private bool IsInMarketDropZone(Vector3 position)
    {
        return MarketCarriageSlider != null && MarketCarriageSlider.IsInZone(position);
    }

    /// <summary>
    /// Orders containers whose first carriage type has a non-empty engineUri before those without
    /// one. Everything else, including null or empty containers, compares as equal, and Array.Sort
    /// is not stable, so the depot order among equals is not guaranteed.
    /// </summary>
    private static int ContainerComparator(CarriageDataContainer lhs, CarriageDataContainer rhs)
    {
        if (lhs != null && rhs != null
            && lhs.carriages != null && lhs.carriages.Count > 0
            && rhs.carriages != null && rhs.carriages.Count > 0)
        {
            CarriageContext lhsContext = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(lhs.carriages[0].carriageSaveData.itemTypeUID).Context;
            CarriageContext rhsContext = ItemDataBase.GetItem<CarriageHolder, CarriageContext>(rhs.carriages[0].carriageSaveData.itemTypeUID).Context;

            if (lhsContext.engineUri != String.Empty && rhsContext.engineUri == String.Empty)
            {
                return -1;
            }
            if (lhsContext.engineUri == String.Empty && rhsContext.engineUri != String.Empty)
            {
                return 1;
            }
        }
        return 0;
    }

    private static void LoadCarriages(List<CarriageDataContainer> containerList, out LinkedList<Carriage> result, bool isOwnedByPlayer)
    {
        result = new LinkedList<Carriage>();

        // Sorts a copy, so the depot's own list keeps its order.
        CarriageDataContainer[] sorted = new CarriageDataContainer[containerList.Count];
        for (int i = 0; i < sorted.Length; i++)
        {
            sorted[i] = containerList[i];
        }

        Array.Sort(sorted, ContainerComparator);

        foreach (CarriageDataContainer container in sorted)
        {
            if (container != null && container.carriages != null)
            {
                // Carriages in one container are linked through ContainableCarriage, and only the
                // first one goes into the result.
                Carriage firstCarriage = null;
                Carriage prevCarriage = null;

                foreach (CarriageData data in container.carriages)
                {
                    Carriage carriage = ItemManager.CreateItem(data.carriageSaveData) as Carriage;
                    if (carriage != null)
                    {
                        carriage.IsOwnedByPlayer = isOwnedByPlayer;
                        carriage.IsConnecterToTrain = false;
                        carriage.ApplyModifiers(data);

                        if (firstCarriage == null)
                        {
                            firstCarriage = carriage;
                        }

                        if (prevCarriage != null)
                        {
                            prevCarriage.ContainableCarriage = carriage;
                        }

                        prevCarriage = carriage;
                    }
                }
                // If no carriage in the container could be created, firstCarriage is null and a
                // null entry is added.
                result.AddLast(firstCarriage);
            }
        }
    }

    public void OnBuyCarriage(Carriage carriage)
    {
        if (carriage.IsLocomotive)
        {
            Game.statisticManager.IncrementTotalStatistic(ETotalStatKey.Locomotives, 1);
            Game.statisticManager.SendEvent(EStatKey.BuyLocomotive, carriage.Name);

            if (carriage.Name == "Sierra 4-6-0")
            {
                SALManager.UnlockAchievement(EAchievement.TRAIN_BUY_SIERRA);
            }
        }
        else
        {
            Game.statisticManager.IncrementTotalStatistic(ETotalStatKey.Carriages, 1);

            Game.statisticManager.SendEvent(EStatKey.BuyCarriage, carriage.Name);
        }
    }

    public void OnSellCarriage(Carriage carriage)
    {}

    /// <summary>
    /// Saves both sliders into the depot before refreshing station characters and the train info
    /// panel.
    /// </summary>
    public void SaveData()
    {
        Town.Depo.SaveFromCarriageSlider(PlayerCarriageSlider, MarketCarriageSlider);
        Station.Instance.UpdatePlayerCharacters();
        UIManager.instance.PanelTrainInfo.UpdateInfo();
    }

    public void Deactivate()
    {
        if (_activated)
        {
            _activated = false;
            PlayerCarriageSlider.DeactivateSlider();
            MarketCarriageSlider.DeactivateSlider();
        }
    }

    /// <summary>
    /// Clears the static visitor caches before deactivating and destroying the sliders, then hands
    /// off to the base teardown.
    /// </summary>
    protected override void DestroyInstance()
    {
        ClearDragVisitorProvider();
        Deactivate();
        PlayerCarriageSlider.Destroy();
        MarketCarriageSlider.Destroy();
        PlayerCarriageSlider = null;
        MarketCarriageSlider = null;
        _marketCarriages = null;
        _playerCarriages = null;
        TrainProvider = null;
        OwnershipProvider = null;
        MarketProvider = null;
        _emptyProvider = null;

        Town = null;

        base.DestroyInstance();
    }

    /// <summary>
    /// Zones are checked in order of ownership, train and market, with the empty visitor as the
    /// fallback. Each visitor is built on first use, captures the providers that exist at that
    /// moment, and is reused afterwards.
    /// </summary>
    public IDragVisitor GetDragVisitor(Vector3 position)
    {
        if (IsInOwnershipDropZone(position))
        {
            if (_cachedOwnershipDragVisitor == null)
            {
                _cachedOwnershipDragVisitor = new OwnershipDragVisitor(MarketProvider, TrainProvider);
                _cachedOwnershipDragVisitor.Init(OwnershipProvider);
            }
            return _cachedOwnershipDragVisitor;
        }

        if (IsInTrainDropZone(position))
        {
            if (_cachedTrainDragVisitor == null)
            {
                _cachedTrainDragVisitor = new TrainDragVisitor(Train.userTrain, OwnershipProvider, MarketProvider);
                _cachedTrainDragVisitor.Init(TrainProvider);
            }
            return _cachedTrainDragVisitor;
        }

        if (IsInMarketDropZone(position))
        {
            if (_cachedMarketDragVisitor == null)
            {
                _cachedMarketDragVisitor = new MarketDragVisitor(OwnershipProvider, TrainProvider);
                _cachedMarketDragVisitor.Init(MarketProvider);
            }
            return _cachedMarketDragVisitor;
        }

        if (_cachedEmptyDragVisitor == null)
        {
            _cachedEmptyDragVisitor = new EmptyDragVisitor(Train.userTrain, MarketProvider, OwnershipProvider);
            _cachedEmptyDragVisitor.Init(_emptyProvider);
        }
        return _cachedEmptyDragVisitor;
    }

    private void ClearDragVisitorProvider()
    {
        _cachedTrainDragVisitor = null;
        _cachedOwnershipDragVisitor = null;
        _cachedEmptyDragVisitor = null;
        _cachedMarketDragVisitor = null;
    }
}
