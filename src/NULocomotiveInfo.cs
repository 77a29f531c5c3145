/*
 * Shows historical information about one carriage: its years of use, creator, description, image,
 * and its name as the caption. Show(Carriage) stores the carriage and then goes through the
 * overridden Show, which refuses to open when no carriage is set or the carriage has no history
 * image. OnClickWiki opens the carriage's wiki address, or a default address when it has none.
 */
using UnityEngine;
using UnityEngine.UI;

public class NULocomotiveInfo : NUDialog<NULocomotiveInfo>
{
    public Text date;

    public Text creatorName;

    public Text description;

    public Image image;

    private Carriage _carriage;

    protected override DialogCustomize Customize()
    {
        return new DialogCustomize("Locomotive".Localize(ELCategory.GameLogic));
    }

    public void Show(Carriage carriage)
    {
        this._carriage = carriage;
        this.Show(true);
    }

    public override void Show(bool show = true)
    {
        if (show && _carriage == null)
        {
            return;
        }

        if (show && _carriage.historyImage == null)
        {
            return;
        }

        var dateStr = _carriage.yearStartUsing.ToString(string.Empty);
        // A range appears only when the end year is later: 1850 and 1870 give "1850 - 1870", while
        // an equal or earlier end year gives just the start year.
        if (_carriage.yearFinishUsing > _carriage.yearStartUsing)
        {
            dateStr += " - " + _carriage.yearFinishUsing;
        }

        this.date.text = dateStr;
        this.creatorName.text = this._carriage.creatorName.Localize(ELCategory.Carriage);
        this.description.text = this._carriage.historicalDescription.Localize(ELCategory.Carriage);
        this.image.sprite = this._carriage.historyImage;

        this.Caption = this._carriage.Name.Localize(ELCategory.Carriage);

        base.Show(show);
    }

    public void OnClickWiki()
    {
        Application.OpenURL(_carriage == null || string.IsNullOrEmpty(_carriage.wikiUri) ? "https://wikipedia.org" : this._carriage.wikiUri);
    }
}
