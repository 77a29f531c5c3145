/*
 * Base for item views that place a scene object at its model's position and facing. InitView
 * caches the transform and its parent and snaps to the model once. Update then records the pose
 * each frame and, depending on scene type, re-syncs every frame (station), once (action) or not at
 * all (menu and world map), before calling the UpdateItem hook. UpdateColors gives subclasses a
 * shared health tint.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public abstract class ItemView<TModel, TContext> : BaseView<TModel, TContext>
where TModel : TypedModel<TContext, TModel>
where TContext : BaseContext
{
    protected Transform parentTransform;
    protected Transform cachedTransform;

    /// <summary>
    /// Written at the top of every Update, before any null check, so subclasses can read the last
    /// pose even after the model is gone.
    /// </summary>
    protected Vector3 lastPosition;
    protected Quaternion lastRotation;
    
    /// <summary>
    /// Set after the first sync in an action scene, so later frames leave the transform alone.
    /// </summary>
    private bool _adjusted;

    protected ItemView()
    {
        
    }

    public override void InitView(TModel model, TContext context)
    {
        base.InitView(model, context);

        cachedTransform = transform;
        parentTransform = cachedTransform.parent;

        AdjustPosition();
        AdjustDirection();
    }

	public virtual void Update()
    {
        lastPosition = transform.position;
        lastRotation = transform.rotation;

        if (Model == null || cachedTransform == null)
        {
            return;
        }

        switch (Game.sceneType)
        {
            case ESceneType.MainMenu:
            case ESceneType.WorldMap:
            {
            }
                break;
            case ESceneType.Station:
                {
                    AdjustPosition();
                    AdjustDirection();
                }
                break;
            case ESceneType.Action:
                {
                    if (!_adjusted)
                    {
                        AdjustPosition();
                        AdjustDirection();
                        _adjusted = true;
                    }
                }
                break;
        }

        UpdateItem();
    }

    protected void AdjustPosition()
    {
        // Writes only when the positions differ, which avoids needless transform updates.
        if (Vector3.SqrMagnitude(cachedTransform.position - Model.Position) > 0)
        {
            cachedTransform.position = Model.Position;
        }
    }

    protected void AdjustDirection()
    {
        // Rotates only when the facing differs noticeably; with a unit-length Direction the
        // threshold is about 0.08 degrees.
        if (Vector3.Dot(cachedTransform.right, Model.Direction) < 0.999999f)
        {
            cachedTransform.right = Model.Direction;
        }
    }

    protected virtual void UpdateItem()
    {
    }
    
    /// <summary>
    /// Picks a color from four bands: 0.75 and up, 0.5 to 0.75, 0.25 to 0.5, and below 0.25. For
    /// example, 0.6 takes hp75Color and 0.2 takes hp25Color.
    /// </summary>
    protected void UpdateColors(float percentHp, MeshRenderer[] renderers)
    {
        Color color;
        if (percentHp >= 0.75f)
        {
            color = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.fullHpColor;
        }
        else if (percentHp >= 0.5f)
        {
            color = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.hp75Color;
        }
        else if (percentHp >= 0.25f)
        {
            color = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.hp50Color;
        }
        else
        {
            color = BaseSpecialModifiers<SpecialModifiersTrain, SpecialModifiersTrainContextHolder, SpecialModifiersTrainContext>.Context.hp25Color;
        }

        var childCount = renderers.Length;
        for (int j = 0; j < childCount; j++)
        {
            MeshRenderer random = renderers[j];
            if (random != null)
            {
                // Reading material gives each renderer its own material instance, so tinting one
                // item does not recolor others that share the asset.
                random.material.color = color;
            }
        }
    }
}
