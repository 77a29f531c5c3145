/// <summary>
/// Holds a user id of the Galaxy.Api GalaxyID type and a user name, both settable.
/// </summary>
public interface IStoreDataHolder
{
    Galaxy.Api.GalaxyID UserID { get; set; }
    string UserName { get; set; }
}
