/*
 * Sends MethodName with the sender to Target as a message, only in play mode; a missing receiver
 * is ignored.
 */
using UnityEngine;
using System;


namespace I2.Loc
{
	[Serializable]
	public class EventCallback
	{
		public MonoBehaviour Target;
		public string MethodName = string.Empty;
		
		public void Execute( UnityEngine.Object Sender = null)
		{
			if (Target && Application.isPlaying)
				Target.SendMessage( MethodName, Sender, SendMessageOptions.DontRequireReceiver);
		}
	}
}
