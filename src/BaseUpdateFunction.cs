/*
 * Base component for save upgrades: CanBeAppliedFor checks a SimpleSaveData, then Apply changes a
 * SaveGameData.
 */
using Newtonsoft.Json;
using UnityEngine;

public abstract class BaseUpdateFunction : MonoBehaviour
{
    public int version;
    public Message updateMessage;

    public abstract bool CanBeAppliedFor(SimpleSaveData saveData);

    public abstract void Apply(SaveGameData saveData);
}
