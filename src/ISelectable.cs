/*
 * Object that applies itself to a selection visitor, given input options such as a hit position.
 */
using UnityEngine;

public interface ISelectable
{
    void Set(ISelectionVisitor selectionVisitor, InputOptions inputOptions);
}
