/*
 * Lists the prisoners of the jail in the town where the player currently stands, and lets the
 * player tick some of them and pay their deposits to hire them. Init rebuilds one ViewItem row per
 * prisoner under rootTr from the template. Each row's check box flips its own IsCheck and calls
 * back into UpdateButtonDeposit, which totals the ticked deposits and enables the pay button only
 * when that sum is nonzero and affordable. Paying releases each ticked prisoner, hires the person
 * at the deposit price, then calls Init again so rows and button are rebuilt from the jail's new
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NUJailPanel : NUBaseComponent
{
    public Transform rootTr;

    public GameObject prisonerTemplate;

    public Sprite imgCheckOn;

    public Sprite imgCheckOff;

    public Text txtButtonDeposit;

    public Text txtCaptionEmpty;

    public Color clrCheckBoxOff;

    public Button btnDeposit;

    /// <summary>
    /// Rows built by the last Init that got past both early returns; stays null until then, and
    /// OnClickButtonPayDeposit and UpdateButtonDeposit iterate it directly.
    /// </summary>
    private List<ViewItem> _viewItemList;

    private Jail Jail { get; set; }

    public void Init()
    {
        var town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
        // With no town nothing changes; with a town but no jail, Jail becomes null while the old
        // rows stay in place.
        if (town == null)
        {
            return;
        }

        this.Jail = town.Jail;
        if (Jail == null)
        {
            return;
        }

        // Old rows are destroyed first, so calling Init again after paying does not stack
        // duplicate entries.
        rootTr.DeleteAllChildren();

        var prisoners = Jail.PrisonerList;
        // Passes true when there is at least one prisoner, which hides the empty caption and shows
        // the deposit button; with zero prisoners it is the reverse.
        SetIsJailEmpty(prisoners.Count > 0);

        _viewItemList = new List<ViewItem>();
        foreach (var prisoner in prisoners)
        {
            _viewItemList.Add(new ViewItem(prisoner, this));
        }

        // New rows start unticked, so the button shows a zero deposit and is disabled.
        SetSecurityDeposit(0.0f);
    }

    private void SetIsJailEmpty(bool hasPrisoners)
    {
        this.txtCaptionEmpty.text = "JAIL IS EMPTY".Localize(ELCategory.GameLogic);
        this.txtCaptionEmpty.gameObject.SetActive(!hasPrisoners);
        this.btnDeposit.gameObject.SetActive(hasPrisoners);
    }

    public void OnClickButtonPayDeposit()
    {
        foreach (var viewItem in _viewItemList)
        {
            if (!viewItem.IsCheck)
            {
                continue;
            }

            if (Jail != null)
            {
                Jail.ReleasePrisoner(viewItem.Prisoner.PersonId);
            }

            // The hire price is set to the deposit just before Hire, so the person is hired for
            // exactly the amount shown on the row.
            viewItem.Prisoner.Person.priceForHire = viewItem.Prisoner.Deposit;
            viewItem.Prisoner.Person.Hire();
        }

        // Rebuilding drops all rows together with their ticked state and recomputes the button
        // from zero.
        Init();
    }

    public void UpdateButtonDeposit()
    {
        // For example, ticked rows with deposits 100 and 250 give 350; unticked rows add nothing.
        float depositSumm = 0.0f;
        foreach (var viewItem in _viewItemList)
        {
            if (!viewItem.IsCheck)
            {
                continue;
            }

            depositSumm += viewItem.Prisoner.Deposit;
        }

        SetSecurityDeposit(depositSumm);
    }

    private void SetSecurityDeposit(float money)
    {
        var depositText = new System.Text.StringBuilder("Security deposit: {money}".Localize(ELCategory.GameLogic));
        depositText.Replace("{money}", UIHelper.MoneyToString(money).SetColor(UIHelper.clrNegative));
        this.txtButtonDeposit.text = depositText.ToString();
        // Disabled when nothing is ticked or the player holds less than the sum; e.g. 350 needed
        // with 300 held keeps the button disabled.
        if (MathHelper.IsZero(money) || Game.player.Money < money)
        {
            this.btnDeposit.interactable = false;
        }
        else
        {
            this.btnDeposit.interactable = true;
        }
    }

    /// <summary>
    /// One prisoner row: it instantiates the template under rootTr, fills icon, tooltip and info
    /// text, and reports each tick change to the owning panel.
    /// </summary>
    private class ViewItem
    {
        private readonly NUJailPanel jailPanel;
        private readonly Image imgButton;
        private readonly Button btnCheck;

        public ViewItem(Prisoner prisoner, NUJailPanel jailPanel)
        {
            this.Prisoner = prisoner;
            this.jailPanel = jailPanel;

            var go = Instantiate(jailPanel.prisonerTemplate);
            var goTr = go.transform;
            goTr.SetParent(jailPanel.rootTr, false);
            var person = prisoner.Person;

            var checkPanelTr = goTr.FindChild("checkBoxPanel/imgCheckBox");
            this.imgButton = checkPanelTr.GetComponent<Image>();
            this.btnCheck = goTr.GetComponent<Button>();
            // Replacing onClick with a new event drops any listeners carried over from the
            // template before this row's handler is added.
            this.btnCheck.onClick = new Button.ButtonClickedEvent();
            this.btnCheck.onClick.AddListener(this.OnClickButton);

            // person info
            var btn = goTr.FindChild("panelIcon").GetComponent<Button>();
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(
                () =>
                {
                    UIManager.instance.TeamMateDialog.Show(person);
                });

            var imgIco = goTr.FindChild("panelIcon/imgIcon").GetComponent<Image>();
            imgIco.sprite = person.Icon;

            // tool tip
            var nuToolTip = goTr.FindChild("panelIcon/imgFrame").GetComponent<NUToolTip>();
            nuToolTip.text = person.LocalizedToolTipText;
            nuToolTip.isLocalized = true;

            // name
            var txtInfo = goTr.FindChild("txtInfo").GetComponent<Text>();
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(person.name.Localize(ELCategory.Name));
            sb.AppendLine("The prison term is: " + prisoner.TermToString());
            sb.Append("Deposit is: " + UIHelper.MoneyToString(prisoner.Deposit).SetColor(UIHelper.ClrHighlight));
            txtInfo.text = sb.ToString();
        }

        public bool IsCheck { get; private set; }

        public Prisoner Prisoner { get; private set; }

        private void OnClickButton()
        {
            // Each click flips the state; the sprite and colour change to match, and the panel
            // total is recomputed.
            this.IsCheck = !this.IsCheck;
            if (this.IsCheck)
            {
                this.imgButton.sprite = jailPanel.imgCheckOn;
                this.imgButton.color = UIHelper.clrPositiveDarkBG;
                this.btnCheck.interactable = true;
            }
            else
            {
                this.imgButton.sprite = jailPanel.imgCheckOff;
                this.imgButton.color = jailPanel.clrCheckBoxOff;
            }

            jailPanel.UpdateButtonDeposit();
        }
    }
}
