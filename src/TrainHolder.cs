/*
 * Component holding a TrainContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

#region Distanced
#endregion


public class TrainHolder : BaseHolder<TrainContext> {

}
