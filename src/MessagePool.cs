/*
 * A first-in, first-out queue of Message objects; GetNext removes and returns the oldest, or null
 * when the queue is empty.
 */
using System.Collections.Generic;

using UnityEngine;

public class MessagePool
{
	private readonly List<Message> _messages;

	public MessagePool()
	{
		_messages = new List<Message>();
	}

	public Message GetNext()
	{
		if (_messages.Count > 0)
		{
			Message message = _messages[0];
			// Message has no Equals override here, so Remove drops this exact instance at index 0.
			_messages.Remove(message);

			return message;
		}

		return null;
	}

	public void AddMessage(string caption, string text, string buttonText, string header = null, Sprite _banner = null)
	{
		Message message = new Message(caption, text, buttonText, header, true, false, _banner);
		_messages.Add(message);
	}

	public void AddMessage(Message mesage)
	{
		// Adding the same instance twice is ignored, but the string overload always creates a new
		// Message.
		if (_messages.Contains(mesage)) return;
		_messages.Add(mesage);
	}

	public void AddMessages(List<Message> mesages)
	{
		foreach (Message it in mesages)
		{
			AddMessage(it);
		}
	}
}
