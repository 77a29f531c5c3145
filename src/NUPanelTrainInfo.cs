/*
 * Fills a summary panel for the player's train. Create instantiates it under the UI root, and
 * Awake registers it for event updates and for localization changes; both callbacks route to
 * UpdateInfo. UpdateInfo rebuilds the tooltips, then writes the speed, power, load, breakage icon,
 * coal, cargo, passenger and crew labels from Train.userTrain. It does nothing when there is no
 * user train. OnDestroy undoes both registrations.
 */
using JetBrains.Annotations;

public class NUPanelTrainInfo : NUBaseObject, IEventUpdateable, ILocalized
{
  public UnityEngine.UI.Text speed;
  public UnityEngine.UI.Text power;
  public UnityEngine.UI.Text mass;
  public UnityEngine.UI.Text coal;
  public UnityEngine.UI.Text crew;
  public UnityEngine.UI.Text passengers;
  public UnityEngine.UI.Text cargo;
  public UnityEngine.UI.Text trainCaption;
  public NUToolTip toolTipSpeed;
  public NUToolTip toolTipPower;
  public NUToolTip toolTipMass;
  public NUToolTip toolTipCoal;
  public NUToolTip toolTipCrew;
  public NUToolTip toolTipPassangers;
  public NUToolTip toolTipCargo;
  public NUToolTip toolTipBreakageSpeed;
  public NUToolTip toolTipBreakagePower;
  public NUToolTip toolTipBreakageCoal;
  public UnityEngine.GameObject imgBreakageSpeed;
  public UnityEngine.GameObject imgBreakagePower;
  public UnityEngine.GameObject imgBreakageCoal;

  /// <summary>
  /// Instantiates the prefab from the modifiers GUI context and attaches it to the UI root without
  /// keeping its world position. It resets the scale to one so the parent decides the size.
  /// </summary>
  public static NUPanelTrainInfo Create()
  {
    UnityEngine.GameObject panelObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(SpecialModifiersGUI.Context.PrefTrainInfoPanel);
    panelObject.transform.SetParent(UIManager.instance.NURoot, false);
    panelObject.transform.localScale = UnityEngine.Vector3.one;
    return panelObject.GetComponent<NUPanelTrainInfo>();
  }

  [UsedImplicitly]
  private void Awake()
  {
    UIManager.instance.SubscribeForUpdate(this);
    LocalizationHelper.RegisterLocalized(this);
  }

  /// <summary>
  /// Skips SetActive when the object is already in the requested state.
  /// </summary>
  public override void Show(bool showState = true)
  {
    if (this.gameObject.activeSelf == showState)
      return;
    this.gameObject.SetActive(showState);
  }

  public void UpdateInfo()
  {
    Train userTrain = Train.userTrain;
    if (userTrain == null)
      return;
    SpecialModifiersGUIContext context = SpecialModifiersGUI.Context;
    Carriage locomotive = userTrain.Locomotive;
    // Starts as the full train mass; when there is a locomotive it becomes the load, the mass
    // beyond all locomotives.
    float massToLeaveStation = userTrain.Mass;
    this.trainCaption.text = "Train".Localize();
    this.UpdateToolTips();
    if (locomotive != null)
    {
      this.speed.text = UIHelper.ExtendedSpeedToString(userTrain.Movement.MaxSpeed);
      this.power.text = UIHelper.PowerToString(locomotive.Engine.MaxPower);
      // The load and its limit both leave out locomotive mass. Example: Mass 100,
      // AllLocomotiveMass 40 and MaxMassLeaveStation 150 give load 60 and limit 110, shown as
      // 60/110 in the formatter's units. The 60 turns red when CanLeaveStation rejects it.
      float locomotiveMass = userTrain.AllLocomotiveMass;
      float maxAdditionalMass = userTrain.Movement.MaxMassLeaveStation - locomotiveMass;
      massToLeaveStation -= locomotiveMass;
      bool canLeaveStation = userTrain.Movement.CanLeaveStation(massToLeaveStation, maxAdditionalMass);
      string loadText = canLeaveStation ? UIHelper.ExtendedMassToString(massToLeaveStation, keepInKg: false, separator: true, convertToLocomotiveKoeff: true) : UIHelper.ExtendedMassToString(massToLeaveStation, keepInKg: false, separator: true, convertToLocomotiveKoeff: true).SetColor(UnityEngine.Color.red);
      this.mass.text = loadText + "/" + UIHelper.ExtendedMassToString(maxAdditionalMass, separator: true, convertToLocomotiveKoeff: true);
    }
    else
    {
      // Without a locomotive, speed and power show the empty label, and mass shows the whole train
      // mass in kilograms.
      this.speed.text = context.labelEmptyText;
      this.power.text = context.labelEmptyText;
      this.mass.text = UIHelper.ExtendedMassToString(massToLeaveStation, keepInKg: true, separator: false);
    }
    // An empty carriage list overrides any mass text written above.
    if (Train.userTrain.Carriages.Count == 0)
      this.mass.text = context.labelEmptyText;
    // Breakage rates are refreshed before they are read, so each icon reflects the current state
    // and is shown only when its rate is non-zero.
    Train.userTrain.BreakageManager.Update();
    this.imgBreakageSpeed.SetActive(userTrain.BreakageManager.SpeedLossRate.IsNotZero());
    this.imgBreakagePower.SetActive(userTrain.BreakageManager.PowerLossRate.IsNotZero());
    this.imgBreakageCoal.SetActive(userTrain.BreakageManager.CoalConsumptionRate.IsNotZero());
    this.UpdateCoal();
    this.UpdateCargoInTrain();
    this.UpdatePassangers();
    this.UpdateCrew();
  }

  private void UpdateCrew() 
  {
      this.crew.text = Train.userTrain.CrewCount + "/" + Train.userTrain.MaxCrewCount;
  }

  private void UpdatePassangers()
  {
    this.passengers.text = Train.userTrain.PassengersCount + "/" + Train.userTrain.MaxPassengersCount;
  }

  /// <summary>
  /// Rebuilt on every UpdateInfo, which a language change also triggers, so each text follows the
  /// current language. The four main tooltips get a highlighted title plus a description and are
  /// flagged as localized; the three breakage tooltips get one line and their flag is left
  /// untouched.
  /// </summary>
  private void UpdateToolTips()
  {
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    stringBuilder.AppendLine("Maximal train speed".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
    stringBuilder.Append("Depends on train power and weight.".Localize(ELCategory.Tooltip));
    this.toolTipSpeed.isLocalized = true;
    this.toolTipSpeed.text = stringBuilder.ToString();
    stringBuilder = new System.Text.StringBuilder();
    stringBuilder.AppendLine("Locomotive power".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
    stringBuilder.Append("From locomotive power depends train speed and weight limit.".Localize(ELCategory.Tooltip));
    this.toolTipPower.isLocalized = true;
    this.toolTipPower.text = stringBuilder.ToString();
    stringBuilder = new System.Text.StringBuilder();
    stringBuilder.AppendLine("Current train weight".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
    stringBuilder.Append("Includes locomotive, carriages and cargo weight.".Localize(ELCategory.Tooltip));
    this.toolTipMass.isLocalized = true;
    this.toolTipMass.text = stringBuilder.ToString();
    stringBuilder = new System.Text.StringBuilder();
    stringBuilder.AppendLine("Coal consumption of train".Localize(ELCategory.Tooltip).SetColor(UIHelper.ClrHighlight));
    stringBuilder.Append("Depends on train power and weight.".Localize(ELCategory.Tooltip));
    this.toolTipCoal.isLocalized = true;
    this.toolTipCoal.text = stringBuilder.ToString();
    this.toolTipBreakageSpeed.text = "Some breakages reduce train speed".Localize(ELCategory.Tooltip);
    this.toolTipBreakagePower.text = "Some breakages reduce train power".Localize(ELCategory.Tooltip);
    this.toolTipBreakageCoal.text = "Some breakages increase train coal consumption".Localize(ELCategory.Tooltip);
  }

  public void LocalizationChanged()
  {
    this.UpdateInfo();
  }

  public void OnEventUpdate()
  {
    this.UpdateInfo();
  }

  private void UpdateCoal()
  {
    // Shows the empty label when there is no tender or no user train. Otherwise it shows current
    // coal over tender capacity, with the current value kept out of kilograms.
    Tender tender = Train.userTrain == null ? null : Train.userTrain.Tender;
    if (tender == null)
    {
      this.coal.text = SpecialModifiersGUI.Context.labelEmptyText;
    }
    else
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append(UIHelper.ExtendedMassToString(tender.CoalMass, keepInKg: false));
      stringBuilder.Append("/");
      stringBuilder.Append(UIHelper.ExtendedMassToString(tender.CoalMaxMass));
      this.coal.text = stringBuilder.ToString();
    }
  }

  private void UpdateCargoInTrain()
  {
    // Usable space is free space plus the cargo already loaded. Example: max 20, free 5 and loaded
    // 10 give usable 15, which is below 20, so the text reads 10/15 with 15 in dark red.
    int cargoInTrainQuantity = Game.itemManager.CargoInTrainQuantity;
    int maxCargoSpace = Train.userTrain.MaxCargoSpace;
    int usableCargoSpace = Train.userTrain.FreeCargoSpace + cargoInTrainQuantity;
    this.cargo.text = cargoInTrainQuantity.ToString() + "/";
    if (usableCargoSpace < maxCargoSpace)
      this.cargo.text += usableCargoSpace.ToString().SetColor("#880000");
    else
      this.cargo.text += maxCargoSpace.ToString();
  }

  [UsedImplicitly]
  private void OnDestroy()
  {
    LocalizationHelper.UnregisterLocalized(this);
    if (!UIManager.IsAlive)
      return;
    UIManager.instance.UnSubscribeForUpdate(this);
  }
}
