/*
 * Models a town jail that holds prisoners; its state is restored from a JailModifier and saved
 * back to one. Update drops prisoners whose term has ended, returns player-owned ones to the
 * town's platform, then tops up NPC prisoners to the configured count at most once per refresh
 * interval. ReleasePrisoner frees a prisoner early through the same path and charges the player
 * its deposit.
 */
using System.Text;
using System.Collections.Generic;

public class Jail
{
    public Jail(WorldMapTown town, JailModifier jailModifier = null)
    {
        ParentTown = town;
        PrisonerList = new List<Prisoner>();
        LastUpdateDate = GameTimeLine.startDate;
        if (jailModifier != null)
        {
            ApplyModifier(jailModifier);
        }
    }

    public List<Prisoner> PrisonerList { get; private set; }

    public WorldMapTown ParentTown { get; private set; }

    public System.DateTime LastUpdateDate { get; private set; }

    public bool IsPersonPresent(int uid)
    {
        return PrisonerList.Find((prisoner) => { return prisoner.PersonId == uid; }) != null;
    }

    private void ApplyModifier(JailModifier modifier)
    {
        foreach (PrisonerModifier prisoner in modifier.PrisonerModifierList)
        {
            PrisonerList.Add(new Prisoner(prisoner));
        }

        LastUpdateDate = modifier.lastUpdateDate;
    }

    public JailModifier GetModifier()
    {
        JailModifier jailModifier = new JailModifier();
        jailModifier.lastUpdateDate = LastUpdateDate;
        jailModifier.PrisonerModifierList = new List<PrisonerModifier>();
        foreach (Prisoner prisoner in PrisonerList)
        {
            jailModifier.PrisonerModifierList.Add(prisoner.GetModifier());
        }

        return jailModifier;
    }

    public void Update()
    {
        if (PrisonerList.Count > 0)
        {
            // Walks backwards so that RemoveAt does not shift prisoners that have not been visited
            // yet.
            for (int index = PrisonerList.Count - 1; index >= 0; --index)
            {
                Prisoner prisoner = PrisonerList[index];
                if (prisoner.IsFinishedTerm)
                {
                    PrisonerList.RemoveAt(index);
                    if (prisoner.GetModifier().isOwnedByPlayer)
                        RemovePlayerOwnedPrisoner(prisoner);
                }

                // Runs for every prisoner, including one just removed.
                prisoner.Person.InvalidateTooltip();
            }
        }
        CheckNpcPrisoners();
    }
    /// <summary>
    /// Does nothing when the person is no longer in the pool; in that case no deposit is charged
    /// either. A view is spawned only outside the world map and when the player is at this town's
    /// node. The deposit is charged only when payMoney is true.
    /// </summary>
    private void RemovePlayerOwnedPrisoner(Prisoner prisoner, bool payMoney = false)
    {
        Person person = Game.personPool.PersonById(prisoner.PersonId);
        if (person == null)
            return;

        person.IsPlayerControlled = true;
        person.IsImprisoned = false;

        if (!Game.IsWorldMap && ParentTown.ParentId == Game.player.CurrentNodeId)
        {
            person.SpawnView();
        }

        person.PutToPlatform( ParentTown.Name, true );

        if (payMoney)
        {
            Game.player.ChangeMoney(-(prisoner.Deposit), EPayment.Fee);
        }

        if (UIManager.IsAlive)
        {
            StringBuilder sb = new StringBuilder("{name} set free from jail in {townName}".Localize(ELCategory.GameLogic));
            sb.Replace("{name}", person.LocalizedName.SetColor(UIHelper.ClrHighlight));
            sb.Replace("{townName}", ParentTown.Name.Localize(ELCategory.Name).SetColor(UIHelper.ClrHighlight));
            UIManager.instance.InfoPanel.AddText(sb.ToString());
            if(Game.IsStation)
                UIManager.instance.CharacterPanel.Rebuild();
        }
    }

    private void CheckNpcPrisoners()
    {
        // LastUpdateDate holds the next refresh date here. When the count exactly equals the
        // target, the method goes on, creates no prisoners and only pushes the date forward.
        if (LastUpdateDate > Game.timeLine.Date || PrisonerList.Count > JailManager.Holder.countNpcPrisonersInJail)
        {
            //npc prisoners are correct
            return;
        }

        LastUpdateDate = Game.timeLine.Date + JailManager.Holder.GetJailUpdateTimeSpan();

        // Example: with a target of 5 and 3 prisoners, 2 NPC prisoners are created at the player's
        // level.
        int needCreate = JailManager.Holder.countNpcPrisonersInJail - PrisonerList.Count;
        for (int index = 0, count = needCreate; index < count; ++index)
        {
            PrisonerList.Add(CreateNpcPrisoner(Game.player.Level));
        }
    }

    /// <summary>
    /// Creates a non-player prisoner with its term and deposit drawn from the jail holder; the
    /// deposit is rounded using the holder's fold value. The prisoner is returned without being
    /// added to the list.
    /// </summary>
    public Prisoner CreateNpcPrisoner(int level)
    {
        PrisonerModifier modifier = new PrisonerModifier();

        //create npc
        Person person = Game.personPool.CreatePrisoner(level);
        JailHolder holder = JailManager.Holder;

        //modifier
        modifier.personId = person.UID;
        modifier.isOwnedByPlayer = false;
        modifier.startJailDate = Game.timeLine.Date;
        modifier.finishJailDate = modifier.startJailDate + holder.GetNpcJailTime();
        modifier.baseDeposit = MathHelper.RoundIntegerPart(holder.GetNpcDeposit(), holder.npcDepositFoldValue);

        //create logic object
        return new Prisoner(modifier);
    }

    public void AddPrisoner(PrisonerModifier prisonerModifier)
    {
        PrisonerList.Add(new Prisoner(prisonerModifier));
    }

    public void ReleasePrisoner(int personId)
    {
        //search
        Prisoner found = PrisonerList.Find((x) => { return x.PersonId == personId; });

        if (found == null)
        {
            return;
        }

        PrisonerList.Remove(found);
        RemovePlayerOwnedPrisoner(found, true);
    }

    /// <summary>
    /// Produces the prisoner ids joined by commas, with no separator after the last one.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0, count = PrisonerList.Count; i < count; ++i)
        {
            var prisoner = PrisonerList[i];

            sb.Append("PrisonerId: " + prisoner.PersonId);

            if( i < count - 1 )
                sb.Append(", ");
        }

        return sb.ToString();
    }
}
