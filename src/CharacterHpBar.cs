/*
 * Drives a floating label over a character, showing HP and morale bars, HP count, name, rider
 * state, warning marker and reload indicator. Create instantiates the prefab. Init must run next
 * because every later call reads the stored HpLabelProperties. UpdateValues is then called
 * repeatedly to push new values, place the panel and turn it toward the camera. Name text and
 * color come from the Person found in LocalizationChanged, which is registered through ILocalized
 * until OnDestroy unregisters it.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class CharacterHpBar : MonoBehaviour, ILocalized
{
	private const string PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/CharacterHpBar";

	public GameObject namePanel;

	public GameObject mainPanel;

	public Text namePanelText;

	public Text riderState;

	public Text hpCountText;

	public GameObject warningPanel;

	public GameObject hpPanel;

	public GameObject moralePanel;

	public NUCylinderReloader reloadPanel;

	public Image characterHpBar;

	public Image characterMoraleBar;

	public Image mainIcon;

	public GameObject iconHolder;

	public Sprite enemyHpSprite;

	public Sprite allyHpSprite;

	private bool _isOwnedByPlayer;

	private bool _isAIControlled;

	private HpLabelProperties _properties;

	private Person _person;

	private bool _visible = true;

	public Vector3 offsetPosition = new Vector3(0f, 3f, 0.5f);

	public static CharacterHpBar Create(Transform parent = null)
	{
		GameObject prefab = Preloader.LoadPrefab("Database/System/DialogSystem/NewGUI/HPBars/CharacterHpBar", string.Empty, true);
		if (prefab != null)
		{
			GameObject instance = Object.Instantiate(prefab);
			if (instance != null)
			{
				if (parent != null)
				{
					instance.transform.SetParent(parent, worldPositionStays: false);
				}
				return instance.GetComponent<CharacterHpBar>();
			}
		}
		return null;
	}

	public bool Visible
	{
		get
		{
			return _visible;
		}
		set
		{
			_visible = value;
			if (base.gameObject.activeSelf != value)
			{
				base.gameObject.SetActive(value);
			}
		}
	}

	public void Init(HpLabelProperties properties)
	{
		LocalizationHelper.RegisterLocalized(this);
		_properties = properties;
		iconHolder.SetActive(value: false);
		hpPanel.gameObject.SetActive(properties.drawHpBar);
		moralePanel.gameObject.SetActive(properties.drawMoraleBar);
		characterHpBar.sprite = (_properties.isEnemy ? enemyHpSprite : allyHpSprite);
		mainIcon.sprite = BaseSpecialModifiers<SpecialModifiersSkills, SpecialModifiersSkillsContextHolder, SpecialModifiersSkillsContext>.Context.GetSkillSpriteByType(_properties.character.PrimarySkillKind).skillSprite;
		mainIcon.color = Color.black;
		// Rounding up makes any fractional HP show one higher, e.g. 3.2 shows 4, so
		// a living character never reads 0.
		int shownHp = Mathf.CeilToInt(_properties.character.Hp);
		hpCountText.text = shownHp.ToString();
		LocalizationChanged();
		// Calling OnHoverStart and then OnHoverEnd leaves the name panel at rest. It is shown when
		// alwaysShowName or hideNameOnStation is set, and hidden otherwise.
		OnHoverStart();
		OnHoverEnd();
	}

	public void OnHoverStart()
	{
		if (!_properties.alwaysShowName)
		{
			namePanel.gameObject.SetActive(value: true);
		}
		if (_properties.character.IsOwnedByPlayer && !_properties.hideIconOnStation)
		{
		}
	}

	public void OnHoverEnd()
	{
		if (!_properties.alwaysShowName && !_properties.hideNameOnStation)
		{
			namePanel.gameObject.SetActive(value: false);
		}
		if (_properties.character.IsOwnedByPlayer)
		{
			iconHolder.SetActive(value: false);
		}
	}

	public void UpdateValues(float relativeHp, float relativeMorale, float reloadingProgress, bool warningState)
	{
		// The HP bar is written only when its own object is active and the fill differs, so the
		// count text is refreshed only together with a fill change.
		if (characterHpBar != null && characterHpBar.gameObject.activeSelf && characterHpBar.fillAmount.AreFloatsNotEqual(relativeHp))
		{
			characterHpBar.fillAmount = relativeHp;
			int shownHp = Mathf.CeilToInt(_properties.character.Hp);
			hpCountText.text = shownHp.ToString();
		}
		if (characterMoraleBar != null && characterMoraleBar.fillAmount.AreFloatsNotEqual(relativeMorale))
		{
			characterMoraleBar.fillAmount = relativeMorale;
		}
		if (reloadPanel != null)
		{
			reloadPanel.SetProgress(reloadingProgress);
		}
		if (warningPanel != null && warningPanel.activeSelf != warningState)
		{
			warningPanel.SetActive(warningState);
		}
		// The label is active only while Visible and the global HP-label setting are both true.
		// Because this runs from UpdateValues, an inactive label is reactivated by the next call.
		bool activeState = Visible && Game.showHPLabels;
		gameObject.SetActiveOnce(activeState);
		if (namePanel.gameObject.activeSelf)
		{
			UpdateNameColor();
		}
		if (Camera.main)
		{
			Vector3 panelPosition = base.gameObject.transform.position + BaseInputManager.CameraFlatForward * offsetPosition;
			// Position and facing are rewritten only past small tolerances. A squared distance of
			// 1E-06 is 0.001 units, and a dot product below 0.999999 means the panel's forward no
			// longer matches the camera's.
			if ((mainPanel.transform.position - panelPosition).sqrMagnitude > 1E-06f)
			{
				mainPanel.transform.position = panelPosition;
			}
			if (Vector3.Dot(mainPanel.transform.forward, Camera.main.transform.forward) < 0.999999f)
			{
				mainPanel.transform.forward = Camera.main.transform.forward;
			}
		}
	}

	/// <summary>
	/// Repaints the name only when the person's ownership or AI-control flags differ from the
	/// cached pair, or when forced. It then caches the new flags, so unchanged frames skip the
	/// work.
	/// </summary>
	public void UpdateNameColor(bool forced = false)
	{
		if (_person != null && (_person.character.IsOwnedByPlayer != _isOwnedByPlayer || _person.character.IsAIControlled != _isAIControlled || forced))
		{
			Color color = ((_person != null) ? _person.Color : (_isOwnedByPlayer ? new Color(0.6f, 1f, 0.6f) : ((!_isAIControlled) ? new Color(0.6f, 0.6f, 1f) : new Color(0.9f, 0.9f, 0.9f))));
			_isOwnedByPlayer = _person.character.IsOwnedByPlayer;
			_isAIControlled = _person.character.IsAIControlled;
			namePanelText.color = color;
		}
	}

	public void SetRiderState(string state)
	{
		riderState.text = state;
	}

	public void LocalizationChanged()
	{
		// Looks the Person up by the character's UID. If none is found, the name text and _person
		// stay as they were. Only the first space-separated word is shown, so "First Second"
		// displays the localized "First".
		Person person = Game.personPool.PersonById(_properties.character.UID);
		if (person != null)
		{
			_person = person;
			string[] nameParts = _properties.character.Name.Split(' ');
			if (!string.IsNullOrEmpty(nameParts[0]))
			{
				namePanelText.text = UIHelper.LocalizedPersonName(nameParts[0]);
				UpdateNameColor(forced: true);
			}
		}
		if (_properties.alwaysShowName)
		{
			namePanel.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Pairs with the registration made in Init.
	/// </summary>
	[UsedImplicitly]
	private void OnDestroy()
	{
		LocalizationHelper.UnregisterLocalized(this);
	}
}
