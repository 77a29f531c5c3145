/*
 * Pools hint panels under one parent transform. GetPanel reuses a retained panel or instantiates
 * the hint panel prefab, and Retain deactivates a panel and keeps it for reuse. Init must run
 * first, since it creates the pool and sets the parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class NUHintManager
{
    public const string HintPanelPrefabPath = "Database/System/DialogSystem/NewGUI/NUHintPanel";
    private Transform _parent;
    private Stack<NUHintPanel> _hintPanels;

    public void Init(Transform parent)
    {
        _hintPanels = new Stack<NUHintPanel>();
        _parent = parent;
    }

    /// <summary>
    /// Walks up from the given transform to the ancestor directly under the manager's parent and
    /// returns that ancestor's sibling index. For example, an element nested anywhere inside the
    /// parent's fourth child gives 3. If the parent is not an ancestor, the index of the topmost
    /// transform is returned.
    /// </summary>
    public int GetRootIndex(Transform currenTransform)
    {
        int index = 0;
        Transform current = currenTransform;
        Transform parent = null;
        do
        {
            parent = current;
            current = current.parent;
        } while (current != null && current != _parent);
        
        if(parent)
            index = parent.GetSiblingIndex();

        return index;
    }

    public NUHintPanel GetPanel()
    {
        NUHintPanel panel = null;
        if (_hintPanels.Count > 0)
            panel = _hintPanels.Pop();

        // A pooled entry that compares null is replaced with a new instance. If the prefab fails
        // to load, null is returned.
        if (panel == null)
        {
            GameObject prefab = Preloader.LoadGameObject(HintPanelPrefabPath);
            if (prefab != null)
            {
                GameObject inst = Object.Instantiate(prefab);
                panel = inst.GetComponent<NUHintPanel>();
                panel.transform.SetParent(_parent, false);
            }
        }

        if (panel != null)
            panel.gameObject.SetActive(true);

        return panel;
    }

    public void Retain(NUHintPanel panel)
    {
        _hintPanels.Push(panel);
        panel.gameObject.SetActive(false);
    }
}
