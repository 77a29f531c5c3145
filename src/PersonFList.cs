using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 693

[Serializable]
public class PersonFList : FancyList<Person>
{
    public PersonFList() { }
    public PersonFList(List<Person> other) : base(other) { }
    public PersonFList(PersonFList other) : base(other) { }
    /// <summary>
    /// Returns a new list with each person cloned, so changes through the result leave the original as it was.
    /// </summary>
    public new PersonFList Clone()
    {
        return new PersonFList(this);
    }
}

#pragma warning restore 693
