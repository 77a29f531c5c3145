/*
 * Exposes the MiniGameData an object holds.
 */
using UnityEngine;

public interface IMiniGameDataHoldable
{
	MiniGameData MiniGameData { get; }
}
