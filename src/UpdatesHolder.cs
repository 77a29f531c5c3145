/*
 * Scene component that keeps a serialized list of update functions.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class UpdatesHolder : MonoBehaviour
{
    public List<BaseUpdateFunction> updates;
}
