/*
 * Shared turret presentation helpers: aiming the base and barrel from a movable's direction,
 * spawning muzzle flashes, and creating and placing the target cursor. They keep no state of their
 * own, and callers pass in the model and transforms each time.
 */
using UnityEngine;

public static class TurretViewHelper
{
    private const string TurretTargetPrefabPath = "UI/TurretTargetCursor";
    private const float TargetOffset = 10f;

    /// <summary>
    /// In the split case, direction (0, 0.5, 0.866) yaws the base to (0, 0, 1) and sets the
    /// barrel's local X angle to −30 degrees, keeping its Z roll; barrel may be null there, but
    /// turretBase is always used.
    /// </summary>
    public static void UpdateDirectionsAndOffset(IMovable turret, Transform turretBase, Transform barrel, bool barrelOnly = false)
    {
        Vector3 almostForward = turret.Direction;
        if (barrelOnly)
        {
            barrel.forward = almostForward;
        }
        else
        {
            Vector3 forwardWithoutY = new Vector3(almostForward.x, 0, almostForward.z).normalized;
            turretBase.forward = forwardWithoutY;
            if (barrel != null)
            {
                float almostForwardY = Mathf.Asin(almostForward.y);
                barrel.localEulerAngles = new Vector3(-Mathf.Rad2Deg * almostForwardY, 0, barrel.localEulerAngles.z);
            }
        }
    }

    private static void OnShootInternal(Weapon weapon, Transform muzzle, Vector3 inPosition, Vector3 inDirection)
    {
        // An empty flash URI falls back to the default muzzle flash particle.
        string flashUri = weapon.MuzzleFlashUri != string.Empty
            ? weapon.MuzzleFlashUri
            : "Database/System/Particles/MuzzleFlash";

        // Unity's object truth test also treats a destroyed muzzle as missing, and the flash then
        // sits at the shot position facing the shot direction.
        if (muzzle)
        {
            ParticlePool.instance.Play(flashUri, muzzle.position, muzzle.rotation);
        } else
        {
            ParticlePool.instance.Play(flashUri, inPosition, Quaternion.LookRotation(inDirection, Vector3.up));
        }
    }

    public static void OnShoot(Turret model, Transform muzzle, Vector3 inPosition, Vector3 inDirection)
    {
        OnShootInternal(model.Weapon, muzzle, inPosition, inDirection);
    }

    public static GameObject LoadTarget(TurretView turret = null)
    {
        // The cursor starts inactive; with a turret it gets a TurretTargetView bound to that
        // turret, and without one its box collider is switched off.
        GameObject sprite = GameObject.Instantiate(Preloader.LoadGameObject(TurretTargetPrefabPath));
        if (sprite != null)
        {
            if (turret != null)
            {
                TurretTargetView targetView = sprite.AddComponent<TurretTargetView>();
                targetView.Init(turret);
            }
            else
            {
                BoxCollider bc = sprite.GetComponent<BoxCollider>();
                if (bc != null)
                {
                    bc.enabled = false;
                }
            }

            sprite.SetActive(false);
        }

        return sprite;
    }

    public static void DrawTarget(GameObject turretTarget, Turret model, float yOffset = 0f, bool selected = false)
    {
        if (turretTarget != null)
        {
            // The cursor is considered only when the model is enabled and either has a target or
            // is selected, fully reloaded and not turning to its reload position; even then it is
            // shown only on an actual target.
            if (((model.ActualTarget != null) ||
                 (selected && model.ReloadProgress >= 1f && !model.RotateToReloadingPosition)) && model.EnabledInternal)
            {
                if (model.ActualTarget != null)
                {
                    Vector3 pos = new Vector3(model.ActualTarget.Position.x, model.ActualTarget.Position.y + yOffset, model.ActualTarget.Position.z);
                    turretTarget.transform.position = pos;

                    float effectRadius = model.Weapon.ProjectileContext.mainEffectContext.effectRadius;

                    // Scale follows the main effect radius, or 1.5 when the radius is zero or
                    // negative.
                    turretTarget.transform.localScale = Vector3.one * (effectRadius > 0 ? effectRadius : 1.5f);
                    turretTarget.SetActive(true);
                }
                else
                {
                    turretTarget.SetActive(false);
                }
            }
            else
            {
                if (turretTarget.activeSelf)
                {
                    turretTarget.SetActive(false);
                }
            }
        }
    }
}
