/*
 * Runs the world-map route panel: it lists the waypoints of the planned route and shows the coal
 * needed against the coal in the tender, plus travel time, arrival date and consumption rate. It
 * also starts or stops travel, buys coal, slides the panel off screen and edits travel options.
 * SetRoute rebuilds the waypoint list and calls UpdateInfo. UpdateInfo fills _requiredCoal, which
 * IsCoalEnough and the button states depend on, so UpdateInfo must run whenever the route, train
 * or consumption rate changes. Button handlers feed back into SetRoute to redraw after travel
 * starts, stops or coal is bought.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class UIWorldMapRouteDialog : NUBaseObject
{
    /// <summary>
    /// Tracks whether the panel is slid off screen. SetHideState keeps it in step with the panel's
    /// real position.
    /// </summary>
    private bool _isHide;

    public Color coalNormalColor;

    public Sprite ruPanelSprite;
    public Sprite rdPanelSprite;
    public Sprite leftSprite;
    public Sprite rightSprite;

    public Slider coalConsumptionSlider;
    public Toggle autoEnterToggle;
    public Toggle automaticallyBuyCoal;

    public Button hideButton;

    private GameObject _root;
    private Transform _field;
    private GameObject _waypoint;
    private List<GameObject> _waypointsList;

    private WorldMapRoute _route;

    /// <summary>
    /// Last values computed by UpdateInfo. _requiredCoal is in kilograms of coal for the whole
    /// route.
    /// </summary>
    private float _requiredCoal;
    private float _travelDays;
    private float _splineDistance;

    private Text _coalValue;
    private Text _timeValue;
    private Text _arrivalDateValue;
    private Text _coalConsumptionValue;
    private Button _travelButton;
    private Button _stopButton;
    private Image _hideButtonSprite;
    private RectTransform _mainRect;
    private Button _buyCoalButton;

    public static UIWorldMapRouteDialog Create()
    {
        var go = Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefUIWorldMapRouteDialog);
        // Passing false keeps the prefab's local layout instead of its world position.
        go.transform.SetParent(UIManager.instance.NURoot, false);

        return go.GetComponent<UIWorldMapRouteDialog>();
    }

    [UsedImplicitly]
    public void Awake()
    {
        _isHide = false;
        _mainRect = transform.GetComponent<RectTransform>();

        _root = transform.gameObject;
        _field = transform.GetTransformInChildren("Content");
        // The waypoint row serves as a template. It is hidden and moved out of Content so it is
        // neither shown nor laid out among the cloned rows.
        _waypoint = _field.GetTransformInChildren("Waypoint").gameObject;
        if (_waypoint != null)
        {
            _waypoint.SetActive(false);
            _waypoint.transform.SetParent(transform);
        }

        // The corner sprites are replaced only when both are assigned, so the two corners always
        // match.
        if (ruPanelSprite != null && rdPanelSprite != null)
        {
            transform.GetTransformInChildren("TR").gameObject.GetComponent<Image>().sprite = ruPanelSprite;
            transform.GetTransformInChildren("BR").gameObject.GetComponent<Image>().sprite = rdPanelSprite;
        }

        _coalValue = transform.GetTransformInChildren("CoalValue").GetComponent<Text>();
        _timeValue = transform.GetTransformInChildren("TimeValue").GetComponent<Text>();
        _arrivalDateValue = transform.GetTransformInChildren("ArrivalDateValue").GetComponent<Text>();
        _coalConsumptionValue = transform.GetTransformInChildren("ConsumptionValue").GetComponent<Text>();

        _travelButton = transform.GetTransformInChildren("TravelButton").GetComponent<Button>();
        _stopButton = transform.GetTransformInChildren("StopButton").GetComponent<Button>();
        _hideButtonSprite = hideButton.transform.GetTransformInChildren("HideButtonSprite").GetComponent<Image>();

        _buyCoalButton = transform.GetTransformInChildren("BuyCoalButton").GetComponent<Button>();
        _buyCoalButton.onClick.AddListener(OnBuyCoalButtonClick);
        // The buy-coal button starts hidden and is wired here, not in the prefab.
        _buyCoalButton.gameObject.SetActive(false);

        _waypointsList = new List<GameObject>();
    }

    public void SetRoute(WorldMapRoute route)
    {
        // Old rows are destroyed before the route changes, so a null or empty route leaves an
        // empty list.
        ClearWaypoints();

        _route = route;

        // Runs before the empty check so a null or empty route still resets the info fields to
        // dashes.
        UpdateInfo();

        if (_route == null || _route.RouteNodes.Count == 0)
        {
            return;
        }

        var waypoints = _route.GetWaypoints();
        // wayLength is the running distance from the first route node to each waypoint. For
        // example, with A→B of 40 and B→C of 25, B is labelled 40 and C is labelled 65.
        float wayLength = 0;
        int firstId = _route.RouteNodes[0];
        if (waypoints.Count > 0)
        {
            Route firstRoute = WorldMap.RouteMatrix.GetRoute(firstId, waypoints[0].Id);
            if (firstRoute != null)
            {
                wayLength = WorldMap.RouteMatrix.GetRoute(firstId, waypoints[0].Id).distance;
            }
        }
        for (int i = 0; i < waypoints.Count; i++)
        {
            _waypointsList.Add(AddWaypoint(waypoints[i].Town.Name, waypoints[i].Id, wayLength));

            if (i < waypoints.Count - 1)
            {
                var nextRoute = WorldMap.RouteMatrix.GetRoute(waypoints[i].Id, waypoints[i + 1].Id);
                wayLength += nextRoute.distance;
            }
        }
    }
    
    public void UpdateInfo()
    {
        Train userTrain = Train.userTrain;

        // Временный фикс ошибки с активацией обьекта, которого не существует
        if (userTrain != null && userTrain.Locomotive != null && _route != null && _route.RouteNodes.Count > 0)
        {
            TrainEngine trainEngine = userTrain.Locomotive.Engine;

            // Route distance is in world-map units. It is converted to meters and multiplied by
            // the engine's kg per meter for the train's mass and the chosen consumption rate.
            _splineDistance = _route.Distance;
            float metersDistance = _splineDistance * MathHelper.CnvWorldMapLenghtToMeter;
            _requiredCoal = metersDistance * trainEngine.GetSpendedCoalKgPerMeter(userTrain.Mass, userTrain.wmCoalConsumptionRate);

            _travelButton.interactable = IsCoalEnough;

            _travelDays = Train.GetDaysInTheWay(metersDistance, userTrain.Movement.MaxSpeed);

            _coalValue.text = UIHelper.ExtendedMassToString(_requiredCoal, false) + "/" + UIHelper.ExtendedMassToString(Train.userTrain.Tender.CoalMass, true);
            _coalValue.color = IsCoalEnough? coalNormalColor : Color.red;
            _timeValue.text = UIHelper.DaysHoursShortToString(_travelDays);

            // Days are converted to ticks at 10,000,000 ticks per second. For example, 1.5 days is
            // 1.296e12 ticks, or 36 hours after the current game date.
            TimeSpan deltaTimeSpan = new TimeSpan((long)(_travelDays * 86400 * 10000000)); // 86400 - Секунд в сутках.
            DateTime arrivalDate = Game.timeLine.Date + deltaTimeSpan;

            _arrivalDateValue.text = UIHelper.DayOfMonthAndTimeToString(arrivalDate);

            float spendedCoalPerMeter = trainEngine.GetSpendedCoalKgPerMeter(userTrain.Mass, userTrain.wmCoalConsumptionRate);
            _coalConsumptionValue.text = UIHelper.CoalConsumptionToString(spendedCoalPerMeter);

            WorldMapNode currNode = Game.wmNodeManager.GetNode(_route.CurrentNodeID);
            // Stopping is allowed only while stationary at a real town node.
            _stopButton.interactable = !WorldMap.instance.IsTrainMoving && currNode.IsRealTown && _route.RouteNodes.Count > 0;

            // This final assignment overrides the earlier one: travel is disabled while moving,
            // and otherwise needs enough coal and a non-empty route.
            if (WorldMap.instance.IsTrainMoving)
            {
                _travelButton.interactable = false;
            }
            else
            {
                _travelButton.interactable = IsCoalEnough && _route.RouteNodes.Count > 0;
            }
        }
        else
        {
            _coalValue.text = "-";
            _travelButton.interactable = false;
            _stopButton.interactable = false;
            _coalValue.color = coalNormalColor;
            _timeValue.text = "-";
            _arrivalDateValue.text = "-";
            _coalConsumptionValue.text = "-";
        }
    }

    [UsedImplicitly]
    public void OnTravelButtonClick()
    {
        // The travel button toggles. While moving, it stops the train, redraws the route from the
        // new position and brings the panel back.
        if (WorldMap.instance.IsTrainMoving)
        {
            WorldMap.instance.StopMoving();
            SetRoute(_route);
            SetHideState(false);
        }
        else if (_route != null && _route.RouteNodes.Count > 0 && IsCoalEnough)
        {
            // Starting also needs WorldMap's permission to leave the current town. When it is
            // refused, nothing changes.
            if (WorldMap.CanPlayerLiveTown())
            {
                WorldMap.instance.StartMoving();

                _stopButton.interactable = false;
                _travelButton.interactable = false;
                SetHideState(true);
            }
        }
        else if (!IsCoalEnough)
        {
            SetHideState(false);
        }
    }

    public void OnAutoBuyCoalToggleClick(bool on)
    {
        Options.AutomaticallyBuyCoal = on;
    }

    public void OnAutoEnterToggleClick(bool on)
    {
        Options.AutomaticallyEnterTown = on;
    }

    public void OnHideButtonClick()
    {
        Game.soundManager.PlayUISound(ESoundUI.ShowHidePanel);

        // Flips the stored state, so the button alternates between hidden and shown even when
        // SetHideState was last called from elsewhere.
        _isHide = !_isHide;
        SetHideState(_isHide);
        // Passes 0.2 to the tooltip manager's postponed update, to follow the panel's move.
        UIManager.instance.ToolTipManager.SetPostponedUpdate(0.2f);
    }

    public void SetHideState(bool state)
    {
        _hideButtonSprite.sprite = state ? rightSprite : leftSprite;
        // Hiding shifts the panel right by its own width along x. Showing returns it to x = 0,
        // leaving y unchanged.
        _mainRect.anchoredPosition = new Vector2(state ? _mainRect.GetWidth() : 0, _mainRect.anchoredPosition.y);

        _isHide = state;

        if (!state)
        {
           UIManager.instance.PanelTop.ShowDownMenu(false);
        }
    }

    private void OnBuyCoalButtonClick()
    {
        // Coal is bought in the town at the player's current node. Away from a town, the click
        // does nothing.
        var town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
        if (town == null)
            return;

        // The callback runs after the purchase. It recomputes the route and required coal, then
        // starts travel through the usual button path when the route can move.
        Game.economyManager.BuyCoalFullTender(town, () =>
        {
            SetRoute(_route);

            if (_route.CanMove())
            {
                OnTravelButtonClick();
            }
        });
    }

    [UsedImplicitly]
    public void OnStopButtonClick()
    {
        if (_route == null)
            return;

        var isTrainMoving = WorldMap.instance != null && WorldMap.instance.IsTrainMoving;

        // The route is reset only when it can move and the train is stationary. The redraw then
        // shows the cleared route.
        if (_route.CanMove() && !isTrainMoving)
        {
            _route.Reset();
            SetRoute(_route);
        }
    }

    // Обёртки (сокращения длинных имен)
    private bool IsCoalEnough
    {
        get
        {
            // Both amounts go through MathHelper.RoundIntegerPart before comparing. The required
            // side is whatever UpdateInfo last computed.
            float remainedCoal = MathHelper.RoundIntegerPart(Train.userTrain.Tender.CoalMass);
            float requiredCoal = MathHelper.RoundIntegerPart(_requiredCoal);

            return remainedCoal >= requiredCoal;
        }
    }

    public override void Show(bool showState = true)
    {
        // Before the panel appears, the slider range runs from the modifier minimum to 1, and the
        // controls are synced with the train's current rate and the stored options.
        if (showState)
        {
            coalConsumptionSlider.minValue = SpecialModifiersTrain.Context.minWMCoalConsumptionRate;
            coalConsumptionSlider.maxValue = 1;

            coalConsumptionSlider.value = Train.userTrain.wmCoalConsumptionRate;
            autoEnterToggle.isOn = Options.AutomaticallyEnterTown;
            automaticallyBuyCoal.isOn = Options.AutomaticallyBuyCoal;
        }

        if (_root.gameObject.activeSelf != showState)
        {
            _root.gameObject.SetActive(showState);
        }
    }

    /// <summary>
    /// Returns null when there is no template. The caller adds that null to the list unchanged.
    /// </summary>
    private GameObject AddWaypoint(string waypointName, int nodeId, float distance)
    {
        GameObject waypoint = null;
        if (_waypoint != null)
        {
            waypoint = Instantiate(_waypoint);
            waypoint.SetActive(true);

            waypoint.transform.SetParent(_field);
            waypoint.transform.localScale = Vector3.one;
            Text waypointText = waypoint.GetComponentInChildren<Text>();
            if (waypointText != null)
            {
                waypointText.text = waypointName.Localize(ELCategory.Name);
            }
            WorldMapRouteWaypointController waypointController = waypoint.GetComponent<WorldMapRouteWaypointController>();
            if (waypointController != null)
            {
                // The controller gets the route, the node and the cumulative distance worked out
                // in SetRoute.
                waypointController.Init(_route, nodeId, distance);
            }
        }

        return waypoint;
    }

    private void ClearWaypoints()
    {
        for (var i = 0; i < _waypointsList.Count; i++)
        {
            Destroy(_waypointsList[i]);
        }
        _waypointsList.Clear();
    }

    [UsedImplicitly]
    public void OnCoalConsumptionSliderChage()
    {
        // The new rate is stored on the train, then the coal, time and arrival figures are
        // recomputed.
        Train.userTrain.wmCoalConsumptionRate = coalConsumptionSlider.value;
        UpdateInfo();
    }
}
