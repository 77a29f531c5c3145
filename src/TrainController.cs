using UnityEngine;

/// <summary>
/// Binds a Train model to its view; teardown only runs the base step.
/// </summary>
public class TrainController : BaseController<Train, TrainView, TrainContext>
{
    protected override void OnDestroyController()
    {
        base.OnDestroyController();
    }
}
