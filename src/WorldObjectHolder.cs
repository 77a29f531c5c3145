/*
 * Component holding a WorldObjectContext through BaseHolder, with no members of its own.
 */
using UnityEngine;

public class WorldObjectHolder : BaseHolder<WorldObjectContext>
{
}
