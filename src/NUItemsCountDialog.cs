/*
 * Asks how many of an item to give, keeping a slider, left and right buttons and a three-character
 * integer field in sync. The chosen count is reported through a callback. The trade button calls
 * it with true and the slider value, while closing calls it with false. It is cleared after either
 * call, so it fires at most once per Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUItemsCountDialog : NUDialog<NUItemsCountDialog>
{
	public Image iconImage;
	public Text descriptionText;
	public InputField inputField;
	public Slider slider;
	public Button tradeButton;
	private int _minimumSliderValue;

	private DialogResultInt CallBackResult { get; set; }

	private void Awake()
	{
		inputField.characterLimit = 3;
	}

	private string Description
	{
		set
		{
			descriptionText.text = value;
		}
	}

	/// <summary>
	/// Returns the typed text as an integer, or 0 when the text is empty or not a number.
	/// </summary>
	private int InputField
	{
		get
		{
			int result;
			if (int.TryParse(inputField.text, out result))
			{
				return result;
			}
			return 0;
		}
	}

	/// <summary>
	/// Writes the value with validation switched off, then restores integer validation for later
	/// typing.
	/// </summary>
	private void SetInputField(string value)
	{
		inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.None;
		inputField.text = value;
		inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Integer;
	}

	private int SliderValue
	{
		get
		{
			return (int)slider.value;
		}
		set
		{
			slider.value = value;
		}
	}
	
	public void Show(int itemTypeUID, int currentCount, int maxCount, DialogResultInt callBackResult, string text = null)
	{
		CallBackResult = callBackResult;
		ItemContext itemContext = ItemDataBase.GetItemContext(itemTypeUID);
		iconImage.sprite = itemContext.icon;
		inputField.gameObject.SetActive(true);
		slider.minValue = _minimumSliderValue;
		slider.maxValue = maxCount;
		// Unity's Slider clamps the value into minValue..maxValue, so an out-of-range currentCount
		// is pulled to the nearest end.
		SliderValue = currentCount;
		string description = "How many {itemName} do you want to give?";
		description = description.Localize(ELCategory.GameLogic).Replace("{itemName}", itemContext.name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight));
		Description = description;
		UpdateValues();
		base.Show(true);
	}

	public void Hide()
	{
		base.Show(false);
	}

	public void OnButtonTradeClicked()
	{
		if (CallBackResult != null)
		{
			CallBackResult(true, SliderValue);
			CallBackResult = null;
		}
		base.Show(false);
	}

	public void OnButtonLeftClicked()
	{
		// No bounds check is needed because the slider clamps the value at either end.
		SliderValue--;
	}

	public void OnButtonRightClicked()
	{
		SliderValue++;
	}

	private void UpdateTradeButton()
	{
		// Trading zero items is not allowed.
		tradeButton.interactable = (SliderValue > 0);
	}

	private void UpdateValues()
	{
		SetInputField(SliderValue.ToString());
		UpdateTradeButton();
	}

	public void OnSliderChanged()
	{
		UpdateValues();
	}

	public void OnInputChanged()
	{
	}

	public void OnInputFinished()
	{
		// The typed number passes through the slider's clamp and the field is rewritten with the
		// result; typing 999 with a maximum of 20 shows 20.
		SliderValue = InputField;
		SetInputField(SliderValue.ToString());
	}

	public override void OnCloseAction()
	{
		if (CallBackResult != null)
		{
			CallBackResult(false, SliderValue);
			CallBackResult = null;
		}
		base.OnCloseAction();
	}
}
