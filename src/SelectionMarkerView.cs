/*
 * Switches between four marker transforms so that only the one matching the requested selection
 * type is active. SetType compares the request with the last type it recorded and touches the
 * markers only when the type changes. Each branch enables one marker and disables the other three,
 * skipping any marker left unassigned. A type that matches none of the four branches leaves every
 * marker as it was.
 */
using UnityEngine;

public class SelectionMarkerView: MonoBehaviour
{
    /// <summary>
    /// Set in the inspector; any of these may be left null, and SetType then ignores it.
    /// </summary>
    public Transform _allyMarker;
    public Transform _enemyMarker;
    public Transform _horseMarker;
    public Transform _drumBoostMarker;

    /// <summary>
    /// Starts at NumOf, which no branch handles, so the first call with any of the four handled
    /// types always differs from it and gets applied.
    /// </summary>
    private SelectionMarkerType _lastType = SelectionMarkerType.NumOf;

    public void SetType(SelectionMarkerType markerType)
    {
        // Repeating the current type skips every SetActive call; the markers are reconciled only
        // on a change.
        if (markerType != _lastType)
        {
            if (markerType == SelectionMarkerType.AllySelectionMarker)
            {
                if (_allyMarker != null)
                {
                    _allyMarker.gameObject.SetActive(true);
                }
                
                if (_enemyMarker != null)
                {
                    _enemyMarker.gameObject.SetActive(false);
                }
                
                if (_horseMarker != null)
                {
                    _horseMarker.gameObject.SetActive(false);
                }
                
                if (_drumBoostMarker != null)
                {
                    _drumBoostMarker.gameObject.SetActive(false);
                }
            }

            if (markerType == SelectionMarkerType.EnemySelectionMarker)
            {
                if (_allyMarker != null)
                {
                    _allyMarker.gameObject.SetActive(false);
                }
                
                if (_enemyMarker != null)
                {
                    _enemyMarker.gameObject.SetActive(true);
                }
                
                if (_horseMarker != null)
                {
                    _horseMarker.gameObject.SetActive(false);
                }
                
                if (_drumBoostMarker != null)
                {
                    _drumBoostMarker.gameObject.SetActive(false);
                }
            }

            if (markerType == SelectionMarkerType.EnemyHorseSelectionMarker)
            {
                if (_allyMarker != null)
                {
                    _allyMarker.gameObject.SetActive(false);
                }
                
                if (_enemyMarker != null)
                {
                    _enemyMarker.gameObject.SetActive(false);
                }
                
                if (_horseMarker != null)
                {
                    _horseMarker.gameObject.SetActive(true);
                }
                
                if (_drumBoostMarker != null)
                {
                    _drumBoostMarker.gameObject.SetActive(false);
                }
            }

            if (markerType == SelectionMarkerType.DrumBoost)
            {
                if (_allyMarker != null)
                {
                    _allyMarker.gameObject.SetActive(false);
                }

                if (_enemyMarker != null)
                {
                    _enemyMarker.gameObject.SetActive(false);
                }

                if (_horseMarker != null)
                {
                    _horseMarker.gameObject.SetActive(false);
                }

                if (_drumBoostMarker != null)
                {
                    _drumBoostMarker.gameObject.SetActive(true);
                }
            }
        }

        // Recorded even for an unhandled type. For example, passing NumOf after
        // AllySelectionMarker leaves the ally marker showing, and a later AllySelectionMarker call
        // applies it again.
        _lastType = markerType;
    }
}
