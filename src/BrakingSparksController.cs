/*
 * Subclass with no added behaviour, so braking sparks can be listed and toggled as their own
 * group.
 */
using UnityEngine;

public class BrakingSparksController : BaseParticleController
{
}
