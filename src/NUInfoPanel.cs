/*
 * Shows text messages one at a time in a panel that grows in, holds and fades out, with the stages
 * driven by a Timer built with OnTimer as its callback. Callers add text through AddText or
 * AddTextWithImage. Buffered text collects in _buffer until it has gone unchanged for 0.25 seconds
 * of real time, or until FlushBuffer runs, and Enqueue then turns it into a queued message.
 * Enqueue starts that message only when the timer is not running. After the hide stage, OnTimer
 * pulls the next message, while Update advances the timer and applies the scale and alpha curves
 * each frame.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NUInfoPanel : NUBaseObject
{
	/// <summary>
	/// Buffered text is enqueued once no buffered AddText has refreshed _lastBufferredTime for this
	/// many seconds of Time.realtimeSinceStartup.
	/// </summary>
	private const float BufferredTimeout = 0.25f;

	public CanvasGroup canvasGroup;
	public Text text;
	public Image image;
	[Range(0f, 5f)]
	public float appearanceTime;
	[Range(0f, 10f)]
	public float visibleTime;
	[Range(0f, 0.5f)]
	public float visibleTimePerLineRate;
	[Range(0f, 5f)]
	public float hideTime;
	public AnimationCurve curveShow;
	public AnimationCurve curveHide;

	/// <summary>
	/// There is no idle state; when the queue is empty, _state stays VisibleToHide until
	/// CheckNextMessage sets HideToVisible for the next message.
	/// </summary>
	private enum EState
	{
		HideToVisible,
		Visible,
		VisibleToHide
	}
	private class Msg
	{
		public string text;
		public Sprite image;
	}

	private Timer _timer;
	private NUInfoPanel.EState _state;
	private readonly Queue<Msg> _messageQueue = new Queue<Msg>();
	private float _lastBufferredTime;
	private string _buffer;
	private Transform _transform;

	/// <summary>
	/// Hold duration of the current message, set by CheckNextMessage from its line count and used
	/// when the appear stage ends.
	/// </summary>
	private float VisibleTime { get; set; }
	
	public void Awake()
	{
		_timer = new Timer(appearanceTime, OnTimer);
	}
	
	/// <summary>
	/// Caches the transform because OnTimer and Update set its scale, and starts the panel fully
	/// transparent.
	/// </summary>
	public static NUInfoPanel Create()
	{
		var go = UnityEngine.Object.Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefInfoPanel);
		go.transform.SetParent(UIManager.instance.NUToolTipRoot, false);
		var result = go.GetComponent<NUInfoPanel>();
		result._transform = go.transform;
		result.SetAlpha(0f);
		return result;
	}
	
	/// <summary>
	/// Forces the hide branch of OnTimer, so the panel turns transparent at once and the next
	/// queued message, if any, starts.
	/// </summary>
	public void SkipMessage()
	{
		_timer.Enable = false;
		_state = NUInfoPanel.EState.VisibleToHide;
		OnTimer();
	}

	public void OnTimer()
	{
		switch (_state)
		{
			case NUInfoPanel.EState.Visible:
				_state = NUInfoPanel.EState.VisibleToHide;
				_timer.Duration = hideTime;
				_timer.Enable = true;
				break;
			case NUInfoPanel.EState.HideToVisible:
				// Snaps to the final alpha and scale, since the last Update frame may stop short
				// of full progress.
				SetAlpha(1f);
				_transform.localScale = Vector3.one;
				_state = NUInfoPanel.EState.Visible;
				_timer.Duration = VisibleTime;
				_timer.Enable = true;
				break;
			case NUInfoPanel.EState.VisibleToHide:
				SetAlpha(0f);
				// The timer is only re-enabled here if a message is waiting, so Enqueue can see an
				// idle panel and start the next message itself.
				CheckNextMessage();
				break;
		}
	}

	public void Update()
	{
		if (_buffer != null && _lastBufferredTime + BufferredTimeout < Time.realtimeSinceStartup)
		{
			Enqueue(_buffer);
		}
		if (_timer == null || !_timer.Enable)
		{
			return;
		}
		_timer.Update(Game.RealDeltaTime);
		switch (_state)
		{
			case NUInfoPanel.EState.HideToVisible:
			{
				float t = Mathf.Clamp01(_timer.Progress);
				// Scale goes linearly from 1.8 down to 1; at progress 0.5 it is 1.4. Progress is
				// clamped for the scale but passed raw to the curve.
				_transform.localScale = Vector3.Lerp(MathHelper.Vec3One * 1.8f, MathHelper.Vec3One, t);
				SetAlpha(curveShow.Evaluate(_timer.Progress));
				break;
			}
			case NUInfoPanel.EState.VisibleToHide:
				// The Visible stage needs no per-frame work because OnTimer already set alpha to
				// 1.
				SetAlpha(curveHide.Evaluate(_timer.Progress));
				break;
		}
	}

	private void CheckNextMessage()
	{
		if (_messageQueue.Count == 0)
		{
			return;
		}
		Msg msg = _messageQueue.Dequeue();
		text.text = msg.text;
		image.sprite = msg.image;
		// Text-only messages hide the image object.
		image.gameObject.SetActive(image.sprite != null);
		// Counts the extra lines: "a" + NewLine + "b" splits into 2 parts, giving extraLines 1.
		int extraLines = msg.text.Split(new string[]
		{
			Environment.NewLine
		}, StringSplitOptions.None).Length - 1;
		// Each extra line lengthens the hold; with visibleTime 4, rate 0.1 and three lines (two
		// extra), the hold is 4 × 1.2 = 4.8 seconds.
		VisibleTime = visibleTime * (1f + visibleTimePerLineRate * extraLines);
		_state = NUInfoPanel.EState.HideToVisible;
		_timer.Duration = appearanceTime;
		_timer.Enable = true;
	}

	private void SetAlpha(float val)
	{
		if (canvasGroup)
		{
			canvasGroup.alpha = val;
		}
	}

	/// <summary>
	/// Drops waiting messages and buffered text, but the message on screen finishes its cycle.
	/// </summary>
	public void Clear()
	{
		_messageQueue.Clear();
		_buffer = null;
	}

	/// <summary>
	/// New text is ignored while more than 100 messages wait. A non-buffered call joins any pending
	/// buffer and enqueues the combined text at once.
	/// </summary>
	public void AddText(string message, bool buffering = false)
	{
		if (_messageQueue.Count > 100)
		{
			return;
		}
		if (buffering)
		{
			// The first buffered line gets no leading newline.
			_buffer = _buffer + ((_buffer != null) ? Environment.NewLine : string.Empty) + message;
			_lastBufferredTime = Time.realtimeSinceStartup;
		}
		else
		{
			if (_buffer != null)
			{
				_buffer = _buffer + Environment.NewLine + message;
			}
			else
			{
				_buffer = message;
			}
			Enqueue(_buffer, null);
		}
	}
	
	/// <summary>
	/// Works like non-buffered AddText, but the combined message carries the sprite.
	/// </summary>
	public void AddTextWithImage(string message, Sprite image)
	{
		if (_messageQueue.Count > 100)
		{
			return;
		}
		if (_buffer != null)
		{
			_buffer = _buffer + Environment.NewLine + message;
		}
		else
		{
			_buffer = message;
		}
		Enqueue(_buffer, image);
	}

	public void FlushBuffer()
	{
		if (_buffer != null)
		{
			Enqueue(_buffer);
		}
	}

	/// <summary>
	/// Resetting _buffer keeps the same text from being enqueued twice by Update or FlushBuffer.
	/// </summary>
	private void Enqueue(string message, Sprite image = null)
	{
		_messageQueue.Enqueue(new Msg
		{
			text = message,
			image = image
		});
		_buffer = null;
		if (_timer.Enable)
		{
			return;
		}
		CheckNextMessage();
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(gameObject);
	}

	/// <summary>
	/// Showing does nothing; hiding skips the current message.
	/// </summary>
	public override void Show(bool showState = true)
	{
		if (showState)
		{
			return;
		}
		SkipMessage();
	}
}
