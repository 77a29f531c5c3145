/*
 * Empty component that can only be added alongside a ParticleSystem.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleMover : MonoBehaviour
{
}
