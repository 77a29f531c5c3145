/*
 * Serializable list of PersonRef; copying through the constructor or Clone clones every element
 * and keeps this type.
 */
using System;
using UnityEngine;

#pragma warning disable 693

[Serializable]
public class PersonRefFList : FancyList<PersonRef>
{
    public PersonRefFList() { }
    public PersonRefFList(PersonRefFList other) : base(other) { }
    public new PersonRefFList Clone()
    {
        return new PersonRefFList(this);
    }
}

#pragma warning restore 693
