/// <summary>
/// Turns precondition kinds into precondition instances for a character and queues them on an
/// action. Kinds are handled in array order, so the queued order matches the chain. Kinds the
/// switch does not list yield null and are skipped.
/// </summary>
public static class PreconditionFactory
{
    /// <summary>
    /// Returns false only when the chain or the character is null, and then nothing is queued.
    /// Otherwise it returns true, even for an empty chain or one where no kind produced a
    /// precondition.
    /// </summary>
    public static bool InstantiatePreconditionsChain(GOAP.IAction baseAction, EPreconditionKind[] preconditionChain, Character character)
    {
        if (null != preconditionChain && character != null)
        {
            for (int i = 0, count = preconditionChain.Length; i < count ; ++i)
            {
                GOAP.IPrecondition precondition = InstantiatePrecondition(character, preconditionChain[i]);
                if (precondition != null)
                {
                    baseAction.EnqueuePrecondition(precondition);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps one kind to its precondition for the character. E.g. EnemyEnterCarriage gives a new
    /// EnemyEnterCarriagePrecondition, while a kind without a case, such as
    /// AllyOnHoldFixPrecondition, returns null.
    /// </summary>
    public static GOAP.IPrecondition InstantiatePrecondition(Character character, EPreconditionKind kind)
    {
        GOAP.IPrecondition precondition = null;
        switch (kind)
        {
            case EPreconditionKind.EnemyAttackAndMove:
                precondition = GOAP.EnemyAttackAndMovePrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyAttackSupport:
                precondition = GOAP.EnemyAttackSupportPrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly:
                precondition = GOAP.EnemyCheckSkillsFindTargetsAccordinglyPrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyEnterCarriage:
                precondition = GOAP.EnemyEnterCarriagePrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyTurretSupport:
                precondition = GOAP.EnemyTurretSupportPrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyUseShelter:
                precondition = GOAP.EnemyUseShelterPrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyWaitForTheTrain:
                precondition = GOAP.EnemyWaitForTheTrainPrecondition.Instantiate(character);
                break;
            case EPreconditionKind.EnemyWorkInBoostPoint:
                precondition = EnemyWorkInBoostPointPrecondition.Instantiate(character);
                break;
        }
        return precondition;
    }
}
