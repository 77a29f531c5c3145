/// <summary>
/// Object that PrepareToSave gets ready for saving.
/// </summary>
public interface ISavable
{
    void PrepareToSave();
}
