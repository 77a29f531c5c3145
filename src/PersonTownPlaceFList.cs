/*
 * Serializable FancyList of PersonTownPlace items whose copy constructor rebuilds the list element
 * by element.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PersonTownPlaceFList : FancyList<PersonTownPlace>
{
	public PersonTownPlaceFList()
	{
	}

	public PersonTownPlaceFList(PersonTownPlaceFList other)
	{
		// A fresh List means the copy never shares its container with other.
		list = new List<PersonTownPlace>();

		foreach (var educVariant in other.list)
		{
			// Each element is rebuilt through PersonTownPlace's copy constructor, not added by
			// reference.
			list.Add (new PersonTownPlace(educVariant));
		}
	}
}
