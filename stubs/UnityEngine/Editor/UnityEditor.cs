// Stand-in for the Unity editor: the UnityEditor namespace, which editor-side files import and use nothing from.
namespace UnityEditor
{
    static class NamespaceMarker { }
}
