/*
 * Shortens smoke particle life when something is above the train.
 */
using UnityEngine;

public class TrainSmokeController : MonoBehaviour
{
  private bool Enabled { get; set; }

  private Transform _cachedTransform;
  private ParticleEmitter _emitter;

  private void Start()
  {
    _cachedTransform = transform;

    Transform smokeEffect = transform.GetTransformInChildren("SmokeEmitter");
    if (smokeEffect != null)
    {
      _emitter = smokeEffect.GetComponent<ParticleEmitter>();
    }
  }

  private void Update()
  {
    if (_emitter != null)
    {
      // A hit within 10 units straight up, such as a tunnel roof, sets particle energy to 0.2
      // instead of 1, so the smoke fades sooner.
      Enabled = Physics.Raycast(_cachedTransform.position, _cachedTransform.up, 10f);

      _emitter.minEnergy = _emitter.maxEnergy = Enabled ? 0.2f : 1f;
    }
  }
}
