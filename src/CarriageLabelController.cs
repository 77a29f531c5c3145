/*
 * Draws a carriage's station label: the HP bar, a breakage sign, cargo and repair info, the buy
 * price and crew portrait slots, with the visible panels chosen by the station's current mode.
 * Create instantiates the prefab and Init binds it to a carriage. Init builds one portrait slot
 * per crew place, and LateUpdate then refreshes the label every frame from the carriage model.
 * Panels are shown or hidden through CanvasGroup alpha, not by deactivating objects. Cached values
 * keep text from being rebuilt each frame when nothing changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarriageLabelController : MonoBehaviour
{
    private const string LabelPrefabPath = "Database/System/DialogSystem/NewGUI/CarriageLabel";

    public Text priceText;
    public Text carriageVolumeText;
    public Text characterCountText;
    public Text passengerCountText;
    public Text carriageRepairRemaind;
    public Image carriageHPBar;
    public GameObject crewIconTemplate;
    public GameObject imgBreakageSign;
    public CanvasGroup crewContainer;
    public CanvasGroup carriageContainer;
    public CanvasGroup carriageHPContainer;
    public CanvasGroup carrigaeRepairContainer;
    public CanvasGroup priceLabel;
    public Sprite vacancySprite;

    private int _prevRepairHours;
    private float _prevCost;
    private StationCarriageController _carriageController;
    private Carriage _carriage;
    private List<CharacterLabelView> _characterPanels;
    
    private class CharacterLabelView
    {
        public GameObject root;
        public Image portrait;
    }

    /// <summary>
    /// Returns null if the prefab fails to load or has no CarriageLabelController. The label starts
    /// at the parent's world position and rotation and is then reparented.
    /// </summary>
    public static CarriageLabelController Create(Transform parent)
    {
        CarriageLabelController labelController = null;

        GameObject sourceLabelPrefab = Preloader.LoadGameObject(LabelPrefabPath, false);
        if (sourceLabelPrefab != null)
        {
            GameObject newLabel = Instantiate(sourceLabelPrefab, parent.position, parent.rotation);
            newLabel.transform.parent = parent;
            labelController = newLabel.GetComponent<CarriageLabelController>();
        }

        return labelController;
    }

    private void Awake()
    {
        // Init adds to and clears this list, so it must exist before Init is first called.
        _characterPanels = new List<CharacterLabelView>();
    }

    public void Init(StationCarriageController carriageController)
    {
        _carriageController = carriageController;
     
        _carriage = _carriageController.Model;

        // Init can be called again for another carriage, so slots from the last call are destroyed
        // first to stop them building up.
        if (_characterPanels.Count > 0)
        {
            for (int i = _characterPanels.Count - 1; i >= 0; i--)
            {
                Destroy(_characterPanels[i].root);
            }
            _characterPanels.Clear();
        }

        // One slot per crew place, cloned from the template and placed under the template's own
        // parent. The local transform is reset because the clone is created unparented.
        for (int i = 0; i < _carriage.MaxCrewCount; i++)
        {
            var controllerData = new CharacterLabelView();
            
            controllerData.root = Instantiate(crewIconTemplate);
            controllerData.portrait = controllerData.root.transform.GetTransformInChildren("CharacterPortrait").GetComponent<Image>();

            controllerData.root.transform.SetParent(crewIconTemplate.transform.parent);
            controllerData.root.transform.localPosition = Vector3.zero;
            controllerData.root.transform.localRotation = Quaternion.identity;
            controllerData.root.transform.localScale = Vector3.one;
            controllerData.root.SetActive(true);

            _characterPanels.Add(controllerData);
        }

        characterCountText.text = _carriage.MaxCrewCount.ToString();
        // The parent holds the icon and the number, so a carriage with no crew places shows
        // neither.
        characterCountText.transform.parent.gameObject.SetActive(_carriage.MaxCrewCount > 0);

        passengerCountText.text = _carriage.MaxPassengerSize.ToString();
        passengerCountText.transform.parent.gameObject.SetActive(_carriage.MaxPassengerSize > 0);

        UpdateAssingedCharacters();
    }

    public void LateUpdate()
    {
        // Nothing is drawn until Init has bound a carriage and a station exists.
        if (_carriage == null || Station.Instance == null)
            return;

        float hp = _carriage.Hp;
        float maxHp = _carriage.BaseHp;

        // A non-positive BaseHp would make the division meaningless, so the bar is shown full.
        // Otherwise, hp 30 of 120 gives a fill of 0.25.
        if (maxHp <= 0)
        {
            carriageHPBar.fillAmount = 1;
        }
        else
        {
            float fillAmount = hp / maxHp;
            // The fill is written only when it changes, which avoids needless UI updates each
            // frame.
            if (MathHelper.AreFloatsNotEqual(carriageHPBar.fillAmount, fillAmount))
            {
                carriageHPBar.fillAmount = fillAmount;
            }
        }
        
        imgBreakageSign.SetActive(!_carriage.Breakage.IsBreakageEmpty);

        switch (Station.Instance.StationMode)
        {
            case EStationMode.CarriageManager:
                Show(crewContainer, false);
                Show(carriageContainer, true);

                carriageVolumeText.text = _carriage.MaxCargoVolume.ToString();
                carriageVolumeText.transform.parent.gameObject.SetActive(_carriage.MaxCargoVolume > 0);

                CarriageRepairService repairWorkshop = Station.Instance.CurrentTown.CarriageRepairService;
                // The repair countdown shows only while the current town's repair service holds
                // this carriage, found by its UID.
                if (repairWorkshop != null && repairWorkshop.IsContainEntity(_carriage.UID))
                {
                    Show(carrigaeRepairContainer, true);

                    int remaindHours = repairWorkshop.GetRemaindHours(_carriage.UID);
                    // The hours text is rebuilt only when the whole-hour count changes.
                    if (remaindHours != _prevRepairHours)
                    {
                        carriageRepairRemaind.text = UIHelper.HoursToString(remaindHours, true);
                        _prevRepairHours = remaindHours;
                    }
                }
                else
                {
                    Show(carrigaeRepairContainer, false);
                }

                // A carriage the player does not own is for sale, so it shows a price and no HP.
                // An owned one shows HP and no price.
                if (!_carriage.IsOwnedByPlayer)
                {
                    UpdatePrice();
                }

                Show(priceLabel, !_carriage.IsOwnedByPlayer);

                Show(carriageHPContainer, _carriage.IsOwnedByPlayer);
                break;
            case EStationMode.CrewManager:
                Show(crewContainer, true);
                Show(carriageContainer, false);

                Show(carriageHPContainer, true);
                Show(carrigaeRepairContainer, false);

                // Portraits are refreshed every frame in crew mode, so reassignments show without
                // another Init.
                UpdateAssingedCharacters();
                break;
            case EStationMode.MarketManager:
                Show(crewContainer, false);
                Show(carriageContainer, false);
                Show(carriageHPContainer, false);
                Show(carrigaeRepairContainer, false);
                break;
        }
    }

    private void Show(CanvasGroup group, bool state)
    {
        // Alpha is written only when the group is not already in the target state.
        if (state)
        {
            if (group.alpha < 1.0f)
            {
                group.alpha = 1.0f;
            }
        }
        else
        {
            if (group.alpha >= 1.0f)
            {
                group.alpha = 0.0f;
            }
        }
    }

    private void UpdatePrice()
    {
        ITradeable tradeable = OwnershipHelper.GetTradeableEntity(_carriage);
        // The price is the town's buy price for a quantity of 1. It is cached in _prevCost so the
        // money string is rebuilt only when the price changes.
        float cost = Game.economyManager.GetTownBuyPrice(tradeable, 1);
        if (MathHelper.AreFloatsNotEqual(cost, _prevCost))
        {
            _prevCost = cost;
            priceText.text = UIHelper.MoneyToString(cost, true);
        }
    }

    public void UpdateAssingedCharacters()
    {
        // Carriages not joined to a train show no crew, and with no slots there is nothing to
        // fill.
        if (!_carriage.IsConnecterToTrain || _characterPanels.Count == 0)
            return;

        List<Character> characters = CharacterManager.instance.Entities();
        List<Character> ownedCharacters = new List<Character>();

        // Only player-owned characters assigned to this carriage count, kept in the order the
        // character manager lists them.
        foreach (var character in characters)
        {
            if (character == null)
                continue;

            if (character.IsConnectedToCarriage && character.AssignedCarriageUID == _carriage.UID && character.IsOwnedByPlayer)
                ownedCharacters.Add(character);
        }

        // Slot i shows the i-th assigned character. For example, with 3 slots, 1 character and a
        // vacancy sprite, slot 0 gets the portrait and slots 1 and 2 get the vacancy sprite.
        // Without a vacancy sprite, the empty slots are hidden.
        for (int i = 0; i < _characterPanels.Count; i++)
        {
            // The toggled object is the portrait's parent, not the slot root.
            GameObject slot = _characterPanels[i].portrait.transform.parent.gameObject;
            if (!_characterPanels[i].root.activeSelf && _characterPanels[i].root != slot)
                continue;
            
            if (ownedCharacters.Count > i)
            {
                var person = Game.personPool.PersonById(ownedCharacters[i].UID);
                // If no person is found for the UID, the slot keeps its previous sprite but is
                // still shown.
                if (person != null)
                {
                    _characterPanels[i].portrait.sprite = person.portrait.obj;
                }
                if (!slot.activeSelf)
                    slot.SetActive(true);
            }
            else if (vacancySprite != null)
            {
                _characterPanels[i].portrait.sprite = vacancySprite;
                if (!slot.activeSelf)
                    slot.SetActive(true);
            }
            else if (slot.activeSelf)
            {
                slot.SetActive(false);
            }
        }
    }
}
