/*
 * Serializable FancyList of PersonRandomTownLocation items, with a copy constructor and Clone.
 */
using System;

[Serializable]
public class PersonRandomTownLocationFList : FancyList<PersonRandomTownLocation>
{
	public PersonRandomTownLocationFList()
	{}
	
	public PersonRandomTownLocationFList(PersonRandomTownLocationFList other)
		: base(other)
	{
		
	}
	
	/// <summary>
	/// Clone passes this to the copy constructor, so copying is whatever FancyList's constructor
	/// does.
	/// </summary>
	public PersonRandomTownLocationFList Clone()
	{
		return new PersonRandomTownLocationFList(this);
	}
}
