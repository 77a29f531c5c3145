/*
 * Target an action advances toward. Advance takes the distance by ref, so it can change it, and
 * returns a position.
 */
using UnityEngine;

namespace GOAP
{
	public interface ITarget : IPositionProvider
	{
        Vector3 Advance(ref float deltaDist);
        float Distance { get; }
        void Release();
	}
}
