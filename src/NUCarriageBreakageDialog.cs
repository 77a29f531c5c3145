/*
 * Shows the carriage breakages as rows cloned from a template under rootGo. Show with a list
 * refreshes the localized labels, plays the breakage sound, clears the old rows and adds one row
 * per entry before showing the dialog. The dialog registers for localization changes in Customize
 * and unregisters in OnDestroy, with LocalizationChanged resetting the caption and labels.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUCarriageBreakageDialog : NUDialog<NUCarriageBreakageDialog>, ILocalized
{
    #region public data memebers

    [Header( "Templates")]
    public GameObject carriageItemGo;
    [Header( "Roots" )]
    public GameObject rootGo;
    [Header( "Common" )]
    public Text txtLabel;
    public Text txtBtnContinue;

    #endregion

    #region protected methods

    protected override DialogCustomize Customize()
    {
        LocalizationHelper.RegisterLocalized( this );
        return new DialogCustomize( "Breakage".Localize() );
    }

    #endregion

    #region public methods

    public void Show( List<CarriageBreakageManager.BreakageUIInfo> breakageList )
    {
        LocalizationChanged();
        Game.soundManager.PlayUISound( ESoundUI.CarriageBreakage );
        // A null list is replaced by one placeholder entry with fixed texts and no icon.
        if( breakageList == null )
        {
            breakageList = new List< CarriageBreakageManager.BreakageUIInfo >();
            for( int i = 0; i < 1; i++ )
            {
                CarriageBreakageManager.BreakageUIInfo bi = new CarriageBreakageManager.BreakageUIInfo();
                bi.caption = "caption";
                bi.carriageName = "carriageName";
                bi.description = "desc";
                breakageList.Add( bi );
            }
        }

        // Old rows are removed so repeated calls do not pile up entries.
        rootGo.transform.DeleteAllChildren(0);
        
        for( int i = 0, c = breakageList.Count; i < c; i++ )
        {
            AddItem( breakageList[ i ] );
        }
        base.Show(true);
    }

    public override void Show( bool isShow = true )
    {
        base.Show( isShow );
    }

    #endregion

    #region events

    public void LocalizationChanged()
    {
        Caption     = "Breakage".Localize();
        txtLabel.text = "There are carriage(s) breaking:".Localize(ELCategory.Carriage);
        txtBtnContinue.text = "Continue".Localize(ELCategory.Carriage);
    }

    #endregion

    #region help methods

    private void AddItem( CarriageBreakageManager.BreakageUIInfo breakage )
    {
        GameObject itemGO           = Instantiate( carriageItemGo );
        Transform tr                = itemGO.transform;
        // Passing false keeps the template's local layout instead of its world position.
        tr.SetParent( rootGo.transform, false );

        // The item template must contain these four named children, or the lookups throw.
        Text txtName                = tr.FindChild( "txtName" ).GetComponent<Text>();
        Image imgIcon               = tr.FindChild( "imgIcon" ).GetComponent<Image>();
        Text txtCaption             = tr.FindChild( "txtCaption" ).GetComponent<Text>();
        Text txtDesc                = tr.FindChild( "txtDescription" ).GetComponent<Text>();

        // Texts are localized in the Carriage category; the icon is used as given.
        txtName.text                = breakage.carriageName.Localize(ELCategory.Carriage);
        imgIcon.sprite              = breakage.carriageIcon;
        txtCaption.text             = breakage.caption.Localize(ELCategory.Carriage);
        txtDesc.text                = breakage.description.Localize(ELCategory.Carriage);
    }

    public void OnClickButtonContinue()
    {
        // Continue only hides the dialog; no result is reported.
        Show( false );
    }

    [UsedImplicitly]
    private void OnDestroy() {
        LocalizationHelper.UnregisterLocalized( this );
    }

    #endregion
}
