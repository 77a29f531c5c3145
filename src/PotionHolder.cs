/*
 * Item holder bound to PotionContext, looked up by type id when a potion is created.
 */
using System;
using UnityEngine;

[Serializable]
public class PotionHolder : ItemHolder<PotionContext>
{

}
