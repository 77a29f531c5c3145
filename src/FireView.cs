/*
 * Drives a fire's visuals from its model. Every frame it switches between the small and big flame
 * objects by HP ratio, scales the surface object, and toggles the extinguish effect by comparing
 * current HP with the HP at creation. A fire sound is created on the first Update and given the
 * model's normalized HP. Destroy stops the sound and emitters, removes box colliders, and destroys
 * this object and its parent after two seconds.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class FireView : BaseView<Fire, FireContext>
{
    private bool _isBig;

    public GameObject smallFire;
    public GameObject bigFire;
    public GameObject extinguish;
    public GameObject surface;

    private bool _isExtinguished;
    private float _previousHp;

    private Sound _sound;
    private bool _isSoundLoaded;

    public bool IsBig
    {
        // The setter touches the flame objects only on a change; InitView sets the backing field
        // and the objects directly so that both start in step.
        private set
        {
            if (value != _isBig)
            {
                _isBig = value;

                bigFire.gameObject.SetActive(_isBig);
                smallFire.gameObject.SetActive(!_isBig);
            }
        }
        get { return _isBig; }
    }

    public bool IsExtinguished
    {
        set
        {
            if (value != _isExtinguished)
            {
                _isExtinguished = value;
                extinguish.gameObject.SetActive(_isExtinguished);
            }
        }
    }

    protected override void OnDestroyView()
    {
        if (_sound != null)
        {
            _sound.Stop();
        }

        base.OnDestroyView();
    }

    public void Update()
    {
        if (!_isSoundLoaded)
        {
            _isSoundLoaded = true;
            InitSound();
        }

        // Big when the ratio of current to base HP reaches BigFireHpCoeff.
        IsBig = Model.Hp / Model.BaseHp >= Model.BigFireHpCoeff;

        if (surface != null)
        {
            surface.transform.localScale = IsBig ? Vector3.one : Vector3.one * 0.5f;
        }

        // _previousHp is set only in InitView, so the effect stays on while HP is below its value
        // at creation and turns off only if HP returns to or above it.
        IsExtinguished = _previousHp > Model.Hp;
    }

    public override void InitView(Fire m, FireContext context)
    {
        base.InitView(m, context);

        _isBig = false;

        smallFire.gameObject.SetActive(true);
        bigFire.gameObject.SetActive(false);
        extinguish.gameObject.SetActive(false);

        // The model position goes to the parent, which Destroy later removes along with this
        // object.
        transform.parent.position = m.Position;
        _previousHp = m.Hp;
    }

    private void InitSound()
    {
        var soundsContext = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.eventsSounds;
        if (soundsContext != null && soundsContext.fire != null)
        {
            // The lambda reads Model.NormalizedHp on each call, so the sound can follow the
            // model's HP after creation.
            _sound = new Sound(soundsContext.fire, transform, () => { return Model.NormalizedHp; });
            _sound.Play();
        }
    }

    protected override void OnDestroyUIInternal()
    {
        if (_sound != null)
        {
            _sound.Destroy();
        }

        this.StopEmitters();

        base.OnDestroyUIInternal();
    }

    private void StopEmitters()
    {
        var extinguishEmmiter = extinguish.GetComponent<EllipsoidParticleEmitter>();
        if (extinguishEmmiter != null)
        {
            extinguishEmmiter.emit = false;
        }

        bigFire.gameObject.SetActive(false);
        smallFire.gameObject.SetActive(false);
    }

    public override void Destroy()
    {
        // OnDestroyView runs on every call; the rest runs only once because of _isDestroyed.
        OnDestroyView();

        if (!_isDestroyed)
        {
            _isDestroyed = true;
            OnDestroyUIInternal();

            if (gameObject != null)
            {
                var parentTransform = gameObject.transform.parent;

                DestroyColliders<BoxCollider>();
                Destroy(gameObject, 2.0f);

                if (parentTransform != null)
                {
                    Destroy(parentTransform.gameObject, 2.0f);
                }
            }
        }
    }
}
