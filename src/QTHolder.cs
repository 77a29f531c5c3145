/*
 * Holds a QuestTemplate reference on a GameObject as a component field.
 */
using UnityEngine;

public class QTHolder : MonoBehaviour
{
    public QuestTemplate questTemplate;
}
