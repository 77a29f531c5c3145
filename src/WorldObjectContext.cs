/*
 * Serializable settings for a world object: scale range, random rotation and position,
 * bounding-box display, collision, probability, railroad offset and angle.
 */
using UnityEngine;

[System.Serializable]
public class WorldObjectContext : BaseContext
{
    public float scaleRatioMin = 1.0f;

    public float scaleRatioMax = 1.0f;

    public bool randomRotation = false;

    public bool randomPosition = false;

    public bool isShowingIntoBoundBox = false;

    public bool isEnableCollision = false;

    public float probability = 0.0f;

    public float railroadMinOffset = 0.0f;

    public float angle = 0;

    public override void InstantiateMVC(bool unitTest = false)
    {
        // Builds the model through the factory and registers it with WorldObjectManager.
        WorldObject model = WorldObject.Factory.Instance.CreateModel(this);
        Singleton<WorldObjectManager>.instance.Add(model);
    }
}
