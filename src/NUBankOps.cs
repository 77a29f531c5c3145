/*
 * Lists the player's current bank operations as rows cloned from a template, with totals for
 * credits and deposits underneath. Each UpdateInfo call destroys the old rows and rebuilds them
 * from the bank manager's current operation list. Each row is bound through a
 * BankCurrentOperationItem, which finds the row's child controls by path and fills them from one
 * BankOperation. Rows read their colors and the _bank field from the owning NUBankOps, so SetBank
 * stores _bank before it calls UpdateInfo.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUBankOps : NUBaseComponent
{
    /// <summary>
    /// Holds the operation a row was last filled from; SetContent in the derived row sets it.
    /// </summary>
    public class BankOperationItemBase
    {
        protected BankOperation _bankOperation;
    }

    public class BankCurrentOperationItem : BankOperationItemBase
    {
        private readonly Image _panel;
        private readonly Text _bankName;
        private readonly Text _money;
        private readonly Text _date;      
        private readonly Button _buttonAction;
        private readonly Text _buttonText;

        /// <summary>
        /// The template must contain Info/BankName, Info/Money, Right/Date, Right/btnTake and
        /// Right/btnTake/txt. A missing path makes FindChild return null, and the constructor then
        /// throws.
        /// </summary>
        public BankCurrentOperationItem( GameObject root )
        {
            _panel      = root.GetComponent<Image>();
            _bankName   = root.transform.FindChild( "Info/BankName" ).GetComponent<Text>();
            _money      = root.transform.FindChild( "Info/Money" ).GetComponent<Text>();
            _date       = root.transform.FindChild( "Right/Date" ).GetComponent<Text>();
            _buttonAction = root.transform.FindChild( "Right/btnTake" ).GetComponent<Button>();
            _buttonText   = root.transform.FindChild( "Right/btnTake/txt" ).GetComponent<Text>();
        }

        /// <summary>
        /// Fills one row from op; ops supplies the colors and decides whether the action button is
        /// shown.
        /// </summary>
        public void SetContent( NUBankOps ops, BankOperation op )
        {
            _bankOperation  = op;

            // Credit rows use creditColor, and every other operation type uses depositColor.
            _panel.color    = ( op.Type == EBankOperationType.Credit ) ? ops.creditColor : ops.depositColor;

            _bankName.text  = op.BankName.Localize( ELCategory.Name );
            string text     = "{type} {sum}, income {profit}".Localize();
            string textDate = "{daysLeft}".Localize();

            string sType    = op.TypeToString;
            string sum      = UIHelper.MoneyToString( op.DealMoney, true, false, false );
            // Profit is negated for credits so it reads as a cost. For example, a
            // PreconditionProfit of 50 shows as -50 on a credit and +50 on a deposit.
            float profit    = op.PreconditionProfit * ( op.IsCredit ? -1 : 1 ); 
            // This one color serves both the profit text and the finished-state text: negative for
            // credits, positive otherwise.
            Color c         = op.IsCredit ? UIHelper.clrNegative : UIHelper.clrPositive;
            text = text.Replace( "{type}", sType );
            text = text.Replace( "{sum}", sum );
            text = text.Replace( "{profit}", UIHelper.MoneyToStringWithSign(profit, true).SetColor( c ) );
            _money.text     =text;

            // The template only contains {daysLeft}, so the {finishDate} replacement has an effect
            // only if a translation adds that token.
            if( op.InProgress )
            {
                // Fractional days remain; for example, 2 days and 12 hours left gives 2.5. The
                // value goes negative once the game date passes FinishDate.
                float daysLeft = (float)( op.FinishDate - Game.timeLine.Date ).TotalDays;
                string sFinishDate = UIHelper.DateToString( op.FinishDate );

                textDate = textDate.Replace( "{finishDate}", sFinishDate );
                textDate = textDate.Replace( "{daysLeft}", UIHelper.DaysHoursToString( daysLeft, 1 ) );
            }
            else
            {
                // An operation that is not in progress shows its state text in place of a
                // countdown.
                textDate = op.StateToString.SetColor( c );
            }

            _date.color          = ops.dateColor;

            _date.text = textDate;
            _buttonAction.interactable = false;
            // A fresh event drops any listeners the template carried, so only TryToClose can be
            // attached below, and only when CanClose.
            _buttonAction.onClick = new Button.ButtonClickedEvent();
            _buttonText.text = ( op.Type == EBankOperationType.Credit ) ? "ReturnCredit".Localize() : "CloseDeposit".Localize();
            if( op.CanClose )
            {
                _buttonAction.interactable = true;
                _buttonAction.onClick.AddListener( op.TryToClose );
            }

            // The button is hidden when no bank is set, as when NUBankOpsDialog passes null.
            _buttonAction.gameObject.SetActive( ops._bank != null );
        }
    }
    
    #region Public Data members
    public Text txtCurrentSummary;
    public Text txtBankSummary;
    public Text txtCurrentOpEmptyText;

    public GameObject currentOperationRootGO;
    public GameObject currentOperationEmptyText;
    public GameObject currentOperationItemTemplate;
    public GameObject currentOperationItemParentGO;

    /// <summary>
    /// These are the row tints and the date color, read by BankCurrentOperationItem.SetContent.
    /// </summary>
    public Color creditColor;
    public Color depositColor;
    public Color dateColor;
    #endregion

    #region Private Data members
    /// <summary>
    /// Null hides the Caption child and every row's action button; the listed operations do not
    /// depend on it.
    /// </summary>
    private Bank _bank;
    #endregion

    #region Public methods
    public void SetBank( Bank bank )
    {
        _bank = bank;
        UpdateInfo();
    }

    public void UpdateInfo()
    {
        FillCurrentOperationPanel();
        
        txtCurrentOpEmptyText.text = "No current operations".Localize();

        txtBankSummary.gameObject.SetActive( false );
        // The component's transform needs a direct child named "Caption", or this line throws.
        GameObject o = transform.FindChild( "Caption" ).gameObject;
        o.SetActive( _bank != null );

    }
    #endregion

    #region Help methods
    /// <summary>
    /// Rebuilds every row and then always ends in FillSummaryInfo, even when the list is empty.
    /// </summary>
    private void FillCurrentOperationPanel()
    {
        float sumCreditMoney = 0f;
        float sumDepositMoney = 0f;

        // 1. destory all item object
        Transform parent = currentOperationItemParentGO.transform;
        // Unity defers Object.Destroy to the end of the frame, so childCount and GetChild(i) stay
        // valid for the whole loop.
        int count = parent.childCount;
        for( int i = 0; i < count; i++ )
        {
            Object.Destroy( parent.GetChild( i ).gameObject );
        }

        // 2. fill list operation item
        var opList =  Game.economyManager.bankManager.GetCurrentBankOperationList();

        // 3. empty text
        if( opList.Count == 0 )
        {
            // With no operations the empty text is shown and both totals are reported as zero.
            currentOperationEmptyText.SetActive( true );
            FillSummaryInfo( sumCreditMoney, sumDepositMoney );
            return;
        }
        currentOperationEmptyText.SetActive( false );

        count = opList.Count;
        for( int i = 0; i < count; i++ )
        {
            BankOperation op = opList[i];
            GameObject root = Instantiate( currentOperationItemTemplate );
            // Rows are named by their index, giving "0", "1" and so on.
            root.name = i.ToString( string.Empty );
            root.transform.SetParent( currentOperationItemParentGO.transform );
            // Scale is reset after parenting, because SetParent keeps world scale by default.
            root.transform.localScale = MathHelper.Vec3One;
            root.SetActive( true );

            // 4. calculation
            var item = new BankCurrentOperationItem( root );
            item.SetContent( this, op );
            // DealFinishPayment goes to the credit total for credits; every other operation counts
            // as a deposit.
            if( op.IsCredit )
            {
                sumCreditMoney += op.DealFinishPayment;
            }
            else
            {
                sumDepositMoney += op.DealFinishPayment;
            }
        }

        FillSummaryInfo( sumCreditMoney, sumDepositMoney );
    }

    private void FillSummaryInfo( float creditMoney, float depositMoney )
    {
        string textSum = "Summary: Credit {sumCreditMoney}, Deposit {sumDepositMoney}".Localize();
        // Credit totals use the negative color and deposit totals the positive one, matching the
        // row colors.
        textSum = textSum.Replace("{sumCreditMoney}", UIHelper.MoneyToString(creditMoney, true, false, false).SetColor(UIHelper.clrNegative));
        textSum = textSum.Replace("{sumDepositMoney}", UIHelper.MoneyToString(depositMoney, true, false, false).SetColor(UIHelper.clrPositive));
        txtCurrentSummary.text = textSum;
    }
    #endregion
}
