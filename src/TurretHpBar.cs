/*
 * A world-space label for a turret, showing a value, the turret's bullet icon and reload progress.
 * It follows the same visibility and camera-facing rules as the other HP bars, and shows its text
 * and icon only while the turret is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurretHpBar : MonoBehaviour
{
    private const string
        PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/TurretHpBar";

    public Canvas mainPanel;
    public Text turrelValueText;
    public Image bulletIcon;
    public Vector3 offsetPosition;
	public NUCylinderReloader reloader;

    private bool _visible = true;

    public static TurretHpBar Create(Transform parent = null)
    {
        GameObject prefab = Preloader.LoadPrefab(PrefabPath);
        if (prefab != null)
        {
            GameObject go = Instantiate(prefab);
            if (go != null)
            {
                if (parent != null)
                {
                    go.transform.SetParent(parent, false);
                }
                return go.GetComponent<TurretHpBar>();
            }
        }
        return null;
    }

    public bool Visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            // Deactivates the whole object, so Update and the panel toggle stop until Visible is
            // set to true again.
            gameObject.SetActive(value);
        }
    }

    public void Init(Turret turret)
    {
        // Init must run once before the bar is shown, or the icon keeps whatever sprite the prefab
        // has.
        bulletIcon.sprite = SpecialModifiersGUI.Context.GetTurretBulletIcon(turret.Weapon.WeaponType);
    }

    private void Update()
    {
        var localVisible = Visible && Game.showHPLabels;
        if (mainPanel.enabled != localVisible)
        {
            mainPanel.enabled = localVisible;
        }

        if (Camera.main != null)
        {
            mainPanel.transform.position = gameObject.transform.position + BaseInputManager.CameraFlatForward * offsetPosition;
            mainPanel.transform.forward = Camera.main.transform.forward;
        }
    }

	public void SetValues(bool isSelected, string value, float relativeReload)
    {
        // The text's active flag stands for the current selection state, and the icon and text are
        // toggled together only when that state changes.
        if (turrelValueText.gameObject.activeSelf != isSelected) {
            bulletIcon.gameObject.SetActive (isSelected);
            turrelValueText.gameObject.SetActive (isSelected);
        }

        // When the turret is not selected, the text and reload progress keep their last values.
        if (isSelected) {
            if (turrelValueText != null) {
                turrelValueText.text = value;
            }
            if (reloader != null) {
                reloader.SetProgress (relativeReload);
            }
        }
    }
}
