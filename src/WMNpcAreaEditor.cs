/*
 * Edit-mode component that registers itself as the static instance on its first Update and lets
 * Factory place small marker capsules under it.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class WMNpcAreaEditor : MonoBehaviour
{
	public class Factory
	{
		/// <summary>
		/// Does nothing but log until Update has set instance. Each capsule has its collider
		/// removed, is scaled to 0.3, and is placed one unit off the given point in both x and z.
		/// </summary>
		public static void CreateNpc(Vector3 pos)
		{
			if (instance == null)
			{
				Debug.Log("WMNpcAreaEditor.instance == null");
				return;
			}
			WMNpcAreaEditor wMNpcAreaEditor = instance;
			GameObject capsule = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			WMNpcAreaEditorView wMNpcAreaEditorView = capsule.AddComponent<WMNpcAreaEditorView>();
			wMNpcAreaEditor.wmEntityEditorViewList.Add(wMNpcAreaEditorView);
			// counter is static and only ever incremented, so names stay unique across calls.
			capsule.name = "WMNpcArea_" + counter++;
			CapsuleCollider capsuleCollider = capsule.GetComponent<CapsuleCollider>();
			if (capsuleCollider != null)
			{
				Object.DestroyImmediate(capsuleCollider);
			}
			capsule.transform.parent = wMNpcAreaEditor.gameObject.transform;
			capsule.transform.localScale = Vector3.one * 0.3f;
			pos.x += 1f;
			pos.z += 1f;
			capsule.transform.position = pos;
		}
	}

	[Tooltip("show regardless of current time")]
	public bool showHint;

	public static WMNpcAreaEditor instance;

	[HideInInspector]
	public float timeScale;

	[HideInInspector]
	public List<WMNpcAreaEditorView> wmEntityEditorViewList = new List<WMNpcAreaEditorView>();

	public static int counter;

	/// <summary>
	/// ExecuteInEditMode makes Update run in the editor, so instance gets set without entering play
	/// mode.
	/// </summary>
	public void Update()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	public int GetNextId()
	{
		int lastId = 0;
		return lastId + 1;
	}

	public void UpdateWMEntityViewList()
	{
	}
}
