// Stand-in for the GOG Galaxy API user and friends interfaces (Galaxy.Api.IUser, IFriends): never signed in.
namespace Galaxy.Api
{
    public class IUser
    {
        /// <summary>No Galaxy client to reach: the auth listeners hear a failure on the next ProcessData.</summary>
        public void SignIn()
        {
            GalaxyInstance.Post(() =>
            {
                foreach (var listener in GalaxyInstance.AuthListeners.ToArray())
                {
                    listener.OnAuthFailure(IAuthListener.FailureReason.GalaxyServiceNotAvailable);
                }
            });
        }

        public bool IsLoggedOn()
        {
            return false;
        }

        public GalaxyID GetGalaxyID()
        {
            return new GalaxyID(0);
        }
    }

    public class IFriends
    {
        public string GetPersonaName()
        {
            return string.Empty;
        }
    }
}
