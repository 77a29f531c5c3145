/*
 * Something that takes fire damage as a float amount.
 */
using UnityEngine;

public interface IFlammable
{
	void AcceptFireDamage(float damage);
}
