/// <summary>
/// Entity manager for flocks with nothing beyond its base; FlockContext.InstantiateMVC adds each
/// new flock here.
/// </summary>
public class FlockManager : EntityManager<Flock, FlockManager, FlockContext>
{
    
    public FlockManager()
    {
    }
}
