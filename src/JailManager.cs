using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class JailManager : ITimeDayUpdateable
{
    private static JailHolder _holder;
    
    public static JailHolder Holder
    {
        get
        {
            return _holder ??
                   (_holder = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefJailHolder.GetComponent<JailHolder>());
        }
    }

    public JailManager ()
    {
        Game.timeLine.RegisterOneDayListener(this);
    }
    
    public List<Jail> JailList { get; private set; }
    
    public static float MoneyToTerm(float money)
    {
        if (MathHelper.IsZero(Holder.moneyToTermRate))
        {
            return Holder.minJailTerm;
        }
        
        float value = money / Holder.moneyToTermRate;
        float result = Mathf.Clamp(value, Holder.minJailTerm, value);
        
        float hour = Game.timeLine.DayHour;
        if (hour < 7f)
        {
            result += 0.3f;
        }
        else if (hour > 19f)
        {
            result -= 0.3f;
        }
        
        return result;
    }
    
    public static float AttitudeToTerm()
    {
        float result = 60f;
        
        float hour = Game.timeLine.DayHour;
        if (hour < 7f)
        {
            result += 0.3f;
        }
        else if (hour > 19f)
        {
            result -= 0.3f;
        }
        
        return result;
    }
    
    public Prisoner FindPrisonerById(int uid)
    {
        foreach (Jail jail in JailList)
        {
            Prisoner result = jail.PrisonerList.Find(x => x.PersonId == uid);
            
            if (result != null)
            {
                return result;
            }
        }
        
        return null;
    }
    
    public bool IsPersonInJail(int uid)
    {
        foreach (Jail jail in JailList)
        {
            if (jail.IsPersonPresent(uid))
            {
                return true;
            }
        }
        
        return false;
    }
    
    public void ImprisonHero(Person person, Organization organization, float termDays)
    {
        if (person != Game.personPool.Hero())
        {
            Debug.LogError("Person is not a hero!");
            return;
        }
        
        NUDimmer.FadeOut(1f,
            () =>
            {
                string lostText = "{heroName} was imprisoned and has spent {days} in jail".Localize().Replace("{heroName}", person.LocalizedName).Replace("{days}", UIHelper.DaysHoursToString(termDays));
                
                UIManager.instance.ChapterBegin.Show(
                    string.Empty,
                    lostText,
                    null,
                    ESoundUI.NegativeAlert,
                    () =>
                    {
                        Game.timeLine.AddDays(termDays);
                        
                        float attitudeShift = OrganizationManager.options.afterJailAttitude.Value - organization.Attitude();
                        QuestAction.AttitudeAction(organization.GetRef(), new PersonRef(person.UID), attitudeShift).Action();
                        Game.timeLine.FirstTimeUpdate();
                        
                        // teleport to latest visited town
                        if (Game.wmNodeManager.LastVisitedTownId != Game.wmNodeManager.CurrentNodeId)
                        {
                            Game.player.Teleport(Game.wmNodeManager.LastVisitedTownId, true);
                        }
                        else
                        {
                            Game.SaveInTown();
                        }

                        UIManager.instance.PanelTop.UpdateEventsPanel(true);
                        UIManager.instance.PanelTop.UpdateTime(true);
                    },
                    null);
            });
    }
    
    public void ImprisonPerson(Person person, float termDays = 60)
    {
        if (JailList.Count == 0)
        {
            return;
        }
        
        Jail jail = JailList[Game.random.Range(0, JailList.Count)];
        
        PrisonerModifier prisonerModifier = new PrisonerModifier();
        
        prisonerModifier.startJailDate = Game.timeLine.Date.Set0h0m0s0ms();
        prisonerModifier.finishJailDate = prisonerModifier.startJailDate.AddDays(termDays).Set0h0m0s0ms();
        prisonerModifier.personId = person.UID;
        prisonerModifier.baseDeposit = Holder.npcDepositBase + Holder.npcDepositSpread * Game.random.Value;
        
        StringBuilder log = new StringBuilder();
        log.AppendLine("{name} imprisoned in jail in {townName}".Localize());
        log.Append("Term is {term} day(s), deposit is {deposit}".Localize());
        log.Replace("{name}", person.Name.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
        log.Replace("{townName}", jail.ParentTown.Name.Localize().SetColor(UIHelper.ClrHighlight));
        log.Replace("{term}", ((int)(prisonerModifier.finishJailDate - prisonerModifier.startJailDate).TotalDays).ToString().SetColor(UIHelper.ClrHighlight));
        log.Replace("{deposit}", UIHelper.MoneyToString(prisonerModifier.baseDeposit).SetColor(UIHelper.ClrHighlight));
        
        UIManager.instance.InfoPanel.AddText(log.ToString(), false);
        
        jail.AddPrisoner(prisonerModifier);

        person.IsPlayerControlled = false;
        person.IsImprisoned = true;

        person.Untrain();
        person.RemovePlace();
        person.RemoveView();

        if (Game.IsStation)
        {
            UIManager.instance.CharacterPanel.Rebuild();
        }
    }
    
    public List<Prisoner> GetPrisonersInTown(int townId = -1, bool onlyPlayerOwned = false)
    {
        List<Prisoner> prisoners = new List<Prisoner>();
        
        if (townId == -1)
        {
            townId = Game.player.CurrentNodeId;
        }
        
        WorldMapTown town = Game.wmNodeManager.GetTown(townId);
        
        if (town == null || town.Jail == null)
        {
            return prisoners;
        }
        
        foreach (Prisoner prisoner in town.Jail.PrisonerList)
        {
            if (onlyPlayerOwned && !prisoner.IsOwnedByPlayer)
            {
                continue;
            }
            
            prisoners.Add(prisoner);
        }
        
        return prisoners;
    }
    
    public void Load(List<WorldMapTown> townList)
    {
        JailList = new List<Jail>();
        
        foreach (WorldMapTown town in townList)
        {
            if (town.Jail != null)
            {
                JailList.Add(town.Jail);
            }
        }
    }
    
    public bool IsJailNullOrEmpty(int townId = -1)
    {
        if (townId == -1)
        {
            townId = Game.player.CurrentNodeId;
        }
        
        foreach (Jail jail in JailList)
        {
            if (jail.ParentTown.ParentId == townId && jail.PrisonerList.Count > 0)
            {
                return false;
            }
        }
        
        return true;
    }
    
    public void ReleasePrisoner(int uid)
    {
        foreach (Jail jail in JailList)
        {
            jail.ReleasePrisoner(uid);
        }
    }
    
    #if CREATOR || DEVELOPMENT_BUILD
    public void DrawDebugInfo(Rect pos)
    {
        pos.x += 100f;
        pos.y += 100f;
        
        const int xOffset = 0;
        const int nameWidth = 200;

        int xBase = (int)pos.x + xOffset;

        UIHelper.AlignmentLeft(nameWidth);
        UIHelper.DrawLine(ref pos, "JAIL MANAGER".SetColor(UIHelper.clrHeader), true); pos.y += UIHelper.doubleLine;
        UIHelper.IsHeader = true;
        
        List<Tuple<Jail, Prisoner>> prisoners = new List<Tuple<Jail, Prisoner>>();
        foreach (Jail jail in JailList)
        {
            foreach (Prisoner prisoner in jail.PrisonerList)
            {
                prisoners.Add(new Tuple<Jail, Prisoner>(jail, prisoner));
            }
        }
        
        UIHelper.AlignmentLeft(nameWidth);
        
        for (int i = 0, count = prisoners.Count; i < count; i++)
        {
            Tuple<Jail, Prisoner> jailPrisonerTuple = prisoners[i];
            Jail jail = jailPrisonerTuple.First;
            Prisoner prisoner = jailPrisonerTuple.Second;
            
            pos.x = xBase;
            
            string jailName = UIHelper.IsHeader ? "TOWN" : jail.ParentTown.Name.SetColor(UIHelper.clrCream);
            UIHelper.AlignmentRight(100);
            UIHelper.DrawLine(ref pos, jailName, true);
            
            string personName = UIHelper.IsHeader ? "PERSON" : prisoner.Person.Name.SetColor(UIHelper.clrCream);
            UIHelper.AlignmentRight(150);
            UIHelper.DrawLine(ref pos, personName, true);
            
            string startTerm = UIHelper.IsHeader ? "START" : UIHelper.DateToString(prisoner.StartJailDate).SetColor(UIHelper.clrCream);
            UIHelper.AlignmentCenter(100);
            UIHelper.DrawLine(ref pos, startTerm, true);
            
            string finishTerm = UIHelper.IsHeader ? "FINISH" : UIHelper.DateToString(prisoner.FinishJailDate).SetColor(UIHelper.clrCream);
            UIHelper.AlignmentCenter(100);
            UIHelper.DrawLine(ref pos, finishTerm, true);
            
            string term = UIHelper.IsHeader ? "TERM" : prisoner.TermToString().SetColor(UIHelper.clrCream);
            UIHelper.AlignmentCenter(100);
            UIHelper.DrawLine(ref pos, term, true);

            string baseDeposit = UIHelper.IsHeader ? "BASE DEPOSIT" : UIHelper.MoneyToString(prisoner.BaseDeposit).SetColor(UIHelper.clrCream);
            UIHelper.AlignmentCenter(120);
            UIHelper.DrawLine(ref pos, baseDeposit, true);
            
            string deposit = UIHelper.IsHeader ? "DEPOSIT" : UIHelper.MoneyToString(prisoner.Deposit).SetColor(UIHelper.clrCream);
            UIHelper.AlignmentCenter(100);
            UIHelper.DrawLine(ref pos, deposit, true);
            
            string allowance = UIHelper.IsHeader ? "UPDATE" : UIHelper.DateToString(jail.LastUpdateDate).SetColor(UIHelper.clrCream);
            UIHelper.AlignmentCenter(100);
            
            UIHelper.DrawLine(ref pos, allowance, true);
            pos.y += UIHelper.doubleLine;

            if (UIHelper.IsHeader)
            {
                UIHelper.IsHeader = false;
                i--;
            }
        }
    }
    #endif
    
    public void OnDayUpdate(int days)
    {
        foreach (Jail jail in JailList)
        {
            jail.Update();
        }
    }
}
