/*
 * Serializable building record whose copy constructor builds a new PersonRef from the source's
 * person.
 */
using System;

[Serializable]
public class BuildingData
{
	public string id;
	public PersonRef person;

	public BuildingData()
	{
		person = new PersonRef();
	}

	public BuildingData(BuildingData reference)
	{
		id = reference.id;
		person = new PersonRef(reference.person);
	}
}
