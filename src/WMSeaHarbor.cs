/*
 * Unity component storing a town reference and a ship limit that defaults to three.
 */
using UnityEngine;

public class WMSeaHarbor : MonoBehaviour

{
    public TownRef town;
    public int maxShipsCount = 3;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
