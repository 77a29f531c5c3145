/*
 * Serializable settings for a transport, with defaults for health, mass, speeds, zone distances,
 * stun and gunfight timings. The slot array is exposed through the ISlotableContext interface. A
 * manager for transports is declared alongside it.
 */
using System;
using UnityEngine;

/// <summary>
/// Marked serializable so the public fields can be stored and loaded; the defaults below apply when
/// a value is not supplied.
/// </summary>
[Serializable]
public class TransportContext : BaseContext, ISlotableContext
{
    public int length;
    public int width;
    public float armorDensity;
    public float armorThickness;
    public float durability;
    public bool detourObstacles;
    public SlotContext[] slots;

    public string name = "Undefined";
    public float hp = 200;
    public float mass = 300;
    public float acceptDamageCoeff = 1f;
    public float rotationSpeed = 1.0f;
    public float whistleStunDistance = 30f;

    public float fringhtTime = 5;
    public float acceleration = 0.8f;

    public float separationDistance = 3f;
    public Vector2 randomAlong = new Vector2(-5, 5);

    public float switchDistance = 2f;
    public float maxTrainSpeedToJumpIn = 10f;
    public float closeZoneDistance = 5F;
    public float middleZoneDistance = 12F;
    public float farZoneDistance = 25F;
    public float minTrainSpeedToStrafeBack = 15F;
    public Vector3 backwardsVelocity = new Vector3(-1f, 0, 0.5f);
    public Vector3 position = Vector3.zero;
    public Vector2 speedMultiplier = new Vector2(1.5F, 1.01f);
    public Vector2 speedLimit = new Vector2(2, 20);
    public Vector2 maxSpeedDistance = new Vector2(20, 40);

    public float maxSideSpeed = .1f;

    public float timeInStunSeconds = 3f;
    public Vector2 gunfightTime = new Vector2(2, 10);

    public float maxRunawayDistance = 50f;

    /// <summary>
    /// Reads and writes the same array as the public slots field, so changes through either are
    /// shared.
    /// </summary>
    public SlotContext[] Slots
    {
        get { return slots; }
        set { slots = value; }
    }
}

public class TransportManager : EntityManager<Transport, TransportManager, TransportContext>
{
    public TransportManager()
    {
        // Each new manager calls the typed model's InitId with 0.
        TypedModel<TransportContext, Transport>.InitId(0);
    }
}
