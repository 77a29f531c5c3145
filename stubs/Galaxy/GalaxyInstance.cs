// Stand-in for the GOG Galaxy API entry point (Galaxy.Api.GalaxyInstance): no Galaxy client runs, so sign-in always fails.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        private static bool _initialized;
        private static readonly IUser _user = new IUser();
        private static readonly IFriends _friends = new IFriends();
        private static readonly Queue<Action> _pending = new Queue<Action>();

        internal static readonly List<GlobalAuthListener> AuthListeners = new List<GlobalAuthListener>();

        public static void Init(string clientID, string clientSecret)
        {
            // Init ignores clientID and clientSecret and only sets the flag; the real Galaxy API
            // needs them to initialize.
            _initialized = true;
        }

        public static IUser User()
        {
            CheckInitialized();
            return _user;
        }

        public static IFriends Friends()
        {
            CheckInitialized();
            return _friends;
        }

        /// <summary>Delivers the events queued since the last call to the registered listeners.</summary>
        public static void ProcessData()
        {
            CheckInitialized();
            while (_pending.Count > 0)
            {
                _pending.Dequeue()();
            }
        }

        public static void Shutdown()
        {
            _initialized = false;
            _pending.Clear();
            AuthListeners.Clear();
        }

        internal static void Post(Action action)
        {
            _pending.Enqueue(action);
        }

        private static void CheckInitialized()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("Galaxy is not initialized");
            }
        }
    }
}
