/*
 * Component holding a WorldMapNodeContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

public class WorldMapNodeHolder : BaseHolder<WorldMapNodeContext>
{
}
