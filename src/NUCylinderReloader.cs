/*
 * Runs a six-slot rotating reload indicator as a three-state machine that starts in Hide. While
 * progress from SetProgress is below 1, it shows and rotates the holder and reveals bullets. It
 * then fades out and hides. The machine advances only while time passes and Game.IsAction holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class NUCylinderReloader : MonoBehaviour
{
	public enum EState
	{
		Rotate,
		FadeOut,
		Hide
	}

	public CanvasGroup canvasGroup;

	public Transform bulletHolder;

	private Fsm<EState> fsm;

	private float _reloadingProgress;

	public Transform[] _bullet = new Transform[6];

	private void Awake()
	{
		canvasGroup.alpha = 0f;
		_reloadingProgress = 1f;
		fsm = new Fsm<EState>(new List<Fsm<EState>.State>
		{
			new Fsm<EState>.State
			{
				StateId = EState.Rotate,
				Enter = delegate
				{
					_bullet[0].gameObject.SetActive(value: true);
					for (int j = 1; j < _bullet.Length; j++)
					{
						_bullet[j].gameObject.SetActive(value: false);
					}
					canvasGroup.alpha = 1f;
				},
				Update = delegate
				{
					// Progress maps to 0–300 degrees, and each 60 degrees reveals one more bullet.
					// At 0.5 the angle is 150, so bullets 1 and 2 join bullet 0. Bullets are reset
					// to this object's rotation so they do not turn with the holder.
					float angle = Mathf.Lerp(0f, 300f, _reloadingProgress);
					bulletHolder.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
					float sectors = angle / 60f;
					for (int j = 0; j < (int)sectors; j++)
					{
						ShowBullet(j + 1);
					}
					for (int k = 0; k < _bullet.Length; k++)
					{
						_bullet[k].rotation = base.gameObject.transform.rotation;
					}
				},
				Transition = (() => (_reloadingProgress < 1f) ? EState.Rotate : EState.FadeOut)
			},
			new Fsm<EState>.State
			{
				StateId = EState.FadeOut,
				Update = delegate
				{
					// The fade ignores progress until Hide, which restarts Rotate when progress is
					// below 1.
					canvasGroup.alpha = Mathf.Lerp(1f, 0f, fsm.TimeInState);
				},
				Transition = (() => (fsm.TimeInState < 1f) ? EState.FadeOut : EState.Hide)
			},
			new Fsm<EState>.State
			{
				StateId = EState.Hide,
				Enter = delegate
				{
					canvasGroup.alpha = 0f;
				},
				Transition = (() => (_reloadingProgress < 1f) ? EState.Rotate : EState.Hide)
			}
		}, EState.Hide);
	}

	public void ShowBullet(int idx)
	{
		if (!_bullet[idx].gameObject.activeSelf)
		{
			_bullet[idx].gameObject.SetActive(value: true);
		}
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		if (deltaTime > 0f && Game.IsAction)
		{
			fsm.Update(deltaTime);
		}
	}

	public void SetProgress(float reloadingProgress)
	{
		_reloadingProgress = reloadingProgress;
	}
}
