/*
 * Wraps Google Play Games sign-in, achievements and leaderboards for the game. Start configures
 * and activates the Play Games platform, then begins a sign-in with no caller. SignIn and
 * LoginCallBack share a single stored callback, cbResult, which is invoked once with the outcome
 * and then cleared. UserID and UserName read the authenticated local user, and IncAchievement maps
 * a table index to an achievement id before reporting progress.
 */
using System;

using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

using TBL.Data;

using Core.Utils;

/****************************************************************************************************/
/*
 *
 */
public class GamePlatform : MonoBehaviour
{

    /// <summary>
    /// Holds at most one pending sign-in callback. A later non-null callback replaces an earlier
    /// one before it fires.
    /// </summary>
    protected CbResult cbResult;

    // login result
    public delegate void CbResult(bool isSucces);

    // Use this for initialization
    private void Start()
    {
        try
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();

            PlayGamesPlatform.InitializeInstance(config);

            // NOTE: 개발시 DEBUG 반드시 확인이 필요함
            PlayGamesPlatform.DebugLogEnabled = true;

            // Activate the Google Play Games platform.
            PlayGamesPlatform.Activate();

            // Sign-in at startup has no caller, so its result only sets IsLoaded and logs the
            // user.
            SignIn(null);
        }
        catch (Exception e)
        {
            AppLogger.OnException(e, false);
        }
    }

    public void Ready()
    {
        // Once a sign-in attempt has finished, Ready changes nothing; otherwise it keeps IsLoaded
        // false and sets authType to 1.
        if (IsLoaded)
            return;

        IsLoaded = false;
        authType = 1;
    }

    public bool IsLogin { get { return Social.localUser.authenticated; } }
    public bool IsLoaded { get; set; }

    private int authType;
    public int AuthType { get { return authType; } }

    public void SignIn(CbResult cb = null)
    {
        try
        {
            // Passing null keeps any callback stored earlier, so that callback still gets the
            // result.
            if (cb != null)
                cbResult = cb;

            if (!Social.localUser.authenticated)
            {
                // The result arrives later through LoginCallBack, which invokes and clears
                // cbResult.
                Social.localUser.Authenticate(LoginCallBack);
                return;
            }

            // When already authenticated, the stored callback receives true and is
            // then cleared.
            if (cbResult != null)
                cbResult(true);

            cbResult = null;
        }
        catch (Exception e)
        {
            AppLogger.OnException(e, false);
        }
    }

    public void LoginCallBack(bool result)
    {
        try
        {
            // Set on failure as well, so IsLoaded means an attempt completed, not that login
            // succeeded.
            IsLoaded = true;
            if (result)
                // Continue with Play Games Services
                AppLogger.Debug("Social.localUser. id:{0}, name:{1}", Social.localUser.id, Social.localUser.userName);

            if (cbResult != null)
            {
                cbResult(result);
                cbResult = null;
            }
        }
        catch (Exception e)
        {
            AppLogger.OnException(e, false);
        }
    }

    public string UserID
    {
        get
        {
            // Returns an empty string instead of an id while no user is authenticated.
            if (IsLogin)
                return Social.localUser.id;
            return string.Empty;
        }
    }

    public string UserName
    {
        get
        {
            if (IsLogin)
                return Social.localUser.userName;
            return string.Empty;
        }
    }


    public void IncAchievement(int idx, int score)
    {
        // Indexes missing from the GoogleAchv table are ignored; a known index supplies the
        // achievement GID, and score is passed as the progress value.
        if ( Singleton<Table.Manager>.Inst.Reader.GoogleAchv.ContainsKey(idx) )
        {
            CGoogleAchv desc = Singleton<Table.Manager>.Inst.Reader.GoogleAchv[idx];
            AppLogger.Debug("IncAchievement.1. name:{0}, value:{1}", desc.GID, score);
            PlayGamesPlatform.Instance.ReportProgress(desc.GID, score, (bool ret) =>
            {
                AppLogger.Debug("IncAchievement.2. name:{0}, value:{1}, result:{2}", desc.GID, score, ret);
            });
        }
    }

    public void ShowAchievementUI()
    {
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                // Calling LoginCallBack(true) here also fires and clears any callback still
                // pending from SignIn.
                if (success)
                {
                    // Continue with Play Games Services
                    LoginCallBack(true);

                    Social.ShowAchievementsUI();
                }
            });
        }

        Social.ShowAchievementsUI();
    }

    public void ShowLeaderboardUI()
    {
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    // Continue with Play Games Services
                    LoginCallBack(true);

                    Social.ShowLeaderboardUI();
                }
            });
        }

        PlayGamesPlatform.Instance.ShowLeaderboardUI();
    }
}
