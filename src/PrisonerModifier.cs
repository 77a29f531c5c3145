/*
 * Save form of one prisoner: owner flag, person id, base deposit and jail term dates.
 */
using System;

public class PrisonerModifier
{
    public bool isOwnedByPlayer;
    public int personId;
    public float baseDeposit;

    public DateTime startJailDate;
    public DateTime finishJailDate;

    public PrisonerModifier()
    {
    }

}
