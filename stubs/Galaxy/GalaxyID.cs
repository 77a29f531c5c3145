// Stand-in for the GOG Galaxy API user id (Galaxy.Api.GalaxyID).
namespace Galaxy.Api
{
    public class GalaxyID
    {
        private readonly ulong _value;

        public GalaxyID(ulong value)
        {
            _value = value;
        }

        public ulong ToUint64()
        {
            return _value;
        }
    }
}
