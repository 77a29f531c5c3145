/*
 * Shows a fix point as one of three prefabs, chosen by how many fix points share its parent, and
 * tints that prefab's first mesh renderer to match the model's primary state. InitView builds the
 * prefab and a state visitor. Update, only after a successful init, creates the sound once and
 * hands the current state to the visitor whenever the state object changes. The visitor maps
 * under-repair, disabled and enabled states to the three public colors.
 */
using UnityEngine;

public class FixPointView : BaseView<FixPoint, FixPointContext>
{
    private class FixPointStateVisitor : BaseStateVisitor
    {
        #region Fields
        private readonly FixPointView _view;
        private readonly Renderer _renderer;
        #endregion

        #region Constructor
        public FixPointStateVisitor(FixPointView view, GameObject go)
        {
            _view = view;
            // Inactive children are included; only the first mesh renderer found is tinted, and
            // _renderer stays null when there is none.
            var renderers = go.GetComponentsInChildren<MeshRenderer>(true);
            if (renderers != null && renderers.Length > 0)
            {
                _renderer = renderers[0];
            }
        }
        #endregion
        #region Public members
        public override void Visit(UnderRepairState state)
        {
            // Reading material gives this renderer its own material instance, so the tint does not
            // reach other objects sharing the material.
            _renderer.material.color = _view.fixingColor;
        }

        public override void Visit(DisabledState state)
        {
            _renderer.material.color = _view.disableColor;
        }

        public override void Visit(EnabledState state)
        {
            _renderer.material.color = _view.enableColor;
        }
        #endregion
    }

    #region Constants
    public Color enableColor = Color.white;
    public Color fixingColor = Color.green;
    public Color disableColor = Color.gray;
    #endregion

    #region Fields
    public GameObject fixPointType1;
    public GameObject fixPointType2;
    public GameObject fixPointType3;
    private GameObject _fixView;
    #endregion

    #region Local Fields
    private BaseState _fixPointViewState;
    private Transform _cachedTransform;

    private FixPointStateVisitor _fixPointStateVisitor;
    private Sound _sound;
    private bool _isSoundLoaded;
    private bool _isInited;
    #endregion

    public override void InitView(FixPoint fixMmodel, FixPointContext context)
    {
        base.InitView(fixMmodel, context);
        _cachedTransform = transform;
        _isInited = false;

        // A count of 1, 2 or 3 picks fixPointType1, 2 or 3. A count of 0 logs a warning, and any
        // other count matches no case, so both leave _fixView null and init fails.
        int parentChildCount = Singleton<FixManager>.instance.GetCountForParent(Model.ParentId);

        switch (parentChildCount)
        {
            case 0:
                Debug.LogWarning("Fix point view :: unswitchable operation");
                break;
            case 1:
                if (fixPointType1 != null)
                    _fixView = Instantiate(fixPointType1);
                break;
            case 2:
                if (fixPointType2 != null)
                    _fixView = Instantiate(fixPointType2);
                break;
            case 3:
                if (fixPointType3 != null)
                   _fixView= Instantiate(fixPointType3);
                break;
        }

        if (_fixView != null)
        {
            // Parented without keeping its world position, so the zeroed local position puts the
            // instance at this transform.
            _fixView.transform.localPosition = Vector3.zero;
            _fixView.transform.SetParent(transform, false);
            // The parent is turned, not this transform, so the model's direction sets the x axis
            // of the whole fix point.
            transform.parent.right = Model.Direction;

            _fixPointStateVisitor = new FixPointStateVisitor(this, _fixView);

            // Update does nothing until this is set, so a failed init leaves the view inert.
            _isInited = true;
        }
        else
        {
            Debug.LogWarning("Can't create fixPointView!");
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
        if (!_isInited)
        {
            return;
        }

        if (!_isSoundLoaded)
        {
            _isSoundLoaded = true;
            InitSound();
        }

        SetFixState(Model.PrimaryState);
    }

    private void CheckPositionOffset()
    {
        // Moves the view only when it is more than 0.01 units from the model (squared distance
        // above 0.0001).
        if (Vector3.SqrMagnitude((Model.Position - _cachedTransform.position)) > 0.0001f)
        {
            _cachedTransform.position = Model.Position;
        }
    }

    private void SetFixState(BaseState state)
    {
        // Compares references, so the visitor runs only when a different state object arrives, not
        // every frame.
        if (_fixPointViewState == state)
        {
            return;
        }

        _fixPointViewState = state;
        _fixPointViewState.Accept(_fixPointStateVisitor);
    }

    private void InitSound()
    {
        var soundsContext = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.eventsSounds;
        // No sound is created when the component is disabled, the context has no fix point clip,
        // or the game is on the station; playing it on creation further depends on the model's
        // allowPlaySoundOnCreate.
        if (enabled && soundsContext != null && soundsContext.fixPoint != null && !Game.IsStation)
        {
            _sound = new Sound(soundsContext.fixPoint, transform);

			if (Model.allowPlaySoundOnCreate)
			{
				_sound.Play ();
			}
        }
    }
}
