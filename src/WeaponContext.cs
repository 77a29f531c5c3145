/*
 * Serializable item data for a weapon: prefab references with their resource paths, ammunition,
 * timing and dispersion settings, and quality name prefixes. ProjectileContext resolves the
 * projectile's block context. It prefers a value assigned through its setter and otherwise reads
 * the context from the projectile prefab.
 */
using System;
using Damage.ProjectileBlocks;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class WeaponContext : ItemContext {
    [Header("Weapon data")]
    public GameObject projectile;

    [HideInInspector]
    public string projectileUri = string.Empty;

    public GameObject muzzleFlash;
    [HideInInspector]
    public string muzzleFlashUri = string.Empty;

    public GameObject soundsPrefab;
    [HideInInspector]
    public string soundsUri = string.Empty;

    public int totalBullets = 100000;

    public int maxBullets = 100000;

    public int bulletsPerShot = 1;
    public float dispersionSector;
    public float reloadTime;
    public float shotTime;
    public float shotDelay;
    public float afterShotDelay;
    public int magazineSize;
    public EWeaponType weaponType;
    public bool isTwoHandView;

    /// <summary>
    /// Four prefixes, the first of them empty.
    /// </summary>
    public string[] qualityPrefixes = {string.Empty, "Rusty", "Enchanced", "Legendary"};

    private BlockProjectileContext projectileContext;
    private bool _projectileContextInited = false;

    public BlockProjectileContext ProjectileContext {
        get {
            // Only a non-null value assigned through the setter is cached; otherwise the prefab is
            // looked up again on every read.
            if (projectileContext != null && _projectileContextInited) {
                return projectileContext;
            }

            var projectielPrefab = Preloader.LoadGameObject(projectileUri);

            if (projectielPrefab == null) {
                // A path that fails to load is cleared to empty and logged.
                projectileUri = string.Empty;
                _projectileContextInited = false;
                Debug.LogWarning("Catch broken weapon projectileUri!. Trying to get context from prefab: " + projectileUri + " ... Weapon : " + holderUri);
            }

            // A directly assigned projectile prefab overrides whatever was loaded from the path.
            if (projectile != null) {
                projectielPrefab = projectile;
            }

            if (projectielPrefab == null) {
                // With no prefab at all, the previously assigned context is returned, and it may
                // be null.
                return projectileContext;
            }

            var holder = projectielPrefab.GetComponent<BlockProjectileHolder>();
            var retVal = holder.Context;

            if (retVal == null) {
                Debug.LogError("Failed loading context from " + projectile.name + "...");
                return projectileContext;
            }

            return retVal;
        }
        set { 
            projectileContext = value;
            _projectileContextInited = true;
        }
    }
}
