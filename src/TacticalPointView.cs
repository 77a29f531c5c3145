/*
 * Unity view for a tactical point model. InitView places the parent transform from the model and
 * groups all points under one shared root. It also loads an optional per-type extension, hides the
 * damage effects, may create an HP bar, and sets up the HP-change pop-ups. Update then copies the
 * model's position and direction, tints the mesh renderers by HP fraction, turns on damage effects
 * as HP drops, feeds the HP bar and calls the extension. OnHpChanged, subscribed in InitView and
 * removed in OnDestroyView, drives the pop-ups and the death effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class TacticalPointView : BaseView<TacticalPoint, TacticalPointContext>
{
    private const string RootName = "_TacticalPointsRoot";
    private const int DefaultPopUpHpFontSize = 80;
    private const float CriticalPopUpHpFontSizeMultiplier = 1.5f;
    public GameObject halfHpGameObject;
    public GameObject quarterHpGameObject;
    public GameObject deathHpGameObject;

    public Vector3 hpBarOffset;
    public float ReloadProgress { get; set; }
    /// <summary>
    /// Write-only and passed on to the extension, so selection has no effect on a point without
    /// one.
    /// </summary>
    public bool Selected
    {
        set
        {
            if (_viewExtension != null)
            {
                _viewExtension.SetSelection(value);
            }
        }
    }

    /// <summary>
    /// Defaults to false. It only matters until InitView reaches the HP bar step, which runs after
    /// the extension's initialization, so an extension can set it there.
    /// </summary>
    public bool ShowHpBar
    {
        get { return _showHpBar; }
        set { _showHpBar = value; }
    }
    
    public GameObject[] wallsGameObjects;
    private GameObject _instantiatedDeathHpGameObject;
    private Transform _transform;
    private TacticalPointBaseViewExtension _viewExtension;
    private List<Renderer> _rendererList;
    private HpChangePopUpView _popUpHpChange;
    private bool _showHpBar = false;
    public TacticalPointBaseViewExtension ViewExtension { get { return _viewExtension; } }

    /// <summary>
    /// Static, so every tactical point shares the single root object created by the first InitView.
    /// </summary>
    private static GameObject _root;
    
    private TacticalPointHpBar _hpBar;

    public override void InitView(TacticalPoint model, TacticalPointContext context)
    {
        base.InitView(model, context);
        model.OnHpChanged += OnHpChanged;
        // The model's position and direction drive the parent transform rather than this one;
        // Update keeps them in sync the same way.
        transform.parent.position = model.Position;
        transform.parent.forward = model.Direction;
        _rendererList = new List<Renderer>();
        // Passing true includes inactive children, so renderers under disabled objects are tinted
        // too; only MeshRenderers are collected.
        var renderers = GetComponentsInChildren<MeshRenderer>(true);
        _rendererList.AddRange(renderers);
        _transform = transform;

        if (_root == null)
        {
            _root = new GameObject(RootName);
        }
        
        // Reparents this view's parent, not this object, under the shared root.
        _transform.parent.parent = _root.transform;

        if (context.ExtensionContext != null)
        {
            var viewExtension = context.ExtensionContext.LoadView();
            if (viewExtension != null)
            {
                _viewExtension = viewExtension;
                // The extension's setup runs here, before InitPrefabs and before the HP bar check,
                // so anything it changes on the view is seen by those steps.
                _viewExtension.InnerInitViewWithTacticalPointView(this);
            }
        }

        InitPrefabs();
        ReloadProgress = 0;
        
        // The bar is built only when the point starts alive with ShowHpBar true; no later code
        // creates it.
        if (model.Hp > 0 && _showHpBar)
        {
            _hpBar = TacticalPointHpBar.Create(transform);
            _hpBar.offsetPosition = hpBarOffset;
        }
        
        var popUpHpOffset = new Vector3(0f, 1f, 0f);
        var hpPopUpDuration = SpecialModifiersCharacter.Context.poppedUpDamageDuration;
        // Three pop-up styles follow: damage, healing and critical damage. They differ in color,
        // and critical damage also uses a font size of 120.
        var prefabDpsProperties = new BaloonViewProperties
        {
            fontSize = DefaultPopUpHpFontSize,
            offset = popUpHpOffset,
            fontColor = SpecialModifiersGUI.Context.defaultStructureDecreaseHPColor,
            outlineColor = Color.white,
            duration = hpPopUpDuration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        var preafbInDps = new BaloonViewProperties
        {
            fontSize = DefaultPopUpHpFontSize,
            offset = popUpHpOffset,
            fontColor = SpecialModifiersGUI.Context.defaultIncreaseHPColor,
            outlineColor = Color.white,
            duration = hpPopUpDuration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };

        var preafbCriticalDps = new BaloonViewProperties
        {
            fontSize = 120,
            offset = popUpHpOffset,
            fontColor = SpecialModifiersGUI.Context.defaultStructureCriticalDecreaseHPColor,
            outlineColor = Color.white,
            duration = hpPopUpDuration,
            popUpSpeed = 0.25f,
            drawBackground = false,
            drawShadow = false,
            drawOutline = true
        };
        
        // Seeded with the starting HP and the context's hpDifferenceToPopUp setting, and given the
        // three styles above.
        _popUpHpChange = new HpChangePopUpView(
            model.Hp,
            SpecialModifiersCharacter.Context.hpDifferenceToPopUp,
            prefabDpsProperties,
            preafbInDps,
            preafbCriticalDps);

        // A kinematic, gravity-free Rigidbody lets the point take part in physics contacts without
        // physics moving it.
        var rigidBody = gameObject.AddComponent<Rigidbody>();
        rigidBody.useGravity = false;
        rigidBody.isKinematic = true;
    }

    protected override void OnDestroyUIInternal()
    {
        // Cleans up objects this view created outside its own hierarchy before the base teardown
        // runs.
        if (_instantiatedDeathHpGameObject != null)
        {
            Destroy(_instantiatedDeathHpGameObject);
        }

        if (_popUpHpChange != null)
        {
            _popUpHpChange.Destroy();
        }

        if (_hpBar != null)
        {
            Destroy(_hpBar.gameObject);
        }
        
        base.OnDestroyUIInternal();
    }

    protected override void OnDestroyView()
    {
        // The walls array must be assigned, even if empty, because its Length is read without a
        // check; null entries are skipped.
        int count = wallsGameObjects.Length;
        for (int i = 0; i < count; i++)
        {
            if (wallsGameObjects[i] != null)
            {
                wallsGameObjects[i].SetActive(false);
            }
        }
        
        if (_viewExtension != null)
        {
            _viewExtension.OnDestroy(this);
        }

        // Unsubscribes so the model no longer calls into a destroyed view.
        if (Model != null)
        {
            Model.OnHpChanged -= OnHpChanged;
        }
        
        base.OnDestroyView();
    }

    private void OnHpChanged(float newHp, bool isCriticalDamage)
    {
        // Pop-ups appear only when the global showDamageNumbers option is on; the death effect
        // below does not depend on it.
        if (_popUpHpChange != null && Game.showDamageNumbers)
        {
            _popUpHpChange.OnHpChanged(newHp, transform, isCriticalDamage);
        }

        // Any HP change to zero or below spawns the death effect at the point's position, rotated
        // so that its forward axis faces world up.
        if (newHp <= 0)
        {
            if (deathHpGameObject != null)
            {
                _instantiatedDeathHpGameObject = Instantiate(deathHpGameObject, transform.position,
                    Quaternion.LookRotation(Vector3.up));
            }
        }
    }

    protected void Update()
    {
        if (Model != null)
        {
            if (_popUpHpChange != null)
            {
                _popUpHpChange.Update(Time.deltaTime);
            }

            transform.parent.position = Model.Position;
            transform.parent.forward = Model.Direction;

            // HP as a fraction of base HP; for example, Hp 30 of BaseHp 120 gives 0.25. The float
            // cast keeps the division fractional.
            float percentHp = Model.Hp / (float) Model.BaseHp;

            UpdateColors(percentHp);
            UpdateEffects(percentHp);

            if (_hpBar != null)
            {
                _hpBar.SetValues(Model.RelativeHp, ReloadProgress);
            }

            if (_viewExtension != null)
            {
                _viewExtension.UpdateView(this);
            }
        }
    }

    private void UpdateColors(float percentHp)
    {
        for (int i = 0; i < _rendererList.Count; i++)
        {
            Renderer renderer = _rendererList[i];

            if (renderer == null)
            {
                continue;
            }

            // For example, 0.6 gets hp75Color and exactly 0.25 gets hp50Color, while anything
            // below 0.25 gets hp25Color. Using .material gives each renderer its own material
            // instance.
            if (percentHp >= 0.75f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.fullHpColor;
            }
            else if (percentHp >= 0.5f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.hp75Color;
            }
            else if (percentHp >= 0.25f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.hp50Color;
            }
            else if (percentHp <= 0.25f)
            {
                renderer.material.color = SpecialModifiersTrain.Context.hp25Color;
            }
        }
    }

    private void UpdateEffects(float percentHp)
    {
        // Effects only switch on here. Once HP falls below 0.5 or 0.25 the effect stays active
        // even if HP later rises.
        if (halfHpGameObject != null && !halfHpGameObject.activeSelf && percentHp < 0.5f)
        {
            halfHpGameObject.SetActive(true);
        }

        if (quarterHpGameObject != null && !quarterHpGameObject.activeSelf && percentHp < 0.25f)
        {
            quarterHpGameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Called from InitView so both damage effects start hidden, whatever their state in the
    /// prefab.
    /// </summary>
    private void InitPrefabs()
    {
        if (halfHpGameObject != null)
        {
            halfHpGameObject.SetActive(false);
        }

        if (quarterHpGameObject != null)
        {
            quarterHpGameObject.SetActive(false);
        }
    }
}
