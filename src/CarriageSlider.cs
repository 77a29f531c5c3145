/*
 * Keeps an ordered list of carriages and lays them out along x around a central point, with the
 * selected carriage at that point and the rest packed to either side. InitWithContext must run
 * first, since layout distances come from the context's slider points. Init then fills the list,
 * registers carriages with CarriageManager, creates their station views and enables layout.
 * AddEntity, RemoveEntity, Next and Previous change the list or the selected index, re-lay
 * positions and raise OnUpdate. Forced CheckPreloading, run from Update and ActivateSlider, turns
 * dragging on near the centre and off beyond the hide distances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Отображает список вагонов на станции для дальнейшецй работы с ними
/// </summary>
public class CarriageSlider : TypedModel<CarriageSliderContext, CarriageSlider>
{
    /// <summary>
    /// Содержит интерфейс управления вагонами
    /// </summary>
    public class Factory : BaseFactory<CarriageSlider, CarriageSliderView, CarriageSliderController,
        CarriageSliderContext, CarriagesliderHolder, CarriageSlider.Factory>
    {
        protected override CarriageSlider InternalCreateModel(CarriageSliderContext context)
        {
            return new CarriageSlider().InitWithContextMain(context);
        }
    }

    public static readonly string DefaultSliderModelURI = @"Database/System/Station/Model/CarriageSliderContext";

    public static readonly string DefaultMarketSliderModelURI = @"Database/System/Station/Model/MarketCarriageSliderContext";
    /// <summary>
    /// Raised after AddEntity, a successful RemoveEntity, ActivateSlider, Next and Previous; Next
    /// and Previous raise it even when the selection did not move.
    /// </summary>
    public System.Action OnUpdate { get; set; }
    public bool IsActive { get; private set; }

    #region [ Local methods & variables ]

    #region [ Controller methods ]

    /// <summary>
    /// Вставляет модель в заданный индекс
    /// </summary>
    /// <param name="model">Модель вагона</param>
    /// <param name="offsetIndex">Индекс вставки</param>
    /// <returns>Добавление вагона в слайдер</returns>
    public bool AddEntity(Carriage model, int offsetIndex)
    {
        // A negative index, or one at or past Count (such as the Count that GetIndexByPosition can
        // return), appends the carriage instead.
        if (offsetIndex >= 0 && offsetIndex < _carriages.Count)
        {
            _carriages.Insert(offsetIndex, model);
        }
        else
        {
            _carriages.Add(model);
        }
        
        // The first add that makes two carriages moves the selection off slot 0 to slot 1, which
        // is the lowest slot Previous will step to.
        if (_currentCarriageIndex == 0 && _carriages.Count > 1)
        {
            _currentCarriageIndex = 1;
        }
        // Unforced CheckPreloading changes no drag flags, so dragging is updated only at the next
        // forced call; this method always returns true.
        CheckPreloading(false);
        UpdatePositions(false);
        if (OnUpdate != null)
        {
            OnUpdate();
        }

        if (_drawDebug)
        {
            Debug.Log(string.Format("Add carriage {0} Count: {1}", model.Name, ValuesCount));
        }
        return true;
    }
    /// <summary>
    /// Удаляет модель из слайдера
    /// </summary>
    /// <param name="model">Модель вагона</param>
    /// <returns>Успешность удаления(обо всем должен позаботоиться вызывающий)</returns>
    public bool RemoveEntity(Carriage model)
    {
        if (_carriages.Contains(model))
        {
            int index = _carriages.IndexOf(model);
            model.LastCarriageIndex = index;
            _carriages.Remove(model);

            // Removing the last carriage steps the selection back, and a selection that then sits
            // on the new last slot steps back once more. Example: with 4 carriages and selection
            // 2, removing index 3 or index 0 both leave 3 carriages with selection 1.
            if (index == _carriages.Count && _currentCarriageIndex > 0)
            {
                _currentCarriageIndex--;
            }

            if (_currentCarriageIndex == _carriages.Count - 1 && _currentCarriageIndex > 0)
            {
                _currentCarriageIndex--;
            }

            if (_carriages.Count == 1)
            {
                _currentCarriageIndex = 0;
            }

            UpdatePositions(false);
            CheckPreloading(false);
            if (OnUpdate != null)
            {
                OnUpdate();
            }

            if (_drawDebug)
            {
                Debug.Log(string.Format("Remove carriage {0} Count: {1}", model.Name, ValuesCount));
            }
            return true;
        }

        if (_drawDebug)
        {
            Debug.LogWarning(string.Format("Failed to Remove carriage {0} Count: {1}", model.Name, ValuesCount));
        }
        return false;
    }

    #endregion

    #region [ Model methods ]

    /// <summary>
    /// Получить кол-во отображаемых элементов
    /// </summary>
    public int ValuesCount
    {
        get { return _carriages.Count; }
    }

    private List<Carriage> _carriages;
    /// <summary>
    /// Список отображаемых элементов
    /// </summary>
    public List<Carriage> Carriages
    {
        get { return _carriages; }
    }

    /// <summary>
    /// Creates the station view and controller for a carriage and, when it holds a containable
    /// carriage, a second pair for that one with the holder passed in; the out values are not kept.
    /// Skipped while unit tests are running or when the model is null.
    /// </summary>
    public static void LoadViewInternal(Carriage model)
    {
        if (Game.IsUnitTestRunning || model == null)
        {
            return;
        }
        else
        {
            StationCarriageView carriageView;
            StationCarriageController carriageController;
            Carriage.Factory.Instance.CreateStationVC(model, out carriageView, out carriageController);

            if (model.ContainableCarriage != null)
            {
                Carriage containableCarriage = model.ContainableCarriage;
                StationCarriageView containerCarriageView;
                StationCarriageController containerCarriageController;
                Carriage.Factory.Instance.CreateStationVC(containableCarriage, out  containerCarriageView, out containerCarriageController, model);
            }
        }
    }

    #region [ Context methods ]

    /// <summary>
    /// Copies gap, collider and slider-point data, then derives distances from the central point to
    /// NearestBack and NearestForward (the hide distances used by CheckPreloading) and to
    /// FarForward (the cap on DoMove's offset). Position is added at both ends, so these distances
    /// do not depend on it.
    /// </summary>
    protected override CarriageSlider InitWithContext(CarriageSliderContext context)
    {
        _gap = context.gap;

        _colliderSize = context.colliderSize;
        _colliderCenter = context.colliderCenter;

        _sliderPoints = context.sliderPoints;
        _leftHideDistance = Vector3.Distance(GetPointPosition(ESliderPointType.Central), GetPointPosition(ESliderPointType.NearestBack));
        _rightHideDistance = Vector3.Distance(GetPointPosition(ESliderPointType.Central), GetPointPosition(ESliderPointType.NearestForward));
        _maxRightOffsetDistance = Vector3.Distance(GetPointPosition(ESliderPointType.Central), GetPointPosition(ESliderPointType.FarForward));
        return this;
    }

    #endregion

    public void Init(LinkedList<Carriage> values)
    {
        _sliderBounds = new Bounds(_colliderCenter + Position, new Vector3(_colliderSize.x, 10, _colliderSize.z));
        if (CarriageManager.instance != null)
        {
            foreach (var carriage in values)
            {
                CarriageManager.instance.Add(carriage);
                if (carriage.ContainableCarriage != null)
                {
                    CarriageManager.instance.Add(carriage.ContainableCarriage);
                }
            }
        }

        _carriages = new List<Carriage>();
        foreach (var carriage in values)
        {
            _carriages.Add(carriage);
        }

        if (_currentCarriageIndex == 0 && _carriages.Count > 1)
        {
            _currentCarriageIndex = 1;
        }

        // Cached once from the current Position; layout, drag checks and GetIndexByPosition all
        // measure from this point.
        _centralPoint = GetPointPosition(ESliderPointType.Central);

        PreloadAll();

        // Set last; until then CheckPreloading and UpdatePositions return without effect.
        _isReady = true;
    }

    private void PreloadAll()
    {
        foreach (var carriage in _carriages)
        {
            if (carriage != null)
            {
                LoadViewInternal(carriage);
            }
        }
    }

    public void ActivateSlider()
    {
        IsActive = true;
        UpdatePositions(true);
        CheckPreloading(true);
        if (OnUpdate != null)
        {
            OnUpdate();
        }
    }

    public void Update()
    {
        CheckPreloading(true);
    }

    /// <summary>
    /// True only while the selection is at most Count-3, so Next always leaves a carriage to the
    /// right of it; with 5 carriages the selection can advance to 3 but not to 4.
    /// </summary>
    public bool IsNextAvailable()
    {
        return _carriages != null && _carriages.Count > 0 && _carriages.Count - 1 > (_currentCarriageIndex + 1);
    }

    public void Next()
    {
        if (IsNextAvailable())
        {
            _currentCarriageIndex++;

            CheckPreloading(false);
            UpdatePositions(false);
        }
        if (OnUpdate != null)
        {
            OnUpdate();
        }
    }

    /// <summary>
    /// True only from index 2 up, so Previous never moves the selection below 1.
    /// </summary>
    public bool IsPrevAvailable()
    {
        return _currentCarriageIndex - 1 > 0;
    }

    public void Previous()
    {
        if (IsPrevAvailable())
        {
            _currentCarriageIndex--;

            CheckPreloading(false);
            UpdatePositions(false);
        }
        if (OnUpdate != null)
        {
            OnUpdate();
        }
    }

    public void DeactivateSlider()
    {
        IsActive = false;

        foreach (var carriage in _carriages)
        {
            if (carriage != null)
            {
                carriage.CanBeDragged = false;
            }
        }
    }

    /// <summary>
    /// Acts only when force is true and Init has finished; unforced calls leave every flag as it
    /// is.
    /// </summary>
    protected void CheckPreloading(bool force)
    {
        if (!_isReady)
        {
            return;
        }
        if (force && _carriages != null && _carriages.Count > 0)
        {
            for (int i = 0; i < _carriages.Count; i++)
            {
                Carriage currentCarriage = _carriages[i];
                if (currentCarriage != null)
                {
                    // Carriages after the selection are tested against the right hide distance,
                    // the selected one and those before it against the left one. In range they
                    // become draggable and interactive; out of range only dragging is switched
                    // off.
                    if (Vector3.Distance(currentCarriage.Position, _centralPoint) > (i > _currentCarriageIndex
                        ? _rightHideDistance
                        : _leftHideDistance))
                    {
                        if (currentCarriage.CanBeDragged)
                        {
                            currentCarriage.CanBeDragged = false;
                        }
                    }
                    else
                    {
                        if (!currentCarriage.CanBeDragged)
                        {
                            currentCarriage.CanBeDragged = true;
                        }
                        currentCarriage.EnableInteraction(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first point of the given type offset by Position, or Vector3.zero without that
    /// offset when no such point exists.
    /// </summary>
    public Vector3 GetPointPosition(ESliderPointType pointType)
    {
        for (int i = 0; i < _sliderPoints.Length; i++)
        {
            if (_sliderPoints[i].pointType == pointType)
            {
                return _sliderPoints[i].pointPosition + Position;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Lays out in two passes from the selection: forward to the end of the list at increasing +x,
    /// then, when the selection is past 0, back to index 0 at decreasing x. Each pass starts at the
    /// selected carriage, which resets the running offset, so that carriage is sent to the same
    /// spot twice.
    /// </summary>
    public void UpdatePositions(bool force = false)
    {
        if (_isReady && _carriages != null && _carriages.Count > 0)
        {
            float offset = 0;
            for (int i = _currentCarriageIndex; i < _carriages.Count; i++)
            {
                Carriage currentCarriage = _carriages[i];
                if (currentCarriage != null)
                {
                    DoMove(currentCarriage, i, _currentCarriageIndex, ref offset, true, force);
                }
            }

            offset = 0;
            if (_currentCarriageIndex > 0)
            {
                for (int i = _currentCarriageIndex; i >= 0; i--)
                {
                    if (i < _carriages.Count)
                    {
                        Carriage currentCarriage = _carriages[i];
                        if (currentCarriage != null)
                        {
                            DoMove(currentCarriage, i, _currentCarriageIndex, ref offset, false, force);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A containable carriage adds its length plus 1 to len and shifts the carriage by half its
    /// length plus 0.5. The selected carriage goes to the centre plus that shift and sets offset to
    /// half len plus gap. Any other carriage goes half len beyond offset, on +x when isMoveLeft is
    /// true and -x otherwise; offset then grows by len plus gap, clamped to 0..FarForward distance.
    /// </summary>
    private void DoMove(Carriage carriage, int index, int selectedCarriageIndex, ref float offset, bool isMoveLeft, bool force)
    {
        float len = carriage.Length;
        float containableOfset = 0;
        if (carriage.ContainableCarriage != null)
        {
            len += carriage.ContainableCarriage.Length + 1;
            containableOfset = carriage.ContainableCarriage.Length / 2 + 0.5f;
        }

        if (selectedCarriageIndex == index)
        {
            offset = (len / 2) + _gap;
            if (isMoveLeft)
            {
                ModelInterpolator.MoveTo(carriage, _centralPoint - new Vector3(-containableOfset, 0, 0), force);
            }
            else
            {
                ModelInterpolator.MoveTo(carriage, _centralPoint + new Vector3(containableOfset, 0, 0), force);
            }
        }
        else
        {
            if (isMoveLeft)
            {
                ModelInterpolator.MoveTo(carriage, _centralPoint + new Vector3(offset + (len / 2) + containableOfset, 0, 0), force);
            }
            else
            {
                ModelInterpolator.MoveTo(carriage, _centralPoint - new Vector3(offset + (len / 2) - containableOfset, 0, 0), force);
            }
            // Example with gap 1: a selected carriage of length 10 sets offset to 6; a following
            // one of length 8 with no containable lands 10 from the centre and leaves offset at
            // 15.
            offset += len + _gap;
            offset = Mathf.Clamp(offset, 0, _maxRightOffsetDistance);
        }
    }

    /// <summary>
    /// Compares only x with the midpoints between the centre and the nearest forward and back
    /// points. Past the forward midpoint gives selection+1, before the back midpoint gives
    /// selection-1, and the back test wins if both hold. The result is clamped to 0..Count; e.g.
    /// selection 2 of 5 with x past the forward midpoint gives 3.
    /// </summary>
    public int GetIndexByPosition(Vector3 position)
    {
        Vector3 middleFirstCarriageLength = (_centralPoint +
                                             GetPointPosition(ESliderPointType.NearestForward)) / 2;
        Vector3 middleSecondCarriageLength = (_centralPoint +
                                              GetPointPosition(ESliderPointType.NearestBack)) / 2;


        int offset = 0;
        if (position.x > middleFirstCarriageLength.x)
        {
            offset = 1;
        }
        if (position.x < middleSecondCarriageLength.x)
        {
            offset = -1;
        }
        return Mathf.Clamp(offset + _currentCarriageIndex, 0, _carriages.Count);
    }

    public bool IsInZone(Vector3 position)
    {
        return _sliderBounds.Contains(position);
    }

    /// <summary>
    /// Each containable carriage is unregistered and destroyed before its holder. CarriageManager
    /// is refreshed once with Update(0, false) after all removals, then the list is emptied before
    /// the base teardown.
    /// </summary>
    public override void Destroy()
    {
        foreach (var carriage in _carriages)
        {
            if (carriage.ContainableCarriage != null)
            {
                if (CarriageManager.instance != null)
                {
                    CarriageManager.instance.Remove(carriage.ContainableCarriage);
                }
                carriage.ContainableCarriage.Destroy();
            }

            if (CarriageManager.instance != null)
            {
                CarriageManager.instance.Remove(carriage);
            }
            carriage.Destroy();
        }
        if (CarriageManager.instance != null)
        {
            CarriageManager.instance.Update(0, false);
        }
        _carriages.Clear();
        base.Destroy();
    }

    private int _currentCarriageIndex;

    private SliderPoint[] _sliderPoints;

    private bool _isReady;

    private Vector3 _colliderCenter;

    private Vector3 _colliderSize;

    private Bounds _sliderBounds;

    private Vector3 _centralPoint;

    private float _gap;

    private float _leftHideDistance;

    private float _rightHideDistance;

    private float _maxRightOffsetDistance;

    private bool _drawDebug;

    #endregion

    #endregion

}
