/*
 * Holds the left, centre and right texts that a credits row fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUCreditsRow : MonoBehaviour
{
    public Text left;
    public Text center;
    public Text right;
}
