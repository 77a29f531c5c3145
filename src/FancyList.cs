/*
 * Serializable generic list wrapper that stores its items in a public List<T> and forwards most
 * operations to it. It implements ICollection<T> and IEnumerable. Both copy constructors call
 * Clone on every source element, so the new list holds copies rather than shared items. Subclasses
 * hide Clone with their own typed version. Random returns an item picked through Game.random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 693

[Serializable]
public class FancyList<T> : IEnumerable, ICollection<T> where T : ICloneable
{
    public List<T> list;

    public FancyList()
    {
        list = new List<T>();
    }

    /// <summary>
    /// Deep copy: each element is cast back to T after its own Clone, so every source element must
    /// be non-null.
    /// </summary>
    public FancyList(FancyList<T> other)
    {
        list = new List<T>(other.Count);
        for (int i = 0, cnt = other.list.Count; i < cnt; i++)
        {
            list.Add((T)other.list[i].Clone());
        }
    }

    /// <summary>
    /// Same element-by-element cloning as the other copy constructor, but it accepts any sequence,
    /// e.g. a plain List&lt;T&gt;.
    /// </summary>
    public FancyList(IEnumerable<T> other)
    {
        list = new List<T>();
        foreach (T t in other)
        {
            list.Add((T)t.Clone());
        }
    }

    #region ICollection

    /// <summary>
    /// Delegates to the public Remove and reports true whether or not the item was present.
    /// </summary>
    bool ICollection<T>.Remove(T item)
    {
        Remove(item);
        return true;
    }
    #endregion

    #region IEnumerable

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion

    #region My code

    #region list methods

    public T this[int idx]
    {
        get { return list[idx]; }
        set { list[idx] = value; }
    }
    /// <summary>
    /// Returns a base-typed copy; the subclasses declare their own Clone with new, so a call
    /// through a FancyList&lt;T&gt; reference still reaches this one.
    /// </summary>
    public FancyList<T> Clone()
    {
        return new FancyList<T>(this);
    }
    public void Add(T t)
    {
        list.Add(t);
    }
    /// <summary>
    /// Adds the given items as they are, without the cloning done by the copy constructors.
    /// </summary>
    public void AddRange(IEnumerable<T> other)
    {
        list.AddRange(other);
    }
    /// <summary>
    /// List<T>
    /// </summary>
    /// <param name="array"></param>
    /// <param name="arrayIndex"></param>
    public void CopyTo(T[] array, int arrayIndex)
    {
        list.CopyTo(array, arrayIndex);
    }
    public void Remove(T t)
    {
        list.Remove(t);
    }
    public int Count
    {
        get { return list.Count; }
    }
    #endregion

    public bool IsReadOnly
    {
        get; 
        protected set;
    }

    public bool Contains(T t)
    {
        return list.Contains(t);
    }

    public void Clear()
    {
        list.Clear();
    }
    public IEnumerator<T> GetEnumerator()
    {
        return list.GetEnumerator();
    }

    /// <summary>
    /// Выдает случайный элемент из контейнера. В случае несрабатывания выдает дефолтное значение
    /// </summary>
    public T Random()
    {
        // An empty list returns default(T), which is null for reference element types, and never
        // calls the random generator.
        if (Count == 0)
        {
            return default(T);
        }
        int i = Game.random.Range(0, Count);
        return this[i];
    }
    #endregion
}
#pragma warning restore 693
