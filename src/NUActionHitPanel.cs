/*
 * A hit-chance label that follows the mouse cursor. Create builds it under the UI root, Set fills
 * in the percentage and shows it at the cursor, and Update keeps it at a fixed offset from the
 * pointer while it is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUActionHitPanel : MonoBehaviour
{
    public Text hitValue;
    public Vector3 mouseOffset = new Vector3(32, -20, 0);

    static string PrefabPath = "Database/System/DialogSystem/NUActionHitPanel";

    public static NUActionHitPanel Create()
    {
        GameObject prefab = Preloader.LoadGameObject(PrefabPath);
        if (prefab != null)
        {
            GameObject go = Instantiate(prefab);
            // The parent keeps the world position (true), which is then overwritten with zero.
            go.transform.SetParent(UIManager.instance.NURoot, true);
            go.transform.localScale = Vector3.one;
            go.transform.position = Vector3.zero;

            return go.transform.GetComponent<NUActionHitPanel>();
        }

        return null;
    }

    public void Set(float hitChance)
    {
        hitValue.text = UIHelper.PercentToString(hitChance, true);
        // It is moved to the cursor before being shown, so it never appears for a frame at an old
        // spot.
        gameObject.transform.position = Input.mousePosition + mouseOffset;
        Show(true);
    }

    private void Update()
    {
        if (gameObject.activeSelf)
        {
            // The offset of (32, -20) puts the label to the right of and below the pointer in
            // screen space.
            gameObject.transform.position = Input.mousePosition + mouseOffset;
        }
    }

    public void Show(bool state)
    {
        gameObject.SetActive(state);
    }
}
