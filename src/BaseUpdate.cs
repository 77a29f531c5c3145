/// <summary>
/// Applies only when its version is newer than the save's stored version.
/// </summary>
public abstract class BaseUpdate : BaseUpdateFunction
{
    protected BaseUpdate()
    {
    }

    public override bool CanBeAppliedFor(SimpleSaveData saveData)
    {
        return version > saveData.saveDataVersion;
    }
}
