/*
 * Item stack: stackability, count and maximum, checking and pushing items, and popping a count
 * that defaults to 1.
 */
using UnityEngine;

public interface IStackable
{
    bool IsStackable { get; }
    int Count { get; }
    int MaxCount { get; }
   
    bool CanPush(IItemable item);
    bool Push(IItemable item);
    
	IItemable Pop(int count = 1);
}
