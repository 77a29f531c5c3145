// Stands in for the Unity engine: ScriptableObject (a data object that lives outside any GameObject).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
