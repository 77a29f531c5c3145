/*
 * Shows a newspaper notice that a carriage has become available in a town. Show plays the
 * newspaper sound, fills the texts and icon from a Data record, and then opens the dialog.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;

public class NUNewspaper : NUDialog<NUNewspaper>
{
	/// <summary>
	/// Data holds the town name and the carriage context to announce.
	/// </summary>
	public class Data
	{
		public string townName;
		public CarriageContext context;
	}

	public Text txtHeader;
	public Text txtDescription;
	public Image imgIcon;

	protected override DialogCustomize Customize()
	{
		var res = new DialogCustomize("Auction".Localize());
		res.showBG = false;
		return res;
	}

	public void Show(Data data)
	{
		Game.soundManager.Play(ESoundUI.Newspaper);
		UpdateData(data);
		Show(true);
	}

	private void UpdateData(Data data)
	{
		// The icon is cleared first, so a missing prefab, child or Image leaves it blank instead
		// of showing the previous carriage.
		imgIcon.sprite = null;

		var scCarriageContext = data.context;

		GameObject carriageObj = Preloader.LoadPrefab(
			scCarriageContext.carriageUpgradeUIUri,
			string.Empty,
			false);

		if(carriageObj != null)
		{
			Transform carriageTransform = carriageObj.transform.FindChild("CarriageIcon");
			if(carriageTransform != null)
			{
				Image image = carriageTransform.GetComponent<Image>();
				if(image != null)
				{
					imgIcon.sprite = image.sprite;
				}
			}
		}

		// The template is localized before the placeholders are replaced, so a translation can
		// move {carriageName} and {cityName}.
		StringBuilder s = new StringBuilder("{carriageName} available in {cityName}".Localize());
		s.Replace("{carriageName}", scCarriageContext.name.Localize(ELCategory.Name));
		s.Replace("{cityName}", data.townName.Localize(ELCategory.Name));
		txtHeader.text = s.ToString();

		txtDescription.text = scCarriageContext.description.Localize(ELCategory.Carriage);
	}
}
