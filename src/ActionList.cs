using UnityEngine;

/// <summary>
/// A list of tutorial steps that a LoadActionList step refers to.
/// </summary>
public class ActionList : MonoBehaviour
{
}
