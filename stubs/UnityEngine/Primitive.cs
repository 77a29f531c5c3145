// Stands in for the Unity engine: GameObject.CreatePrimitive (an object with the collider of its shape).
namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cube = 3 }

    public sealed partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }
    }
}
