/*
 * Unity component that holds one serialized PersonPoolData instance.
 */
using System;
using UnityEngine;

[Serializable]
public class PersonPoolDataHolder : MonoBehaviour
{
    public PersonPoolData personPoolData;
}
