using UnityEngine.UI;

/// <summary>
/// Puts a caption, localized in its category, into a UI text.
/// </summary>
public class SystemLocalizeConverter
{
    private readonly ELCategory _category;
    private readonly Text _text;

    public SystemLocalizeConverter(ELCategory category, Text text)
    {
        _category = category;
        _text = text;
    }

    public void SetCaption(string caption)
    {
        _text.text = caption.Localize(_category);
    }
}
