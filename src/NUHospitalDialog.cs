/*
 * Runs a town hospital screen where bed slots mirror the heal service's entities and the player
 * can admit a wounded controlled person, pick the treatment length, pay, or stop a running
 * treatment. InitServivce stores the service and rebuilds the slots, and it must run before
 * anything else because every other method reads _hospitalService. HealPerson then prepares a
 * HealPersonTransaction and sets up the hours slider, and each slider change goes through
 * OnSliderValueChanged into CalculateHealTransaction to refresh price and buttons. The static
 * PatientComponent.selectedPatientSlot is shared by all slots and decides which one shows its
 * selection frame. The candidate list and its index drive the previous and next buttons.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NUHospitalDialog : NUDialog<NUHospitalDialog> {
  public GameObject patientTemplate;
  public GameObject newPatientPanel;
  public GameObject patientInfoPanel;
  public GameObject emptyInfoPanel;

  public Button stopTreatmentButton;
  public Button startTreatmentButton;
  public Button nextPersonButton;
  public Button prevPersonButton;
  public Text startTreatmentButtonText;
  public Sprite defaultEmptyHealIcon;

  public Slider _newPatientHPSlider;
  public Image newPatientIcon;
  public Image _newPatientCurrentHP;
  public Button newPatientMaxButton;
  public Button newPatientAddHour;
  public Button newPatientDecreaseHour;

  public Text townMorbidityValue;
  public Text newPatientTotalPrice;
  public Text newPatientHealTime;
  public Text newPatientName;
  public Text newPatientHealInfoValue;
  public Text newPatientHpHerHourValue;
  public Text newPatientTotalAmount;
  public Text emptyPanelTextLine1;
  public Text emptyPanelTextLine2;

  public Image selectedPatientCurrentHP;
  public Image selectedPatientExpectedHP;
  public Text _selectedPatientHealRemainTime;
  public Text selectedPatientName;

  /// <summary>
  /// Person currently being set up for admission; null when no bed is free or there is no
  /// candidate.
  /// </summary>
  Person _newPatient;
  /// <summary>
  /// Person already in a bed whose details are shown; the stop button acts on it.
  /// </summary>
  Person _selectedPerson;

  private readonly List<Person> _personsToHeal = new List<Person>();
  /// <summary>
  /// Position of the shown candidate in _personsToHeal, or -1 when none is chosen.
  /// </summary>
  private int _selectedPersonToHealIndex = -1;
  private readonly List<PatientComponent> _patientSlots = new List<PatientComponent>();

  private CharacterHealService _hospitalService;
  private HealPersonTransaction _healTransaction;
  private int _repairHours = 0;

  /// <summary>
  /// Slider position, in hours, that matches the patient's current HP; the slider may not go below
  /// it.
  /// </summary>
  float _min;
  /// <summary>
  /// Stops OnSliderValueChanged from re-entering while it writes the slider value itself.
  /// </summary>
  bool _lockSlider;

  public NUHospitalDialog()
  {
  }

	#region UsedImplicitly

	[UsedImplicitly]
	void Awake()
	{
		stopTreatmentButton.onClick.RemoveAllListeners();
		stopTreatmentButton.onClick.AddListener(OnStopTreatmentButtonClick);
		
		startTreatmentButton.onClick.RemoveAllListeners();
		startTreatmentButton.onClick.AddListener(OnStartTreatmentButtonClick);
	}
	#endregion

  #region Dialog

  protected override DialogCustomize Customize()
  {
    return new DialogCustomize(String.Empty)
    {
      caption = "Hospital".Localize(ELCategory.Name)
    };
  }
	#endregion

  public void InitServivce(CharacterHealService hospitalService, bool forcePanels = true)
  {
    _hospitalService = hospitalService;
    // Price is shown per 100 HP, so CostPerHP is scaled by 100.
    newPatientHealInfoValue.text = UIHelper.MoneyToString(hospitalService.CostPerHP * 100, true, false, false).SetColor(UIHelper.clrLightGreen) + " " + "per 100 HP".Localize(ELCategory.UGUI);
    newPatientHpHerHourValue.text = hospitalService.HpAmountPerDay.ToString(CultureInfo.InvariantCulture).SetColor(UIHelper.clrLightGreen) + " " + "health per day".Localize(ELCategory.UGUI);
    float morbidity = hospitalService.GetTownMorbidity();
    // Morbidity is a fraction and is shown as a percentage, so 0.25 displays as 25%.
    townMorbidityValue.text = "Current morbidity: ".Localize(ELCategory.UGUI) + (morbidity * 100) + "%";

    // When forcePanels is false, HealPerson decides which panel shows, so the panels are left as
    // they are.
    if (forcePanels)
    {
      newPatientPanel.SetActive(false);
      patientInfoPanel.SetActive(false);
      emptyInfoPanel.SetActive(true);
    }

    // Rebuilding the slots can auto-select the first occupied bed, which switches on the patient
    // info panel.
    UpdatePatientsInHospital();
    PatientComponent emptyHealSlot = GetHealSlot();
    emptyPanelTextLine1.gameObject.SetActive(emptyHealSlot != null);
    emptyPanelTextLine2.gameObject.SetActive(emptyHealSlot == null);
    Show();
  }

  public void HealPerson(CharacterHealService hospitalService, Person person)
  {
    // Passing false keeps InitServivce from resetting the panels that this method sets next.
    InitServivce(hospitalService, false);
    // Rebuilds the candidate list and sets _selectedPersonToHealIndex to this person's position in
    // it.
    UpdatePersonsToHeal(person);

    _newPatient = person;
    patientInfoPanel.SetActive(false);

    var slot = GetHealSlot();
    if (slot != null)
    {
      newPatientIcon.sprite = person.portrait.obj;
      newPatientName.text = UIHelper.LocalizedPersonName(person.name);

      _healTransaction = new HealPersonTransaction(hospitalService);
      _healTransaction.Init(person);

      _lockSlider = false;
      _newPatientHPSlider.minValue = 0;
      // The slider works in hours. With BaseHp 100 and HpAmountPerHour 5 it spans 0 to 20, and Hp
      // 40 puts _min at 8.
      _newPatientHPSlider.maxValue = _newPatient.character.BaseHp / _hospitalService.HpAmountPerHour;
      _newPatientHPSlider.value = _min = _newPatient.character.Hp / _hospitalService.HpAmountPerHour;

      _repairHours = 0;
      if (!newPatientPanel.activeSelf)
        newPatientPanel.SetActive(true);

      emptyInfoPanel.SetActive(false);
      // Starts at the longest treatment, which is a full heal.
      OnMaxButtonClick();
    }

    // With no free bed, the new-patient panel is hidden and _newPatient is cleared.
    if (slot == null || _newPatient == null)
    {
      _newPatient = null;
      newPatientPanel.SetActive(false);
      emptyInfoPanel.SetActive(true);
    }

    // Highlights the free bed the patient would take, or nothing when slot is null.
    PatientComponent.selectedPatientSlot = slot;
    UpdatePortraitSelection();

    // Called directly so the price and buttons update even when setting the slider did not change
    // its value.
    OnSliderValueChanged();
  }

  public override void OnCloseAction()
  {
    PatientComponent.selectedPatientSlot = null;
    base.OnCloseAction();
  }

  private void UpdatePatientsInHospital()
  {
    //clean all
    for (int i = 0; i < _patientSlots.Count; ++i)
      if (_patientSlots[i] != null)
        Destroy(_patientSlots[i].gameObject);
    _patientSlots.Clear();

    // Each run destroys the old slot objects and builds one slot per MaxEntities. An entity with
    // entityUID -1 is an empty bed.
    _hospitalService.ConsistencyCheck();
    for (int i = 0; i < _hospitalService.MaxEntities; ++i)
    {
      var newItem = Instantiate(patientTemplate);
      PatientComponent patient = newItem.AddComponent<PatientComponent>();
      // Clones go under the template's parent so they join the same layout.
      newItem.transform.SetParent(patientTemplate.transform.parent, true);
      newItem.transform.localScale = Vector3.one;
      newItem.gameObject.SetActive(true);
      patient.Init(this);

      if (_hospitalService.Entities.Count > i)
      {
        var entity = _hospitalService.Entities[i];
        if (entity.entityUID != -1)
          patient.SetPatient(entity);        
      }

      _patientSlots.Add(patient);
    }

    UpdatePortraitSelection();
  }

  /// <summary>
  /// Called from a slot click. A bed with a patient shows that patient's progress, and an empty bed
  /// moves on to admitting a candidate.
  /// </summary>
  public void SetSelectedPatient(Person person)
  {
    _selectedPerson = person;

    if (person != null)
    {
      emptyInfoPanel.SetActive(false);
      newPatientPanel.SetActive(false);
      patientInfoPanel.SetActive(true);

      float curHp;
      float baseHp;
      if (person.character != null)        
      {
        // RelativeHp is a fraction of BaseHp, so curHp is used as a 0 to 1 fill amount.
        curHp = person.character.RelativeHp;
        baseHp = person.character.BaseHp;
      }
      else
      {
        baseHp = person.modifier.GetBaseHP();
        curHp = person.modifier.hpModifier * baseHp / baseHp;
      }

      selectedPatientCurrentHP.fillAmount = curHp;
      selectedPatientName.text = UIHelper.LocalizedPersonName(person.name);

      // Looks up the service entry for this person to get the remaining hours.
      for (var i = 0; i < _hospitalService.Entities.Count; ++i)
      {
        var p = _hospitalService.Entities[i];
        if (p != null && p.entityUID == person.UID)
        {
          _selectedPatientHealRemainTime.text = UIHelper.HoursToString(p.serviceTimeLeft, true);
          // Expected HP as a fraction after the remaining hours. With baseHp 100, curHp 0.4, 6
          // hours left and 5 HP per hour: (40 + 30) / 100 = 0.7.
          selectedPatientExpectedHP.fillAmount = (baseHp * curHp + p.serviceTimeLeft * _hospitalService.HpAmountPerHour) / (baseHp);
          for (int j = 0; j < _patientSlots.Count; ++j)
            if(_patientSlots[j].HealPatient == person)
            {
              PatientComponent.selectedPatientSlot = _patientSlots[j];
              break;
            }
          break;
        }
      }

      // Only teammates can be taken out of treatment.
      stopTreatmentButton.interactable = person.IsTeammate;
    }
    else
    {
      emptyInfoPanel.SetActive(true);
      patientInfoPanel.SetActive(false);

      UpdatePersonsToHeal(null);

      // UpdatePersonsToHeal(null) leaves the index at -1, so the clamp picks the first candidate.
      if (_personsToHeal.Count > 0)
      {
        _selectedPersonToHealIndex = Mathf.Clamp(_selectedPersonToHealIndex, 0, _personsToHeal.Count - 1);
        HealPerson(_hospitalService, _personsToHeal[_selectedPersonToHealIndex]);
      }
    }

    UpdatePortraitSelection();
  }

  private void UpdatePortraitSelection()
  {
    for (int i = 0; i < _patientSlots.Count; ++i)
      _patientSlots[i].UpdatePortrait();
  }

  /// <summary>
  /// Candidates are controlled persons who are not already treated or imprisoned, can be healed,
  /// are below full HP, and are on the train or in the current town. person marks which entry
  /// becomes the selected index.
  /// </summary>
  private void UpdatePersonsToHeal(Person person)
  {
    _personsToHeal.Clear();
    int count = 0;
    _selectedPersonToHealIndex = -1;

    var town = Station.Instance.CurrentTown;

    foreach (var id in Game.personPool.data.controlled)
    {
      var p = Game.personPool.PersonById(id);
      bool isOk = 
        p != null &&
        !p.IsOnMedicalTreatment &&
        !p.IsImprisoned &&
        p.CanBeHealed &&
        p.RelativeHP < 1f &&
        (p.IsInTrain || p.IsInTown(town.Name));
      if (isOk)
      {
        _personsToHeal.Add(p);
        if (p == person)
          _selectedPersonToHealIndex = count;
        ++count;
      }
    }

    // Browsing needs at least two candidates.
    prevPersonButton.interactable = _personsToHeal.Count > 1;
    nextPersonButton.interactable = _personsToHeal.Count > 1;
  }

  /// <summary>
  /// Requires _healTransaction and _newPatient to be set, which HealPerson does before the first
  /// call.
  /// </summary>
  private void CalculateHealTransaction()
  {

    _healTransaction.SetHours(_repairHours);
    _newPatientCurrentHP.fillAmount = _newPatient.character.RelativeHp;
    newPatientTotalPrice.text = UIHelper.MoneyToString(_healTransaction.BasePrice, true, false, false);

    newPatientHealTime.text = UIHelper.HoursToString(_repairHours, true);
    newPatientTotalAmount.text = "+" + Mathf.CeilToInt(_healTransaction.RestoreHP) + " " + "health".Localize(ELCategory.PhysUnits);

    // Starting needs at least one hour and enough money for the transaction.
    startTreatmentButton.interactable = Game.economyManager.CheckPossibleToBuy(_healTransaction, 1) && _repairHours > 0;
    // Once the transaction already reaches full HP, adding hours is disabled.
    newPatientMaxButton.interactable = newPatientAddHour.interactable = _healTransaction.RelativeHp < 1f;
    newPatientDecreaseHour.interactable = _repairHours > 0;

    startTreatmentButtonText.text = "Start treatment".Localize(ELCategory.UGUI) + " " + UIHelper.MoneyToString(Mathf.Abs(_healTransaction.BasePrice), true, false, false).SetColor("#440000");
  }

  /// <summary>
  /// Returns the first slot without a patient, or null when every bed is occupied.
  /// </summary>
  private PatientComponent GetHealSlot()
  {
    for (int i = 0; i < _patientSlots.Count; ++i)
    {
      var c = _patientSlots[i];
      if (c.HealPatient == null)
      {
        return c;
      }
    }

    return null;
  }

  void OnStartTreatmentButtonClick()
  {
    // The person leaves player control and the train before payment. Registration and view removal
    // happen only if Buy succeeds.
    _newPatient.IsPlayerControlled = false;
    _newPatient.Untrain(true);

    if (Game.player.Buy(Game.economyManager.TownEconomy, _healTransaction, EPayment.CharacterHealing, 1))
    {
      Station.Instance.CurrentTown.CharacterHealService.RegisterPatient(_newPatient.character.UID, _healTransaction.RepairHours);
      _newPatient.RemoveView();
    }

    // The slot rebuild goes first so that GetHealSlot sees the new occupant.
    UpdatePatientsInHospital();

    _newPatient = null;
    UpdatePersonsToHeal(null);
    // Moves straight on to the next candidate. If none remain, the empty panel shows instead.
    if (_personsToHeal.Count > 0)
      _newPatient = _personsToHeal[0];

    if(_newPatient != null)
    {
      HealPerson(_hospitalService, _newPatient);
    }
    else
    {
      emptyInfoPanel.SetActive(true);
      newPatientPanel.SetActive(false);
      PatientComponent.selectedPatientSlot = null;
      var emptyHealSlot = GetHealSlot();
      emptyPanelTextLine1.gameObject.SetActive(emptyHealSlot != null);
      emptyPanelTextLine2.gameObject.SetActive(emptyHealSlot == null);
    }
  }

  void OnStopTreatmentButtonClick()
  {
    if (_selectedPerson != null)
    {
      _hospitalService.UnregisterPatient(_selectedPerson.UID);
      _selectedPerson.SpawnView(false);
      // The released patient is placed back on the platform of the hospital's town.
      _selectedPerson.PutToPlatform(_hospitalService.TownName, true);
    }

    emptyInfoPanel.SetActive(true);
    patientInfoPanel.SetActive(false);
    PatientComponent.selectedPatientSlot = null;
    UpdatePatientsInHospital();

    var emptyHealSlot = GetHealSlot();
    emptyPanelTextLine1.gameObject.SetActive(emptyHealSlot != null);
    emptyPanelTextLine2.gameObject.SetActive(emptyHealSlot == null);
  }

  public void OnSliderValueChanged()
  {
    if (_newPatient != null && !_lockSlider)
    {
      // Pushes the slider back to the current-HP position, because hours cannot go below zero.
      if (_newPatientHPSlider.value < _min)
      {
        _lockSlider = true;
        _newPatientHPSlider.value = _min;
        _lockSlider = false;
      }
      // Hours are the slider distance above _min, rounded up. With _min 8 and value 20 this gives
      // 12 hours.
      _repairHours = Mathf.CeilToInt(_newPatientHPSlider.value - _min);
      CalculateHealTransaction();
    }
  }

  public void OnMaxButtonClick()
  {
    _newPatientHPSlider.value = _newPatientHPSlider.maxValue;
  }  

  /// <summary>
  /// Each step moves the slider by one hour.
  /// </summary>
  public void SliderIncreaseValue()
  {
    _newPatientHPSlider.value += 1;
  }

  public void SliderDecreaseValue()
  {
    _newPatientHPSlider.value -= 1;
  }

  public void OnNextPersonButtonClick()
  {
    if (_personsToHeal.Count > 0)
    {
      ++_selectedPersonToHealIndex;
      // Wraps around, so with 3 candidates, next from index 2 gives 0.
      if (_selectedPersonToHealIndex >= _personsToHeal.Count)
        _selectedPersonToHealIndex = 0;
      HealPerson(_hospitalService, _personsToHeal[_selectedPersonToHealIndex]);
    }
  }
  public void OnPrevPersonButtonClick()
  {
    if (_personsToHeal.Count > 0)
    {
      --_selectedPersonToHealIndex;
      // Wraps to the last candidate when going back from the first.
      if (_selectedPersonToHealIndex < 0)
        _selectedPersonToHealIndex = _personsToHeal.Count - 1;
      HealPerson(_hospitalService, _personsToHeal[_selectedPersonToHealIndex]);
    }
  }

  /// <summary>
  /// One bed slot built from the template. It shows either an empty-bed icon or its patient's
  /// portrait and remaining time, and a click reports the slot's patient to the dialog.
  /// </summary>
  class PatientComponent : MonoBehaviour
  {
    NUHospitalDialog _parent;
    Person _healPatient;
    NUPersonPortrait _portrait;
    Text _repainHealTimeText;
    Button _patientButton;
    Image _selection;
    NUToolTip _tooltip;

    /// <summary>
    /// Shared by all slots. UpdatePortrait compares against it to show the selection frame.
    /// </summary>
    public static PatientComponent selectedPatientSlot;

    public Person HealPatient
    {
      get { return _healPatient; }
    }

    public void Init(NUHospitalDialog hospitalDialog)
    {
      // Expects a portrait, children named HealRemainValue and Selection, and a Button and
      // NUToolTip on the root.
      NUPersonPortrait[] panels = transform.GetComponentsInChildren<NUPersonPortrait>(true);
      _tooltip = transform.GetComponent<NUToolTip>();
      _repainHealTimeText = transform.GetTransformInChildren("HealRemainValue").GetComponent<Text>();
      _selection = transform.GetTransformInChildren("Selection").GetComponent<Image>();
      _patientButton = transform.GetComponent<Button>();
      _patientButton.onClick.RemoveAllListeners();
      _patientButton.onClick.AddListener(OnClick);
      _tooltip.text = "Empty bed".Localize(ELCategory.UGUI);
      _repainHealTimeText.text = String.Empty;

      if (panels.Length > 0)
        _portrait = panels[0];

      _parent = hospitalDialog;

      if (_portrait != null)
      {
        _portrait.SetIcon(hospitalDialog.defaultEmptyHealIcon);
        _portrait.ShowAddButton(true);
      }
    }

    void OnClick()
    {
      selectedPatientSlot = this;
      _parent.SetSelectedPatient(_healPatient);
    }

    public void SetPatient(RepairEntityData patientData)
    {
      _healPatient = Game.personPool.PersonById(patientData.entityUID);
      // An entityUID with no matching person leaves the slot empty, so GetHealSlot treats it as a
      // free bed.
      if (_healPatient == null)
        return;

      _portrait.SetPerson(_healPatient);
      _portrait.ShowAddButton(false);
      _repainHealTimeText.text = UIHelper.HoursToString(patientData.serviceTimeLeft, true);
      _tooltip.text = _healPatient.LocalizedToolTipText;
      _tooltip.isLocalized = true;

      // The first occupied slot becomes selected when nothing is selected yet.
      if (selectedPatientSlot == null)
        OnClick();
    }

    public void UpdatePortrait()
    {
      _selection.gameObject.SetActive(selectedPatientSlot != null && selectedPatientSlot == this);
    }
  }
}
