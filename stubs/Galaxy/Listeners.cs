// Stand-in for the GOG Galaxy API listeners (Galaxy.Api auth, operational state and persona data listeners); global ones register themselves.
namespace Galaxy.Api
{
    public abstract class IAuthListener
    {
        public enum FailureReason
        {
            Undefined,
            GalaxyServiceNotAvailable
        }

        public abstract void OnAuthSuccess();

        public abstract void OnAuthFailure(FailureReason reason);

        public abstract void OnAuthLost();
    }

    public abstract class GlobalAuthListener : IAuthListener
    {
        protected GlobalAuthListener()
        {
            GalaxyInstance.AuthListeners.Add(this);
        }
    }

    /// <summary>Nothing signs in, so the operational state never changes and this is never called.</summary>
    public abstract class GlobalOperationalStateChangeListener
    {
        public abstract void OnOperationalStateChanged(uint operationalState);
    }

    /// <summary>No persona is ever signed in, so this is never called.</summary>
    public abstract class GlobalPersonaDataChangedListener
    {
        public abstract void OnPersonaDataChanged(GalaxyID userID, uint personaStateChange);
    }
}
