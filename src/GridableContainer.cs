/*
 * Gives containers grid placement without health or damage: a grid id, a cell position and
 * transform helpers.
 */
using System;
using Assets.Scripts.Model.Item.Interface;
using UnityEngine;
using Object = System.Object;

/// <summary>
/// Base class for container in grid
/// </summary>
public abstract class GridableContainer<TContainerContext, TContainer> : Container<TContainerContext, TContainer>,
    IGridableItem
    where TContainerContext : ContainerContext
    where TContainer : Container<TContainerContext, TContainer>
{
    protected GridableContainer() {}

    public int GridId { get; set; }
    public bool HasView { get; protected set; }

    public void InitTransform(Vector3 position, Vector3 direction)
    {
        Position = position;
        Direction = direction;
    }

    public CellPositionContext CellPosition { get; set; }

    public void AdjustPosition(Vector3 offset)
    {
        SetPosition(Position + offset);
    }

    /// <summary>
    /// Rotates the position about parentPos and turns the direction by the same rotation; with
    /// parentPos at the origin, (1,0,0) turned 90 degrees about Y lands on (0,0,-1).
    /// </summary>
    public void AdjustRotation(Vector3 parentPos, Quaternion rotation)
    {
        var vec = Position - parentPos;
        SetPosition(rotation * vec + parentPos);
        SetDirection(rotation * Direction);
    }
}
