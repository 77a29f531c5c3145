/*
 * Component holding a TransportContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

#region Distanced
#endregion


public class TransportHolder : BaseHolder<TransportContext> 
{
}
