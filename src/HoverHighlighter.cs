/*
 * Holds one serialized layer mask, castIgnoreMask, and no behaviour of its own.
 */
using UnityEngine;

public class HoverHighlighter : MonoBehaviour
{
    public LayerMask castIgnoreMask;
}
