// Stand-in for the Facebook SDK (Facebook.Unity): signs in a local user with the permissions asked for; reaches no network.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IAppInviteResult : IResult { }

    class Result : ILoginResult, IAppInviteResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; } = "{}";
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions.ToList();
        }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        /// The local user that signs in (a returning player of the game server stand-in's world);
        /// the example host (its second argument, its facebook command) or a test may sign in as another.
        public static string LocalUserId { get; set; } = "100001";
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // Initialization finishes at once and the callback runs before Init returns.
            // onHideUnity and authResponse are ignored, whereas the SDK calls onHideUnity when its
            // overlay hides or shows the game.
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }

        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var result = new Result();
            if (!IsInitialized) result.Error = "FB.Init has not been called";
            else
            {
                IEnumerable<string> had = AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.Permissions : new string[0];
                // Login finishes without a dialog, grants every permission asked for and never
                // sets Cancelled, unlike the SDK, where the user can cancel or decline.
                AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), LocalUserId, DateTime.UtcNow.AddDays(60),
                    had.Concat(permissions ?? new string[0]).Distinct());
                result.AccessToken = AccessToken.CurrentAccessToken;
            }
            callback?.Invoke(result);
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        public static class Mobile
        {
            /// Sends the invitation: the local user's dialog completes, unless no one is signed in.
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                var result = new Result();
                if (!IsLoggedIn) result.Error = "Not logged in";
                callback?.Invoke(result);
            }
        }
    }
}
