/*
 * Serializable chest definition that adds a view prefab and starting HP to the container context,
 * with a copy constructor.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

[Serializable]
public class ChestContext : ContainerContext
{
	public PrefabRef view = null;

	public float hp = 0;

	public ChestContext() : base()
	{}

	public ChestContext(ChestContext other) : base()
	{
		name = other.name;
		itemUID = other.itemUID;
		icon = other.icon;
		mass = other.mass;
		view = other.view;
		hp = other.hp;
		// viewUri is built from the copied view's path, so other.view must not be null.
		viewUri = new string [] { view.path};
	}
}
