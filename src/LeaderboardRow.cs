/*
 * Holds the UI pieces of one leaderboard row: rank, name, score and date texts, a selection marker
 * and alternating odd and even backgrounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardRow : MonoBehaviour
{
    public Text rank;
    public Text playerName;
    public Text score;
    public Text date;
    public GameObject selected;
    public GameObject oddBack;
    public GameObject evenBack;
}
