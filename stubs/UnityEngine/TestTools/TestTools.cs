// Stand-in for the Unity engine: the UnityEngine.TestTools namespace, which the edit-mode tests import and use nothing from.
namespace UnityEngine.TestTools
{
    static class NamespaceMarker { }
}
