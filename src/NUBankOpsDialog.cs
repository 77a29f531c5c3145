/// <summary>
/// Shows the current bank operations list with no bank set, which hides its caption and row
/// buttons, and refills the list on every Show call.
/// </summary>
public class NUBankOpsDialog : NUDialog<NUBankOpsDialog>
{
    #region protected members

    private NUBankOps _bankOps;

    #endregion

    #region public methods

    public override void Show( bool show = true )
    {
        SetDialogLocalizedCaption( "Current Operations".Localize() );
        _bankOps = transform.FindChild( "Main/NUBankOps" ).GetComponent<NUBankOps>();
        _bankOps.SetBank( null );
        base.Show( show );
    }

    #endregion
}
