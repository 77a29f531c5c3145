/*
 * Object that accepts an IVisitor along with the hit point where it was reached.
 */
using UnityEngine;

public interface IVisitable
{
    void Accept(IVisitor visitor, Vector3 hitPoint);

}
