/*
 * A world-space HP bar for a tactical point, with a reload indicator. The panel is shown only when
 * both this bar's Visible flag and the global HP-label setting are on, and it is turned each frame
 * to face the camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class TacticalPointHpBar : MonoBehaviour
{
    private const string 
        PrefabPath = "Database/System/DialogSystem/NewGUI/HPBars/TacticalPointHpBar";

    public Canvas mainPanel;
    public Image hpBar;
    public Vector3 offsetPosition;
	public NUCylinderReloader reloader;

    private bool _visible = true;

    public static TacticalPointHpBar Create(Transform parent = null)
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
                return go.GetComponent<TacticalPointHpBar>();
            }
        }
        return null;
    }

    public bool Visible
    {
        get { return _visible; }
        // This setter deactivates the whole GameObject, unlike the panel toggle in Update; once
        // inactive, Update stops until Visible is set to true again.
        set
        {
            _visible = value;
            gameObject.SetActive(value);
        }
    }

    private void Update()
    {

        var localVisible = Visible && Game.showHPLabels;
        // Hides the panel rather than this object, so Update keeps running and shows it again.
        if (mainPanel.enabled != localVisible) {
            mainPanel.enabled = localVisible;
        }




        if (Camera.main != null)
        {
            // The panel is placed at this object's position plus offsetPosition transformed by the
            // camera's flat forward, then aligned with the camera's view direction.
            mainPanel.transform.position = gameObject.transform.position + BaseInputManager.CameraFlatForward * offsetPosition;
            mainPanel.transform.forward = Camera.main.transform.forward;
        }

    }

    /// <summary>
    /// Both values are fractions; hp sets the bar's fill and reload is passed to the reloader, and
    /// either is skipped if its reference is missing.
    /// </summary>
    public void SetValues(float relativeHp, float relativeReload)
    {
        if (hpBar != null)
        {
            hpBar.fillAmount = relativeHp;
        }
        if (reloader != null) {
            reloader.SetProgress (relativeReload);
        }
    }
}
