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
    /// Returns this same instance, not a copy, so changes through the result affect the original.
    /// </summary>
    public new PersonFList Clone()
    {
        return this;
    }
}

#pragma warning restore 693
