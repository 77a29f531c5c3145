/*
 * Holds a Quest reference on a GameObject as a component field.
 */
using UnityEngine;

public class QHolder : MonoBehaviour
{
    public Quest quest;
}
