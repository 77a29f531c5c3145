/*
 * Component holding a pair of from and to transforms for spawning.
 */
using UnityEngine;
using ModelPart;

public class SpawnGroup : MonoBehaviour 
{
  public Transform from;
  public Transform to;
}
