/*
 * Shows the user train and serves as a static access point. It runs the train's sound view each
 * frame and keeps a list of turret views that can be looked up by carriage id.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainView : BaseView<Train, TrainContext>
{
    /// <summary>
    /// Set in InitView and cleared in OnDestroyView, so it is null before the view is initialized
    /// and after it is destroyed.
    /// </summary>
    public static TrainView Instance { get; private set; }

    protected void Update()
    {
        // Relies on InitView having created the state view before the first frame.
        _trainStateView.Update();
    }

    private TrainStateView _trainStateView;

    private readonly List<TurretView> _turrets = new List<TurretView>();

    public override void InitView(Train trainModel, TrainContext context)
    {
        Instance = this;
        base.InitView(trainModel, context);
        _trainStateView = new TrainStateView(transform, trainModel);
    }

    protected override void OnDestroyView()
    {
        _turrets.Clear();
        Instance = null;
        _trainStateView.OnDestroy();
        base.OnDestroyView();
    }

    public void RegisterTurretView(TurretView turretView)
    {
        // The Contains check keeps each turret in the list once, even if it registers more than
        // once.
        if (!_turrets.Contains(turretView))
        {
            _turrets.Add(turretView);
        }
    }

    public void UnRegisterTurretView(TurretView turretView)
    {
        if (_turrets.Contains(turretView))
        {
            _turrets.Remove(turretView);
        }
    }

    public TurretView GetTurretByCarriageId(int carriageId)
    {
        foreach (TurretView turret in _turrets)
        {
            // Returns the first turret whose model's parent id matches. Turrets whose model is
            // null are skipped.
            if (turret.Model != null && turret.Model.ParentId == carriageId)
            {
                return turret;
            }
        }
        return null;
    }
}
