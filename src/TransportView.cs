/*
 * Drives the view of a moving transport from its model. Each frame it moves and turns its parent
 * object, updates the animation, spawns dust while running and toggles a shadow object.
 */
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public class TransportView : BaseView<Transport, TransportContext>
{
    private AnimatedTransportView _animatedTransportView;
    private GameObject _shadow;
    private float _spawnDustTime;
    private bool _isInited;

    [UsedImplicitly]
    public void Start()
    {
        Animator[] animators = base.GetComponentsInChildren<Animator>();

        if (animators != null && animators.Length > 0)
        {
            // A random start point in the Idle clip keeps several transports from animating in
            // step.
            animators[0].Play("Idle", 0, Random.Range(0f, 1f));
        }
    }

    public override void InitView(Transport transport, TransportContext context)
    {
        base.InitView(transport, context);
        _animatedTransportView = new AnimatedTransportView(transform, transport);
        Transform shadow = transform.FindChild("shadow");
        _shadow = shadow != null ? shadow.gameObject : null;
        _isInited = true;
    }

    [UsedImplicitly]
    public void Update()
    {
        if (!_isInited)
        {
            // Update can run before InitView; until then there is no model to read.
            return;
        }

        transform.parent.position = Model.Position;

        // LookRotation needs a non-zero direction, so a standing transport keeps its last
        // rotation.
        if (Model.Direction.sqrMagnitude > 0)
        {
            transform.parent.rotation = Quaternion.LookRotation(Model.Direction);
        }

        _animatedTransportView.Update(Time.deltaTime);

        // The countdown keeps falling while the transport is not running. Dust fires as soon as it
        // enters Run, and then once every horseDustFrequency seconds.
        if (_spawnDustTime <= 0 && Model.PrimaryState == BaseState.Factory.Run)
        {
            ParticlePool.instance.Play(
                SpecialModifiersParticle.Context.horseDustUri,
                transform,
                Vector3.zero,
                Quaternion.AngleAxis(180, Vector3.up));

            _spawnDustTime = SpecialModifiersParticle.Context.horseDustFrequency;
        }
        _spawnDustTime -= Time.deltaTime;

        if (_shadow != null)
        {
            // The shadow object appears only when realtime shadows are off.
            _shadow.SetActive(!Options.UseRealtimeShadows);
        }
    }

    protected override void OnDestroyUIInternal()
    {
        if (_animatedTransportView != null)
        {
            _animatedTransportView.Destroy();
        }

        this.DestroyColliders<Collider>();

        // Unity does not allow Destroy in edit mode, so outside play mode the parent is removed
        // with DestroyImmediate.
        if (Application.isPlaying)
        {
            Destroy(gameObject.transform.parent.gameObject);
        }
        else
        {
            DestroyImmediate(gameObject.transform.parent.gameObject);
        }
    }
}
