/*
 * Internal interface for platform-specific work. It fetches player stats through a native
 * API-client pointer, with results and a CommonStatusCodes value returned through a callback. It
 * also sets popup gravity and builds the platform configuration and the token client.
 */
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Video;
using UnityEngine;

namespace GooglePlayGames.Native
{
    internal interface IClientImpl
    {
        void GetPlayerStats(IntPtr apiClientPtr, 
                            Action<CommonStatusCodes, 
                            PlayerStats>
                            callback);

        void SetGravityForPopups(IntPtr apiClient, Gravity gravity);

        PlatformConfiguration CreatePlatformConfiguration(PlayGamesClientConfiguration clientConfig);
        TokenClient CreateTokenClient(bool reset);
    }
}
