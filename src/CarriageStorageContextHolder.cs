/*
 * Component that exposes a CarriageStorageContext for editing and lookup on a GameObject.
 */
using System;
using UnityEngine;

[Serializable]
public class CarriageStorageContextHolder : MonoBehaviour
{
    public CarriageStorageContext context;
}
