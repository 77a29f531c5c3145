/*
 * Subclass with no added behaviour, so emergency sparks can be listed and toggled as their own
 * group.
 */
using UnityEngine;

public class EmergencySparksController : BaseParticleController
{
}
