/*
 * Two side buttons switch the station between crew, depot and market modes. In crew mode the left
 * button leads to the depot and the right one to the market; the depot shows only the right button
 * and the market only the left one, each of which returns to crew. Depot and market can be entered
 * only while their features are enabled; ChangeState checks this, and feature toggles update which
 * buttons are shown. VisualizeState sets the button visibility, captions and tooltips, then
 * refreshes the tooltip manager and the market goods panel.
 */
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;


public class NUStationButtonsPanel : MonoBehaviour, IFeatureToggleObserver, ILocalized
{
    public GameObject buttonLeft;
    public GameObject buttonRight;
    public Text textButtonLeft;
    public Text textButtonRight;
    public NUToolTip toolTipLeft;
    public NUToolTip toolTipRight;

    /// <summary>
    /// The same keys are used to register observers and to look up the feature values.
    /// </summary>
    private readonly WhatKey depotFeatureKey = new BuildingWhatKey(ETownBuilding.Depot);
    private readonly WhatKey marketFeatureKey = new BuildingWhatKey(ETownBuilding.Market);

    void Awake()
    {
        LocalizationHelper.RegisterLocalized(this);

        // The observers are registered only if the feature manager already exists at Awake.
        if (Game.featureManager != null)
        {
            Game.featureManager.RegisterFeatureObserver(new FeatureRef(depotFeatureKey), this);
            Game.featureManager.RegisterFeatureObserver(new FeatureRef(marketFeatureKey), this);
        }
    }

    public void Init(EStationMode stationMode)
    {
        ChangeState(stationMode);
    }

    public void ChangeState(EStationMode stationMode)
    {
        switch (stationMode)
        {
            case EStationMode.CrewManager:
                // Crew mode is always allowed. A disabled depot or market leaves the mode
                // unchanged, but VisualizeState still runs.
                Station.Instance.StationMode = EStationMode.CrewManager;
                break;
            case EStationMode.CarriageManager:
                if (isDepotAllowed) Station.Instance.StationMode = EStationMode.CarriageManager;
                break;
            case EStationMode.MarketManager:
                if (isMarketAllowed) Station.Instance.StationMode = EStationMode.MarketManager;
                break;
        }
        VisualizeState();
    }

    public void Start()
    {
        toolTipLeft.isLocalized = true;
        toolTipRight.isLocalized = true;
    }

    private bool isMarketAllowed {
        get {
            return Game.featureManager.FeatureValue(marketFeatureKey, true);
        }
    }

    private bool isDepotAllowed {
        get {
            return Game.featureManager.FeatureValue(depotFeatureKey, true);
        }
    }

    public void OnClickLeftButton()
    {
        // The depot mode has no case here, because that mode hides the left button.
        switch (Station.Instance.StationMode)
        {
            case EStationMode.CrewManager:
                ChangeState(EStationMode.CarriageManager);
                break;
            case EStationMode.MarketManager:
                ChangeState(EStationMode.CrewManager);
                break;
        }
    }

    public void OnClickRightButton()
    {
        switch (Station.Instance.StationMode)
        {
            case EStationMode.CrewManager:
                ChangeState(EStationMode.MarketManager);
                break;
            case EStationMode.CarriageManager:
                ChangeState(EStationMode.CrewManager);
                break;
        }
    }

    private void VisualizeState()
    {
        // With no station, nothing is updated, including the tooltip and market refresh at the
        // end.
        if (Station.Instance == null) return;

        switch (Station.Instance.StationMode)
        {
            case EStationMode.CrewManager:
                buttonLeft.SetActive(isDepotAllowed);
                buttonRight.SetActive(isMarketAllowed);
                toolTipLeft.text = Building.GetLocalizedToolTipText(ETownBuilding.Depot);
                toolTipRight.text = Building.GetLocalizedToolTipText(ETownBuilding.Market);
                toolTipLeft.isLocalized = true;
                toolTipRight.isLocalized = true;

                textButtonRight.text = Building.GetCaption(ETownBuilding.Market);
                textButtonLeft.text = Building.GetCaption(ETownBuilding.Depot);
                break;
            case EStationMode.CarriageManager:
                // In the depot, the right button returns to the station; its tooltip adds the
                // enterMarket hotkey text.
                buttonLeft.SetActive(false);
                buttonRight.SetActive(true);
                StringBuilder leftButtonText = new StringBuilder("Return to station.".Localize(ELCategory.Tooltip));
                leftButtonText.Append(" " + UIHelper.HotKeyToString(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.enterMarket));
                toolTipRight.text = leftButtonText.ToString();
                toolTipRight.isLocalized = true;
                textButtonRight.text = Building.GetCaption(ETownBuilding.Station);
                break;
            case EStationMode.MarketManager:
                // In the market, the left button returns to the station; its tooltip adds the
                // enterDepo hotkey text.
                buttonLeft.SetActive(true);
                buttonRight.SetActive(false);                
                StringBuilder rightButtonText = new StringBuilder("Return to station.".Localize(ELCategory.Tooltip));
                rightButtonText.Append(" " + UIHelper.HotKeyToString(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.enterDepo));
                toolTipLeft.text = rightButtonText.ToString();
                toolTipLeft.isLocalized = true;
                textButtonLeft.text = Building.GetCaption(ETownBuilding.Station);
                break;
        }

        UIManager.instance.ToolTipManager.Recalculate();
        UIManager.instance.MarketGoodsPanel.CheckState();
    }

    public void LocalizationChanged()
    {
        // Re-applies all captions and tooltips in the new language.
        VisualizeState();
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        Game.featureManager.UnregisterFeatureObserver(new FeatureRef(depotFeatureKey), this);
        Game.featureManager.UnregisterFeatureObserver(new FeatureRef(marketFeatureKey), this);
        LocalizationHelper.UnregisterLocalized(this);
    }

    public void OnFeatureInit(FeatureRef key, bool value) {}

    public void OnFeatureToggled(FeatureRef key, bool newValue)
    {

        if (Station.Instance == null) return;
        // Both features are read again whichever key changed; outside crew mode the fixed
        // two-button layout stays as it is.
        if (Station.Instance.StationMode == EStationMode.CrewManager)
        {
            buttonLeft.SetActive(isDepotAllowed);
            buttonRight.SetActive(isMarketAllowed);
        }
    }
}
