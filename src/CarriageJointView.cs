/*
 * Keeps a carriage joint's transform aligned with its model and shows the remaining detach time on
 * a progress bar.
 */
using UnityEngine;

public class CarriageJointView : BaseView<CarriageJoint, JointContext>
{
	private JointProgressBar _progressBar;

	public override void InitView(CarriageJoint model, JointContext context)
	{
		base.InitView(model, context);

		model.OnDurationChanged += UpdateProgressBar;
		_progressBar = JointProgressBar.Create(transform);
	}

	public void Update()
	{
		if (Model.Enabled)
		{
			transform.position = Model.Position;
			transform.right = Model.Direction;
		}
	}

	private void UpdateProgressBar()
	{
		// Example: DetachDuration 3 of BaseDetachDuration 10 fills the bar to 0.3 and labels it
		// "3"; F0 rounds 2.6 up to "3".
		float normalized01Sync = Model.DetachDuration / Model.BaseDetachDuration;
		_progressBar.UpdateBar(normalized01Sync, Model.DetachDuration.ToString("F0"), true, 1);
	}

	/// <summary>
	/// Unsubscribes and drops the bar, then destroys the parent object. BoxColliders are removed
	/// immediately, before the base cleanup.
	/// </summary>
	protected override void OnDestroyUIInternal()
	{
		Model.OnDurationChanged -= UpdateProgressBar;
		if (_progressBar != null)
		{
			UnityEngine.Object.Destroy(_progressBar);
			_progressBar = null;
		}

		if (transform.parent.gameObject != null)
			UnityEngine.Object.Destroy(transform.parent.gameObject);

		DestroyColliders<BoxCollider>();
		base.OnDestroyUIInternal();

	}

}
