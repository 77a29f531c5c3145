/*
 * Steam implementation of the manager interface. It forwards Request, Store and Reset to
 * SteamUserStats and turns Steam's asynchronous results into the three actions given by
 * SetCallbacks. The constructor reads the app id and registers the Steam callbacks, and each
 * handler ignores results whose game id differs from that app id. Handlers skip actions that are
 * null, so SetCallbacks should run before a Request result can arrive.
 */
using System;
using Steamworks;
using UnityEngine;

public class SteamSALManagerImpl : ISALManagerImpl
{
    private ulong _appID;

    /// <summary>
    /// The Callback objects are kept in fields so they stay referenced, and registered, for as long
    /// as this object lives.
    /// </summary>
    private Callback<UserStatsReceived_t> _userStatsReceived;

    private Callback<UserStatsStored_t> _userStatsStored;

    private Callback<UserAchievementStored_t> _userAchievementStored;

    private Action _onStatsReceived;

    private Action _onStatsStored;

    private Action<string, uint, uint> _onAchievementsStored;

    public SteamSALManagerImpl()
    {
        _appID = SteamUtils.GetAppID().m_AppId;
        _userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        _userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        _userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
    }

    public void SetCallbacks(Action onStatsReceived, Action onStatsStored, Action<string, uint, uint> onAchievmentsStored)
    {
        _onStatsReceived = onStatsReceived;
        _onStatsStored = onStatsStored;
        _onAchievementsStored = onAchievmentsStored;
    }

    public bool Store()
    {
        return SteamUserStats.StoreStats();
    }

    public bool Request()
    {
        // This only starts the request; the data arrives later through OnUserStatsReceived.
        return SteamUserStats.RequestCurrentStats();
    }

    public bool Reset(bool includingAchievments = true)
    {
        return SteamUserStats.ResetAllStats(includingAchievments);
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        Debug.Log("OnUserStatsReceived " + pCallback.m_nGameID + " " + _appID);
        // Results that arrive before the Steam manager is initialized are dropped without being
        // forwarded.
        if (!SteamManager.Instance.IsInitialized)
        {
            return;
        }
        if (_appID == pCallback.m_nGameID)
        {
            // Only a k_EResultOK result reaches the received action; any other result is logged as
            // an error, and the caller's action does not run for it.
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("Stats and achievements received!");
                if (_onStatsReceived != null)
                {
                    _onStatsReceived();
                }
            }
            else
            {
                Debug.LogError("Stats request failed, " + pCallback.m_eResult);
            }
        }
    }

    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        if (_appID == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("Stats were stored!");
                if (_onStatsStored != null)
                {
                    _onStatsStored();
                }
            }
            else if (pCallback.m_eResult == EResult.k_EResultInvalidParam)
            {
                Debug.LogError("Stats were not stored - some stats failed the validation");
            }
            else
            {
                Debug.LogError("Stats were not stored - failed, " + pCallback.m_eResult);
            }
        }
    }

    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        Debug.Log("OnUserStatsStored " + pCallback.m_nGameID + " " + _appID + " " + pCallback.m_rgchAchievementName + " " + pCallback.m_nMaxProgress + " " + pCallback.m_nCurProgress);
        if (_appID != pCallback.m_nGameID)
        {
            return;
        }
        // A max progress of 0 marks a full unlock and anything else a progress update. Both are
        // forwarded with the name, current progress and max progress, in that order.
        if (pCallback.m_nMaxProgress == 0)
        {
            Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
        }
        else
        {
            Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
        }
        if (_onAchievementsStored != null)
        {
            _onAchievementsStored(pCallback.m_rgchAchievementName, pCallback.m_nCurProgress, pCallback.m_nMaxProgress);
        }
    }
}
