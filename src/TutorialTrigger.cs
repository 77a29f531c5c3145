/*
 * Starts a tutorial through the TutorialManager singleton, either from Start when runOnStart is
 * set or from an outside call to OnTrigger. It runs at once or after waitTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
	public TutorialRef tutorialReference;
	public float waitTime;
	public bool runOnStart = true;

	[UsedImplicitly]
	void Start()
	{
		if (runOnStart)
		{
			OnTrigger();
		}
	}

	public void OnTrigger()
	{
		if (TutorialManager.Instance.DrawDebug)
		{
			Debug.Log("[Tutorial Trigger] :: OnTrigger " + transform.name + " (" + tutorialReference.Id + ")");
		}
		// A waitTime of zero or below runs the tutorial within this call. A positive value waits
		// that many seconds of scaled time.
		if (waitTime > 0)
		{
			StartCoroutine(StartDelayed());
		}
		else
		{
			DoRun();
		}
	}
	IEnumerator StartDelayed()
	{
		yield return new WaitForSeconds(waitTime);
		DoRun();
	}

	void DoRun()
	{
		TutorialManager.Instance.RunTutorial(tutorialReference);
	}
}
