/*
 * Displays a notes dialog made of a caption, a header and paragraphs that may hold <img> and
 * <center> tags. Show stores its inputs and calls LocalizationChanged, which destroys the shown
 * content and rebuilds it through _processTags. When the texts are not pre-localized, a language
 * dropdown lets the player switch language while reading. Both close paths restore the language
 * saved at Show and call the callback once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Exception = System.Exception;

public class NUNotesDialog : NUDialog<NUNotesDialog>, ILocalized 
{
	public Text headerText;
	public VerticalLayoutGroup content;
	
	public Text textTemplate;
    public GameObject imageTemplate;
	public GameObject centeredTextTemplate;

	public Image banner;

	public Button mainButton;
	public Text mainButtonText;

	public Dropdown languageDropdown;

	/// <summary>
	/// Cleared after its first call, so only one result is reported per Show.
	/// </summary>
	private DialogResultInt CallBackResult { get; set; }

	private string _captionText;
	private string _headerText;
	private List<string> _text;
	private string _buttonText;
	/// <summary>
	/// True means the texts are shown as given; false means they are localized in the Notes
	/// category and the language dropdown is shown.
	/// </summary>
	private bool _localized;
	/// <summary>
	/// Language at Show time, restored by both close paths.
	/// </summary>
	private ELLanguage _saveLanguage;

	public string Header { set { headerText.text = value; } }

	/// <summary>
	/// Dropdown entries follow LanguageOrder, so a dropdown index is also an index into
	/// LanguageOrder.
	/// </summary>
	public void Awake()
	{
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

		for (var i = 0; i < LocalizationHelper.LanguageOrder.Length; i++)
		{
			string languageName = LocalizationHelper.LanguageName(LocalizationHelper.LanguageOrder[i]);
			string languageCode = LocalizationManager.GetLanguageCode(languageName);
			options.Add(new Dropdown.OptionData(languageCode.ToUpper()));
		}		
		
		languageDropdown.options = options;
		LocalizationHelper.RegisterLocalized(this);
	}
	
	public void Show(string caption, string header, List<string> info, string buttonText = null, bool localized = true, DialogResultInt callBackResult = null)
	{
		_captionText = caption;
		_headerText = header;
		_text = info;
		_buttonText = buttonText;
		_localized = localized;

		SetBanner(null);

		LocalizationChanged();

		CallBackResult = callBackResult;
		
		_saveLanguage = Options.Language;
		languageDropdown.value = LocalizationHelper.LanguageOrder.ToList().IndexOf(_saveLanguage);
		languageDropdown.gameObject.SetActive(!_localized);
		if (_localized)
		{
			// The spacer is hidden together with the dropdown.
			transform.FindChild("Main/Row2/FixedSpacer").gameObject.SetActive(false);
		}
		Show(true);
	}
	
	/// <summary>
	/// Passes a callback that does nothing.
	/// </summary>
	public void Show(Message message)
	{
		Show(
			message.caption, message.header, message.text, message.buttonYesText, message.localized,
			((result, value) =>{}));
	}
	
	public void SetBanner(Sprite image)
	{
		banner.sprite = image;
		banner.gameObject.SetActive(image != null);
	}
	
	/// <summary>
	/// Restores the saved language and reports (true, 1).
	/// </summary>
	public void OnMainButtonClicked()
	{
		LocalizationHelper.SetLanguage(_saveLanguage);
		Options.Language = _saveLanguage;
		if (CallBackResult != null)
		{
			CallBackResult.Invoke(true, 1);
			CallBackResult = null;
		}
		Show(false);
	}
	
	/// <summary>
	/// Restores the saved language and reports (false, 0) before the base close.
	/// </summary>
	public override void OnCloseAction()
	{
		LocalizationHelper.SetLanguage(_saveLanguage);
		Options.Language = _saveLanguage;
		if (CallBackResult != null)
		{
			CallBackResult.Invoke(false, 0);
			CallBackResult = null;
		}
		base.OnCloseAction();
	}
	
	/// <summary>
	/// Applies the picked language at once and destroys the opened "Dropdown List" object under the
	/// dropdown.
	/// </summary>
	public void OnLanguageChanged(Int32 itemId)
	{
		var lang = LocalizationHelper.LanguageOrder[itemId];
		LocalizationHelper.SetLanguage(lang);
		Options.Language = lang;
		var list = languageDropdown.transform.FindChild("Dropdown List");
		if (list != null)
		{
			Destroy(list.gameObject);
		}
	}

	public void LocalizationChanged()
	{
		SetDialogLocalizedCaption(_captionText);

		bool hasHeader = !string.IsNullOrEmpty(_headerText);
		// Localized header text is used as is; otherwise it is looked up in the Notes category.
		headerText.text = _localized ? _headerText : _headerText.Localize(ELCategory.Notes);
		headerText.gameObject.SetActive(hasHeader);
		
		// Only active children are destroyed, so inactive children under content are kept.
		var children = new List<Transform>();
		for (var i = 0; i < content.transform.childCount; ++i)
		{
			var child = content.transform.GetChild(i);
			if (child.gameObject.activeInHierarchy)
				children.Add(child);
		}
		children.ForEach(t => Destroy(t.gameObject));

		foreach (string localizedText in _text)
		{
			var text = _localized ? localizedText : localizedText.Localize(ELCategory.Notes);
			_processTags(text);
		}

		mainButtonText.text = _buttonText.Localize(ELCategory.UGUI);
	}

	/// <summary>
	/// Splits at the first "&lt;img" into the text before it, the tag up to the next '&gt;', and
	/// the rest. The text before is handled recursively, then the image is added, then the rest.
	/// For example, "A&lt;img src='x'/&gt;B" gives text A, the image, then text B.
	/// &lt;center&gt;…&lt;/center&gt; is split the same way, and a string without tags becomes one
	/// text item.
	/// </summary>
	void _processTags(string ls)
	{
		if (string.IsNullOrEmpty(ls))
			return;

		//img tag processing
		int idxBeginImg = ls.IndexOf("<img");
		if (idxBeginImg >= 0)
		{
			string prev = ls.Substring(0, idxBeginImg);
			string tail = ls.Substring(idxBeginImg);
			// The tag ends at the first '>', so an attribute value cannot contain '>'.
			int idxEndImg = tail.IndexOf(">");
			if (idxEndImg >= 0)
			{
				var go = _parseImgTag(tail.Substring(0, idxEndImg + 1));
				string next = tail.Substring(idxEndImg + 1);

				_processTags(prev);
				if (go != null)
				{
					go.transform.SetParent(content.transform, false);
					go.gameObject.SetActive(true); //instanciated images are not activated automatically in this UI
				}
				_processTags(next);
				return;
			}
		}

		//center processing
		idxBeginImg = ls.IndexOf("<center>");
		if (idxBeginImg >= 0)
		{
			var prev = ls.Substring(0, idxBeginImg);
			var tail = ls.Substring(idxBeginImg);
			var idxEndImg = tail.IndexOf("</center>");
			if (idxEndImg >= 0)
			{
				// 9 is the length of "</center>", so the slice includes the closing tag.
				var go = _parseCenterTag(tail.Substring(0, idxEndImg + 9));
				var next = tail.Substring(idxEndImg + 9);

				_processTags(prev);
				go.transform.SetParent(content.transform, false);
				go.gameObject.SetActive(true);
				_processTags(next);
				return;
			}
		}

		var item = Instantiate(textTemplate);
		item.text = ls;
		item.transform.SetParent(content.transform, false);
		item.gameObject.SetActive(true);
	}

	/// <summary>
	/// Reads the tag as XML with no resolver and creates an image from the template on the img
	/// element. src loads a Sprite from Resources, link makes the button open the URL, and width
	/// and height size the LayoutElement. Parsing stops at the first end element; on an exception
	/// the message is logged and whatever was built so far is returned.
	/// </summary>
	GameObject _parseImgTag(string xmlText)
	{
		StringReader sr = new StringReader(xmlText);
		XmlTextReader reader = new XmlTextReader(sr);
		reader.XmlResolver = null;
		GameObject resObj = null;
		Image image = null;
		bool needBreak = false;
		try
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "img")
						{
							resObj = Instantiate(imageTemplate);
							image = resObj.GetComponentInChildren<Image>();
						}

						while (reader.MoveToNextAttribute())
						{
							if (resObj == null) continue;

							switch (reader.Name)
							{
								case "src":
									string path = reader.Value.Refine();
									var sprite = Resources.Load(path, typeof (Sprite)) as Sprite;
									if (sprite != null)
									{
										image.sprite = sprite;
									}
									break;

								case "link":
									string link = reader.Value.Refine();
									Button btn = image.GetComponentInChildren<Button>();
									btn.onClick = new Button.ButtonClickedEvent();
									btn.onClick.AddListener(() =>
									{
										Application.OpenURL(link);
									});

									break;
								// For example, width="50%" with content 400 wide and a 200x100
								// sprite gives a ratio of 0.5, so width 200 and height 100. The
								// ratio uses the sprite, so src must come before width or height;
								// otherwise the ratio is 1.
								case "width":
								case "height":
									string val = reader.Value;
									bool percent = val.EndsWith("%");
									if (percent)
									{
										val = val.TrimEnd('%');
									}
									var percentVal = float.Parse(val);
									LayoutElement element = image.GetComponentInChildren<LayoutElement>();
									var parentWidth = (content.transform as RectTransform).rect.width;
									float ratio = image.sprite != null
										? image.sprite.texture.height / (float)image.sprite.texture.width
										: 1;
									if (reader.Name == "width")
									{
										float width = percent ? parentWidth*percentVal/100 : percentVal;
										element.preferredWidth = width;
										element.preferredHeight = width*ratio;
									}
									else if (reader.Name == "height")
									{
										float height = percent ? parentWidth*ratio*percentVal/100 : percentVal;
										element.preferredHeight = height;
									}

									break;
							}
						}

						break;
					case XmlNodeType.Text:
						//nothing
						break;
					case XmlNodeType.EndElement:
						needBreak = true;
						break;
				}
				if (needBreak)
					break;
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
		}
		reader.Close();
		return resObj;
	}

	/// <summary>
	/// Creates a centered text item on the center element, sets its text from the text node, and
	/// stops at the first end element; errors are logged and the partial result is returned.
	/// </summary>
	GameObject _parseCenterTag(string xmlText)
	{
		StringReader sr = new StringReader(xmlText);
		XmlTextReader reader = new XmlTextReader(sr);
		reader.XmlResolver = null;
		GameObject resObj = null;
		Text text = null;
		bool needBreak = false;
		try
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "center")
						{
							resObj = Instantiate(centeredTextTemplate);
							text = resObj.GetComponentInChildren<Text>();
						}
						break;
					case XmlNodeType.Text:
						text.text = reader.Value.Refine();
						break;
					case XmlNodeType.EndElement:
						needBreak = true;
						break;
				}
				if (needBreak)
					break;
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
		}
		reader.Close();
		return resObj;
	}

	[UsedImplicitlyAttribute]
	void OnDestroy()
	{
		LocalizationHelper.UnregisterLocalized(this);
	}
}
