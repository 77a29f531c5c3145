/*
 * Station-side view of a carriage: it spawns the carriage's particle effect, grid marker,
 * fix-point views and item views, and each frame drives its animator and tooltip from the model
 * and copies the model's position and heading onto the transforms. Start registers the view with
 * StationCarriageViewManager. InitView subscribes to carriage and upgrade events, and
 * OnDestroyUIInternal removes each of those subscriptions and deregisters the view. The wheel
 * constants tie animation playback to train speed, so the drawn wheels turn at the rate the
 * carriage moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StationCarriageView : BaseView<Carriage, CarriageContext>
{
	private readonly int _speed = Animator.StringToHash("Speed");

	private const float FPS = 30f;

	private const float BigWheelRadius = 0.85f;

	private const int WheelOneCycleRotationFramesCount = 50;

	/// <summary>
	/// Equals 2 × π × BigWheelRadius, i.e. 2 × 3.14159 × 0.85 ≈ 5.3407.
	/// </summary>
	private const float BigWheelCircumference = 5.340708f;

	/// <summary>
	/// One wheel cycle of WheelOneCycleRotationFramesCount frames at FPS: 50 / 30 ≈ 1.6667 seconds.
	/// </summary>
	private const float AminationPlayCycleTime = 1.6666666f;

	/// <summary>
	/// Distance covered in one animation cycle per second of playback: 5.3407 / 1.6667 ≈ 3.2044. At
	/// this train speed the animation plays at rate 1.
	/// </summary>
	private const float AnimationMovementSpeed = 3.2044249f;

	private Animator _carriageAnimator;

	private Carriage _parent;

	private CarriageLabelController _carriageLabel;

	private ParticleControllerView _particleControllerView;

	private Carriage _model;

	/// <summary>
	/// Set only at the end of InitView; UpdateCarriageView skips all model-dependent work until
	/// then.
	/// </summary>
	private bool _inited;

	private bool drawDebug;

	private GridMarker _gridMarker;

	private CarriageUpgradesViewHolder _upgradeViewsHolder;

	public NUToolTip carriageToolTip;

	public float TrainSpeed { get; set; }

	public float PowerCoeff { get; set; }

	/// <summary>
	/// Makes sure the object has an NUToolTip, adding one if needed, and starts it disabled.
	/// </summary>
	private void Awake()
	{
		_upgradeViewsHolder = GetComponent<CarriageUpgradesViewHolder>();
		carriageToolTip = gameObject.GetComponent<NUToolTip>();
		if (carriageToolTip == null)
		{
			carriageToolTip = gameObject.AddComponent<NUToolTip>();
		}
		carriageToolTip.enabled = false;
	}

	public void Start()
	{
		PowerCoeff = 0.3f;
		// The true argument includes inactive children; only the first animator found is driven.
		Animator[] animators = base.transform.GetComponentsInChildren<Animator>(true);
		if (animators.Length > 0)
		{
			_carriageAnimator = animators[0];
			_carriageAnimator.gameObject.AddComponent<LocomotiveAnimationListener>();
		}
		StationCarriageViewManager.Instance.RegisterCarriageview(this);
	}

	/// <summary>
	/// Sets up particles, event subscriptions, upgrade visuals and the grid marker before calling
	/// the base InitView; everything subscribed here is removed again in OnDestroyUIInternal.
	/// </summary>
	public override void InitView(Carriage carriage, CarriageContext context)
	{
		_model = carriage;
		CarriageView carriageView = base.transform.GetComponent<CarriageView>();
		if (carriageView != null && carriageView.particlePrefab != null)
		{
			// The particle prefab comes from a CarriageView on the same object; the instance is
			// parented here with zero local offset and the same forward direction.
			_particleControllerView = UnityEngine.Object.Instantiate(carriageView.particlePrefab).GetComponent<ParticleControllerView>();
			_particleControllerView.transform.parent = base.transform;
			_particleControllerView.transform.forward = base.transform.forward;
			_particleControllerView.transform.localPosition = Vector3.zero;
			_particleControllerView.Init(carriage, null);
		}
		carriage.OnSpawnFixPoint = (Action<FixPoint, Vector3, bool>)Delegate.Combine(carriage.OnSpawnFixPoint, new Action<FixPoint, Vector3, bool>(OnSpawnFixPoint));
		carriage.OnShowItemViews += OnShowItemViews;
		if (_upgradeViewsHolder != null)
		{
			int i = 0;
			int count = carriage.enumeratedUpgrades.Count;
			for (; i < count; i++)
			{
				ICarriageUpgrade upgrade = carriage.enumeratedUpgrades[i];
				// Each upgrade notifies the upgrade views holder when it changes.
				// UpdateCarriageUpgrades then shows the state the upgrades already have.
				upgrade.OnUpgrade = (Action<ECarriageUpgrade, int>)Delegate.Combine(upgrade.OnUpgrade, new Action<ECarriageUpgrade, int>(_upgradeViewsHolder.OnCarriageUpgrade));
			}
			_upgradeViewsHolder.UpdateCarriageUpgrades(carriage);
		}
		_gridMarker = new GridMarker(carriage.Grid, base.gameObject);
		base.InitView(carriage, context);
		_inited = true;
	}

	public void InitCarriageLabel(StationCarriageController carriageController)
	{
		// A label is created when there is no tender, or when both a tender and an engine exist; a
		// tender without an engine gets none.
		if (base.Model.Tender == null || (base.Model.Tender != null && base.Model.Engine != null))
		{
			_carriageLabel = CarriageLabelController.Create(base.transform);
			if (_carriageLabel != null)
			{
				_carriageLabel.Init(carriageController);
			}
		}
	}

	public void UpdateCarriageView()
	{
		// Animator speed scales with time scale and train speed. For example, TrainSpeed 6.4 with
		// timeScale 1 gives 6.4 / 3.2044 ≈ 2, so the wheels cycle twice as fast. Direction comes
		// only from the sign of MovingForce.
		if (_carriageAnimator != null && _carriageAnimator.enabled && _carriageAnimator.runtimeAnimatorController != null)
		{
			float absSpeed = Mathf.Abs(TrainSpeed);
			float playbackRate = absSpeed / AnimationMovementSpeed;
			bool isReverseMoving = false;
			if (_model != null)
			{
				isReverseMoving = _model.MovingForce < 0f;
			}
			_carriageAnimator.speed = Time.timeScale * playbackRate;
			_carriageAnimator.SetBool("IsReverseMoving", isReverseMoving);
			_carriageAnimator.SetFloat(_speed, absSpeed);
		}
		if (_particleControllerView != null)
		{
			_particleControllerView.Update();
		}
		if (_inited)
		{
			if (this.carriageToolTip != null)
			{
				// A separate tender shows no tooltip; every other carriage refreshes the tooltip
				// text every frame.
				if (!base.Model.IsSepareateTender)
				{
					this.carriageToolTip.text = base.Model.StationToolTip;
				}
				else
				{
					this.carriageToolTip.enabled = false;
				}
			}
			// Debug rays: red for cells marked OuterDrop, blue above occupied turret or device
			// slots and red above empty ones.
			if (drawDebug)
			{
				for (int i = 0; i < base.Model.Grid.Cells.Length; i++)
				{
					Cell cell = base.Model.Grid.Cells[i];
					if ((cell.cellType & ECellType.OuterDrop) > 0)
					{
						UnityEngine.Debug.DrawRay(cell.Position, Vector3.up, Color.red);
					}
				}
				if (base.Model.TurretSlots != null)
				{
					for (int j = 0; j < base.Model.TurretSlots.Length; j++)
					{
						Turret turret = (Turret)base.Model.TurretSlots[j].Current;
						if (turret != null)
						{
							UnityEngine.Debug.DrawRay(turret.Position, Vector3.up * 8f, Color.blue);
						}
						else
						{
							Cell slotCell = base.Model.Grid.GetCell(base.Model.TurretSlots[j].CellPosition);
							UnityEngine.Debug.DrawRay(slotCell.Position, Vector3.up * 8f, Color.red);
						}
					}
				}
				if (base.Model.DeviceSlot != null)
				{
					if (base.Model.DeviceSlot.Current != null)
					{
						IPositionProvider positionProvider = base.Model.DeviceSlot.Current as IPositionProvider;
						if (positionProvider != null)
						{
							UnityEngine.Debug.DrawRay(positionProvider.Position, Vector3.up * 8f, Color.blue);
						}
					}
					else
					{
						Cell deviceCell = base.Model.Grid.GetCell(base.Model.DeviceSlot.CellPosition);
						if (deviceCell != null)
						{
							UnityEngine.Debug.DrawRay(deviceCell.Position, Vector3.up * 8f, Color.red);
						}
					}
				}
			}
			// TrainSpeed feeds the animator on the next call, so animation speed lags the model by
			// one update.
			TrainSpeed = base.Model.Speed;
			// The parent transform is only written when it differs from the model position.
			if (Vector3.SqrMagnitude(base.transform.parent.position - base.Model.Position) > 0f)
			{
				base.transform.parent.position = base.Model.Position;
			}
			Vector3 direction = base.Model.Direction;
			// Maps (x, y, z) to (-z, y, x), a quarter turn about the vertical axis; for example
			// (1, 0, 0) becomes (0, 0, 1).
			direction = new Vector3(0f - direction.z, direction.y, direction.x);
			if (Vector3.SqrMagnitude(base.transform.parent.forward - direction) > 0f)
			{
				base.transform.forward = direction;
			}
		}
	}

	public void OnSpawnFixPoint(FixPoint fixPoint, Vector3 localPosition, bool forceLocalPosition = false)
	{
		FixPointView view;
		// The factory creates the fix-point view and controller. The view's parent object is then
		// attached under this carriage and placed at the given local position.
		BaseFactory<FixPoint, FixPointView, FixPointController, FixPointContext, FixPointContextHolder, FixPoint.Factory>.Instance.CreateViewController(fixPoint, out view, out var _, true);
		view.transform.parent.parent = base.transform;
		view.transform.parent.localPosition = localPosition;
	}

	/// <summary>
	/// Collects the items stored in this carriage, drops turrets and big turrets from the list,
	/// then spawns views for the rest under this transform or dismisses them.
	/// </summary>
	public void OnShowItemViews(bool show)
	{
		List<int> itemIds = Game.itemManager.ItemsInCarriage(base.Model);
		if (itemIds.Count > 0)
		{
			// Iterates backwards so RemoveAt does not shift items that are still to be checked.
			for (int i = itemIds.Count - 1; i >= 0; i--)
			{
				IItemable itemable = Game.itemManager.ItemById(itemIds[i]);
				if (itemable.Type == EItemType.BigTurret || itemable.Type == EItemType.Turret)
				{
					itemIds.RemoveAt(i);
				}
			}
		}
		if (show)
		{
			Game.itemManager.SpawnViewsForItems(itemIds, base.transform);
		}
		else
		{
			Game.itemManager.DismissViewsForItems(itemIds);
		}
	}

	/// <summary>
	/// Ties this view's lifetime to another carriage: when that carriage raises OnDestroy, this
	/// view's Destroy runs.
	/// </summary>
	public void SetParent(Carriage carriage)
	{
		_parent = carriage;
		_parent.OnDestroy = (Action)Delegate.Combine(_parent.OnDestroy, new Action(Destroy));
	}

	protected override void OnDestroyUIInternal()
	{
		StationCarriageViewManager.Instance.RemoveCarriageView(this);
		if (_carriageLabel != null)
		{
			UnityEngine.Object.Destroy(_carriageLabel.gameObject);
		}
		if (_gridMarker != null)
		{
			_gridMarker.OnGridDestroy(base.Model.Grid);
			_gridMarker = null;
		}
		Carriage carriage = base.Model;
		// Delegate.Remove matches on target and method, so a newly built delegate removes the one
		// added in InitView.
		carriage.OnSpawnFixPoint = (Action<FixPoint, Vector3, bool>)Delegate.Remove(carriage.OnSpawnFixPoint, new Action<FixPoint, Vector3, bool>(OnSpawnFixPoint));
		base.Model.OnShowItemViews -= OnShowItemViews;
		if (_upgradeViewsHolder != null)
		{
			int i = 0;
			int count = base.Model.enumeratedUpgrades.Count;
			for (; i < count; i++)
			{
				ICarriageUpgrade upgrade = base.Model.enumeratedUpgrades[i];
				upgrade.OnUpgrade = (Action<ECarriageUpgrade, int>)Delegate.Remove(upgrade.OnUpgrade, new Action<ECarriageUpgrade, int>(_upgradeViewsHolder.OnCarriageUpgrade));
			}
		}
		if (_parent != null)
		{
			_parent.OnDestroy = (Action)Delegate.Remove(_parent.OnDestroy, new Action(Destroy));
		}
		base.OnDestroyUIInternal();
	}
}
