/*
 * Builds a parameter info panel from a prefab under the UI root, hides its template row on wake,
 * and on start takes the first Text under a "TitleRow" found through its parent as a header, which
 * it hides. Clear hides that header again, destroys every object held in the pool and empties the
 * pool. The panel stays registered for localization from Awake to OnDestroy.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUPanelInfo : NUBaseObject, ILocalized
{
	public GameObject paramTemplate;
	public Text paramName;
	public Text paramValue;
	public Text paramGoodValue;
	public Text paramBadValue;

	private Text _header;
	private readonly List<GameObject> _objectsPool = new List<GameObject>();

	public static NUPanelInfo Create()
	{
		// Returns null when the prefab cannot be loaded, so callers must check the result before
		// use.
		GameObject prefab = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/NUPanelInfo", false);
		if (prefab == null) { return null; }
		GameObject widgetGo = Instantiate(prefab);
		widgetGo.transform.SetParent(UIManager.instance.NURoot, false);
		widgetGo.transform.localScale = Vector3.one;
		NUPanelInfo panel = widgetGo.GetComponent<NUPanelInfo>();
		return panel;
	}

	public void LocalizationChanged()
	{
	}

	[UsedImplicitly]
	private void Awake()
	{
		LocalizationHelper.RegisterLocalized(this);
		// Hides the template row so it is not displayed as a parameter itself.
		paramTemplate.SetActive(false);
	}

	[UsedImplicitly]
	private void OnDestroy()
	{
		LocalizationHelper.UnregisterLocalized(this);
	}

	[UsedImplicitly]
	private void Start()
	{
		if(transform.parent != null)
		{
			Transform titleRow = transform.parent.GetTransformInChildren("TitleRow");
			if (titleRow != null)
			{
				Text[] texts = titleRow.GetComponentsInChildren<Text>(true);
				if (texts.Length > 0)
				{
					_header = texts[0];
					// Hides the header's parent, the row that holds it, rather than only the text.
					_header.transform.parent.gameObject.SetActive(false);
				}
			}
		}
	}

	public void Clear()
	{
		// The header is only known after Start has found it, so Clear before then only empties the
		// pool.
		if (_header != null)
		{
			_header.transform.parent.gameObject.SetActive(false);
		}

        if (_objectsPool.Count > 0)
		{
			for (int i = 0; i < _objectsPool.Count; i++)
			{
				Destroy(_objectsPool[i]);
			}
			_objectsPool.Clear();
		}
	}

	public override void Show(bool showState = true)
	{
	}
}
