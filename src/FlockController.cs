/*
 * Binds Flock model, view and context through BaseController, adding nothing else.
 */
using UnityEngine;

public class FlockController : BaseController<Flock, FlockView, FlockContext>
{
    public FlockController(){
    }
}
