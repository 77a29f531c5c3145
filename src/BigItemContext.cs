/*
 * Serializable grid-item context with no fields of its own, used by BigItem.
 */
using UnityEngine;
using System;

[Serializable]
public class BigItemContext : GridItemContext
{
}
