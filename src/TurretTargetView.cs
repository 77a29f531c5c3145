/*
 * Links a target object back to the turret view it stands for.
 */
using UnityEngine;

public class TurretTargetView : MonoBehaviour
{

    public TurretView TurretView { get; private set; }

    public void Init(TurretView turretView)
    {
        // A null argument leaves any earlier turret view in place.
        if (turretView != null)
        {
            TurretView = turretView;
        }
    }
}
