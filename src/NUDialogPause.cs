/// <summary>
/// Pause dialog created without background, caption, close button or modality, so it brings no
/// dimmer.
/// </summary>
public class NUDialogPause : NUDialog<NUDialogPause>
{
    protected override DialogCustomize Customize() {
        var info = new DialogCustomize(string.Empty);
        info.modal = false;
        info.closeButton = false;
        info.showBG = false;
        return info;
    }
}
