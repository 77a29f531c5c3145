/*
 * Serializable component holding a WMNpcContext through BaseHolder, adding no members.
 */
using System;
using UnityEngine;

[Serializable]
public class WMNpcHolder : BaseHolder<WMNpcContext>
{
}
