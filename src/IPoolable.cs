/*
 * Callbacks for pooled objects, OnGet and OnRetain, each taking no arguments.
 */
using UnityEngine;

public interface IPoolable
{
    void OnGet();
    void OnRetain();
}
