/*
 * Component holding a TrainEngineContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

#region Distanced
#endregion


public class TrainEngineHolder : BaseHolder<TrainEngineContext> {

}
