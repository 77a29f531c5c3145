/*
 * A bare component with no behavior of its own.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class MinimapView : MonoBehaviour
{
    public MinimapView()
    {
    }
}
