/*
 * Serializable FancyList of PersonTownLocation items, with a copy constructor and Clone.
 */
using System;

[Serializable]
public class PersonTownLocationFList : FancyList<PersonTownLocation>
{
	public PersonTownLocationFList()
	{}
	
	public PersonTownLocationFList(PersonTownLocationFList other)
		: base(other)
	{
		
	}
	
	/// <summary>
	/// Clone passes this to the copy constructor, so copying is whatever FancyList's constructor
	/// does.
	/// </summary>
	public PersonTownLocationFList Clone()
	{
		return new PersonTownLocationFList(this);
	}
}
