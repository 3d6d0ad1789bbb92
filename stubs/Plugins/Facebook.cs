// Stand-in for the Facebook SDK's sign-in, Graph request and feed-share calls.
// Login succeeds as the user named by env FB_STUB_USER, granting the permissions asked for, and is
// cancelled when FB_STUB_USER is unset or empty. The friends query ("/{id}/friends...") answers the
// comma-separated ids in env FB_STUB_FRIENDS. FeedShare only prints what would be posted.
// Callbacks run synchronously.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IShareResult : IResult
    {
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }

        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions;
        }
    }

    class Result : ILoginResult, IGraphResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
    }

    public static class FB
    {
        public const string UserEnv = "FB_STUB_USER";
        public const string FriendsEnv = "FB_STUB_FRIENDS";

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// The body is empty here, whereas the SDK's Init sets up the platform connection and
        /// reports completion through optional callbacks before other calls may be made.
        /// </summary>
        public static void Init()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string user = Environment.GetEnvironmentVariable(UserEnv);
            var result = new Result();
            if (string.IsNullOrEmpty(user))
            {
                result.Cancelled = true;
            }
            else
            {
                var granted = permissions == null ? new List<string>() : permissions.ToList();
                AccessToken.CurrentAccessToken = new AccessToken(user, granted);
                result.AccessToken = AccessToken.CurrentAccessToken;
            }
            callback?.Invoke(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription,
            Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
        {
            Console.WriteLine("[FB] feed share: to='{0}' link={1} name='{2}' caption='{3}' description='{4}' picture={5} media='{6}'",
                toId, link, linkName, linkCaption, linkDescription, picture, mediaSource);
            // The callback gets a success result with neither Error nor Cancelled set, whereas the
            // SDK's result follows what the user does in the share dialog.
            callback?.Invoke(new Result());
        }

        // Answers only "/{user id}/friends" queries of the logged-in user; anything else is an error.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            var result = new Result();
            // formData is never read here, whereas the SDK sends it with the request.
            string path = (query ?? "").Split('?')[0].Trim('/');
            string[] parts = path.Split('/');
            if (!IsLoggedIn)
            {
                result.Error = "Not logged in";
            }
            else if (method == HttpMethod.GET && parts.Length == 2 && parts[1] == "friends"
                && (parts[0] == "me" || parts[0] == AccessToken.CurrentAccessToken.UserId))
            {
                var data = new List<object>();
                string friends = Environment.GetEnvironmentVariable(FriendsEnv) ?? "";
                foreach (string id in friends.Split(','))
                {
                    if (id.Trim().Length > 0)
                        data.Add(new Dictionary<string, object> { { "id", id.Trim() } });
                }
                result.ResultDictionary["data"] = data;
            }
            else
            {
                result.Error = "Unsupported query: " + method + " " + query;
            }
            callback?.Invoke(result);
        }
    }
}
