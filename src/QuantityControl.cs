/*
 * An integer stepper with left and right buttons and press-and-hold repeat. Button down restarts
 * that side's timer with zero. Each timer callback re-arms the timer at the repeat interval and
 * steps once. Button up steps once more, disables the timer and restores the first-pulse duration.
 * Steps notify the listener; SetValue does not.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class QuantityControl : MonoBehaviour
{
    public delegate void OnValueChanged(QuantityControl me);
    public OnValueChanged ValueChangeNotification { get; set; }

	const float FirstPulse = 1f;
	const float RepeatPulse = 0.1f;

	public Button leftButton;
	public Button rightButton;
	public Text textField;
	
	public bool showMax = false;

	/// <summary>
	/// Kept at or above 0; a max of -1 means there is no upper limit.
	/// </summary>
	int _quantity;
    public int Value { get { return _quantity; } }

	int _maxQuantity;
    public int MaxValue { get { return _maxQuantity; } }

	Timer _leftTimer;
	Timer _rightTimer;
	
	[UsedImplicitly]
	private void Awake()
	{
		_leftTimer = new Timer(FirstPulse, _onLeftTimer);
		_rightTimer = new Timer(FirstPulse, _onRightTimer);
		
		_leftTimer.isLoop = true;
		_rightTimer.isLoop = true;
	}

	[UsedImplicitly]
	private void Update()
	{
		float delta = Game.RealDeltaTime;
		_leftTimer.Update(delta);
		_rightTimer.Update(delta);
	}

	public void SetValue(int quantity, int maxQuantity = -1)
	{
		_quantity = quantity;
		_maxQuantity = maxQuantity;
		
		_updateValues();
	}

	void _onLeftTimer()
	{
		_leftTimer.Reset(RepeatPulse);
		_tryChangeLeft();
	}

	void _onRightTimer()
	{
		_rightTimer.Reset(RepeatPulse);
		_tryChangeRight();
	}

	void _tryChangeLeft()
	{
		// Never goes below zero.
		if(_quantity == 0)
			return;
		_quantity--;
		_updateValues();

		if(ValueChangeNotification != null)
		    ValueChangeNotification(this);
	}

	void _tryChangeRight()
	{
		// A negative max removes the upper limit.
		if(_maxQuantity >= 0 && _quantity == _maxQuantity)
			return;
		_quantity++;
		_updateValues();

        if(ValueChangeNotification != null)
            ValueChangeNotification(this);
	}

	public void OnLeftButtonDown()
	{
		_leftTimer.Reset(0);
	}

	public void OnRightButtonDown()
	{
		_rightTimer.Reset(0);
	}

	public void OnLeftButtonUp()
	{
		_tryChangeLeft();
		_leftTimer.Enable = false;
		_leftTimer.Duration = FirstPulse;
	}

	public void OnRightButtonUp()
	{
		_tryChangeRight();
		_rightTimer.Enable = false;
		_rightTimer.Duration = FirstPulse;
	}

	void _updateValues()
	{
		// A value of 3 with max 10 and showMax set displays "3/10".
		textField.text = Value + (showMax ? "/" + MaxValue : string.Empty);
		leftButton.interactable = Value > 0;
		// The right button is enabled when there is no limit or the value is below the max.
		rightButton.interactable = MaxValue < 0 || Value < MaxValue;
	}
}
