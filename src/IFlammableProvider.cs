/*
 * Source of fire: its flammability, spawning a Fire of a given FireType at a point, listing the
 * flammable objects for that point, and disposing of a fire.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IFlammableProvider
{
	float Flammability						{ get; }
	Fire SpawnFire							(Vector3 contactPoint, FireType fireType);
	List<IFlammable> GetFlammableObjects	(Vector3 contactPoint);
	void DisposeFire						(Fire fire);
}
