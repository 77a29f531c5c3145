/*
 * Binds BaseController to world object model, view and context types only.
 */
using UnityEngine;


public class WorldObjectController : BaseController<WorldObject, WorldObjectView, WorldObjectContext>
{

}
