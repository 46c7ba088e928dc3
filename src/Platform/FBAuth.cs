using System;
using UnityEngine;

using Core.Utils;
using Facebook.Unity;

namespace Platform
{
    /// <summary>
    /// Facebook sign-in (the option panel's Facebook button) and sharing (the share panel).
    /// </summary>
    public class FBAuth : MonoBehaviour
    {
        /// <summary>
        /// Signs in unless already signed in; done gets whether the player is signed in.
        /// </summary>
        public void AuthRequest(Action<bool> done)
        {
            if (FB.IsLoggedIn)
            {
                done(true);
                return;
            }

            FB.LogIn((bool success) =>
            {
                AppLogger.Debug("FBAuth.AuthRequest. success:{0}", success);
                done(success);
            });
        }

        /// <summary>
        /// Signs in if needed and shares content; done runs only once the post is shared.
        /// </summary>
        public void InitShareWithInfo(string content, Action done)
        {
            AuthRequest((bool signedIn) =>
            {
                if (!signedIn)
                    return;

                FB.ShareLink(content, (bool shared) =>
                {
                    AppLogger.Debug("FBAuth.InitShareWithInfo. shared:{0}", shared);
                    if (shared)
                        done();
                });
            });
        }
    }
}
