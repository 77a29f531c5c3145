/*
 * Edit-mode component holding an NPC area context; on destruction it removes itself from the area
 * editor's view list.
 */
using UnityEditor;
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class WMNpcAreaEditorView : MonoBehaviour
{
    public WMNpcAreaContext wmNpcAreaContext;

    public void OnDrawGizmos()
    {
    }

    public void OnDestroy()
    {
        if (WMNpcAreaEditor.instance != null)
            WMNpcAreaEditor.instance.wmEntityEditorViewList.Remove(this);
    }
}
