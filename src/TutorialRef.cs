/*
 * A GuidRef for tutorials, built from a GuidContext's string guid or from a raw string, whose
 * ToString gives the Id.
 */
using System;
using UnityEngine;

[Serializable]
public class TutorialRef : GuidRef<Tutorial>
{
	public TutorialRef(GuidContext holder) : base(holder.strGuid)
	{
	}

	public TutorialRef(string guid) : base(guid)
	{
	}

	public TutorialRef()
	{

	}

	public override string ToString()
	{
		return Id;
	}
}
