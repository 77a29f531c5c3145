/*
 * Component holding a WorldMapTownContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

public class WorldMapTownHolder : BaseHolder<WorldMapTownContext>
{
}
