/*
 * Startup component that survives scene loads. Awake sets up crash reporting and the English
 * language, and checks DLC flags against files in StreamingAssets. It then initialises the Galaxy
 * SDK, creates its listeners and requests sign-in, and finally loads the next scene in build
 * order. Every Galaxy step catches and logs its own exceptions, so the game continues without
 * Galaxy if any step fails. Update pumps Galaxy and OnDestroy shuts it down, but only if
 * initialisation succeeded. AuthListener writes the signed-in name and ID back through
 * IStoreDataHolder.
 */
#region

using System;
using System.IO;
using Galaxy.Api;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.CrashLog;
using UnityEngine.SceneManagement;


#endregion

public class GoGManager : MonoBehaviour, IStoreDataHolder
{
    private const string CrashReporterID = "YOUR_CRASH_REPORTER_ID";

    private const string ClientID = "YOUR_CLIENT_ID";
    private const string ClientSecret = "YOUR_CLIENT_SECRET";
    /// <summary>
    /// These are file names under StreamingAssets that CheckDLC searches for gogNumber; the first
    /// sets enableTE and the second sets enableDLC1.
    /// </summary>
    private const string GoGFileName = "gogdlcv01";
    private const string GoGDLC1FileName = "gogdlcne";
    public string gogNumber;

    private AuthListener _authListener;
    private OperationalStateChangeListener _stateChangeListener;
    private PersonaDataChangedListener _presonalDataChangeListener;

    /// <summary>
    /// This is set only after GalaxyInstance.Init returns without throwing. It gates listener
    /// setup, sign-in, Update pumping and Shutdown, so none of these touch Galaxy after a failed
    /// init.
    /// </summary>
    private bool _isGoGInited;

    /// <summary>
    /// These stay at their defaults until AuthListener.OnAuthSuccess assigns them after a
    /// successful sign-in.
    /// </summary>
    public GalaxyID UserID { get; set; }
    public string UserName { get; set; }

    [UsedImplicitly]
    private void Awake()
    {
        // Keeps this object alive when the next scene is loaded at the end of Awake, so Update
        // keeps pumping Galaxy and OnDestroy runs only when the object itself goes away.
        DontDestroyOnLoad(transform.gameObject);

        CrashReporting.Init(CrashReporterID, Svn.Revision, string.Empty);
        LocalizationManager.CurrentLanguage = "English";

        SpecialModifiers.Context.enableTE = CheckDLC(gogNumber, GoGFileName);
        // This must follow the enableTE line because it reads that flag. DLC1 is on if its own
        // file lists the serial or if TE is enabled.
        SpecialModifiers.Context.enableDLC1 = CheckDLC(gogNumber, GoGDLC1FileName) || SpecialModifiers.Context.enableTE;

        try
        {
            Debug.Log("Initing GoG...");
            GalaxyInstance.Init(ClientID, ClientSecret);
            _isGoGInited = true;
        }
        catch (Exception ex)
        {
            var innerE = ex.InnerException == null ? string.Empty : ex.InnerException.Message;
            UnityEngine.Debug.LogErrorFormat("Failed to initialize Galaxy, error={0}\nInnerE: {1}\n", ex.Message, innerE);
        }

        if (_isGoGInited)
        {
            Debug.Log("Registering listeners GoG...");
            // The listeners are created before SignIn is requested so their handlers are in place
            // when its result arrives. A failure here is logged, and sign-in is still attempted.
            try
            {
                _authListener = new AuthListener(this);
                _stateChangeListener = new OperationalStateChangeListener();
                _presonalDataChangeListener = new PersonaDataChangedListener();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("Failed to register linsteners for Galaxy, error={0}", ex.Message);
            }

            try
            {
                Debug.Log("Signing in GoG...");
                GalaxyInstance.User().SignIn();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("Failed to sing in to Galaxy, error={0}", ex.Message);
            }
        }

        // This runs whether or not Galaxy came up, so the game always moves on to the next
        // build-index scene.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    private void Update()
    {
        // Pumps Galaxy once per frame; the listener callbacks are delivered from this call.
        if (_isGoGInited)
            GalaxyInstance.ProcessData();
    }

    private void OnDestroy()
    {
        if (_isGoGInited)
            GalaxyInstance.Shutdown();
    }


    /// <summary>
    /// Returns true only when the file exists, is non-empty and contains serial as a substring. For
    /// example, content "A123B" with serial "123" gives true. A missing file or empty content gives
    /// false.
    /// </summary>
    private static bool CheckDLC(string serial, string filename)
    {
        var dlcPath = Path.Combine(Application.streamingAssetsPath, filename);
        if (File.Exists(dlcPath))
        {
            string content = File.ReadAllText(dlcPath);
            if (!string.IsNullOrEmpty(content))
                return content.Contains(serial);
        }

        return false;
    }

    #region Nested type: AuthListener

    /// <summary>
    /// Handles sign-in results. On success it copies the persona name and Galaxy ID into the
    /// IStoreDataHolder passed in, which here is the owning GoGManager.
    /// </summary>
    private class AuthListener : GlobalAuthListener
    {
        private readonly IStoreDataHolder _dataHolder;

        public AuthListener(IStoreDataHolder dataHolder)
        {
            _dataHolder = dataHolder;
        }

        public override void OnAuthSuccess()
        {
            try
            {
                string name = GalaxyInstance.Friends().GetPersonaName();
                _dataHolder.UserName = name;
                string username = name;

                // The isOnOffline name is kept as it stands: the value is true when IsLoggedOn
                // reports true, which selects the plain message; false selects the offline-mode
                // message.
                bool isOnOffline = GalaxyInstance.User().IsLoggedOn();
                if (isOnOffline)
                    UnityEngine.Debug.LogFormat("Successfully signed in as {0}", username);
                else
                    UnityEngine.Debug.LogFormat("Successfully signed in as {0}, but in the offline mode", username);

                // UserID is assigned after UserName, so if an earlier call throws, the name may be
                // set while the ID is not; the exception is only logged.
                _dataHolder.UserID = GalaxyInstance.User().GetGalaxyID();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("Error occurred during OnAuthSuccess execution, error={0}", ex.Message);
            }
        }

        public override void OnAuthFailure(IAuthListener.FailureReason reason)
        {
            UnityEngine.Debug.LogErrorFormat("Failed to sign in: reason {0}", reason);
        }

        public override void OnAuthLost()
        {
            Debug.LogError("Authorization lost");
        }
    }

    #endregion

    #region Nested type: OperationalStateChangeListener

    private class OperationalStateChangeListener : GlobalOperationalStateChangeListener
    {
        /// <summary>
        /// These are bit masks tested against operationalState. For example, a state of 3 reports
        /// both signed in and logged on, and a state of 1 reports signed in but not logged on.
        /// </summary>
        private const uint SignedInFlag = 1u;
        private const uint LoggedOnFlag = 2u;

        public override void OnOperationalStateChanged(uint operationalState)
        {
            UnityEngine.Debug.LogFormat(
                "Received notification for the event of a change of the operational state, operationalState={0}",
                operationalState);
            var isSignedIn = (operationalState & SignedInFlag) != 0;
            var isLoggedOn = (operationalState & LoggedOnFlag) != 0;

            if (isSignedIn)
                Debug.Log("User is signed in");
            else
                Debug.Log("User is not signed in");

            if (isLoggedOn)
                Debug.Log("User is logged on");
            else
                Debug.Log("User is not logged on");
        }
    }

    #endregion

    #region Nested type: PersonaDataChangedListener

    private class PersonaDataChangedListener : GlobalPersonaDataChangedListener
    {
        /// <summary>
        /// Only logs the change; no state is updated.
        /// </summary>
        public override void OnPersonaDataChanged(GalaxyID userID, uint personaStateChange)
        {
            UnityEngine.Debug.LogFormat(
                "Received notification for the event of changing persona data: userID={0}, personaStateChange={1}",
                userID.ToUint64(), personaStateChange);
        }
    }

    #endregion
}
