using UnityEngine;

/// <summary>
/// Binds a TrainEngine model to its view with no members of its own.
/// </summary>
public class TrainEngineController : BaseController<TrainEngine, TrainEngineView, TrainEngineContext>
{
}
