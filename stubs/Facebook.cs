// Stand-in for the Facebook SDK and service, which are not rebuilt here: a plain replacement with the
// members the game calls. Its data is the JSON file named by FACEBOOK_ACCOUNT: "app_id", the user who
// logs in ("me") and that user's "friends", shaped as the Graph answers them. Without that file every
// login is cancelled. Dialogs answer at once; posts and app requests are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET,
        POST
    }

    public enum OGActionType
    {
        SEND,
        ASKFOR
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        static HideUnityDelegate onHideUnity;
        static int answers;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static string AppId
        {
            get { return Account()?["app_id"] as string; }
        }

        static Dictionary<string, object> Account()
        {
            var path = Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT");
            return File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHide)
        {
            onHideUnity = onHide;
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Console.WriteLine("FB.ActivateApp " + AppId);
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogIn(permissions, callback);
        }

        /// <summary>
        /// Grants what is asked on top of what the session already holds.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // This stub grants every permission asked for, with no dialog, whenever the account
            // file has me. The SDK grants only what the user accepts in its login dialog.
            var result = new Result();
            var me = Account()?["me"] as Dictionary<string, object>;
            if(me == null)
            {
                AccessToken.CurrentAccessToken = null;
                result.Error = "Login cancelled";
            }
            else
            {
                var granted = (AccessToken.CurrentAccessToken?.Permissions ?? new string[0]).Union(permissions).ToList();
                AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)me["id"], Permissions = granted };
            }
            Dialog("login " + string.Join(",", permissions), () => callback?.Invoke(result));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// GET answers "me" and "me/friends" (up to limit) from the account file; POST prints the
        /// story and answers its id.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            // No network request is made in this stub. The callback runs before API returns,
            // fields and every query parameter except limit are ignored, and me/friends comes
            // without paging. The SDK answers asynchronously from the Graph API.
            var path = query.Split('?')[0].Trim('/');
            var account = IsLoggedIn ? Account() : null;
            var limit = Regex.Match(query, @"limit=(\d+)");
            var result = new Result { ResultDictionary = new Dictionary<string, object>() };
            if(account == null)
                result.Error = "Not logged in";
            else if(method == HttpMethod.POST)
            {
                Console.WriteLine("FB.API POST " + path + " " + Json.Serialize(formData));
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId + "_" + ++answers;
            }
            else if(path == "me")
                result.ResultDictionary = (Dictionary<string, object>)account["me"];
            else if(path == "me/friends")
                result.ResultDictionary["data"] = ((List<object>)account["friends"]).Take(limit.Success ? int.Parse(limit.Groups[1].Value) : int.MaxValue).ToList();
            else
                result.Error = "Unknown path " + path;

            callback?.Invoke(result);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            // actionType and objectId reach only the printed text, and data and title are dropped.
            // The SDK sends them with the request.
            AppRequest(message + " [" + actionType + " " + objectId + "]", to, callback);
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            // This stub ignores filters, excludeIds, maxRecipients, data and title.
            AppRequest(message, to, callback);
        }

        /// <summary>
        /// Answers "to" with the recipients it was given.
        /// </summary>
        static void AppRequest(string message, IEnumerable<string> to, FacebookDelegate<IAppRequestResult> callback)
        {
            // Every recipient passed in is reported as sent to, and without to the result lists
            // none. The SDK lets the user choose friends in its dialog.
            var recipients = (to ?? new string[0]).ToList<object>();
            var result = new Result();
            if(IsLoggedIn)
                result.ResultDictionary = new Dictionary<string, object> { ["request"] = (++answers).ToString(), ["to"] = recipients };
            else
                result.Error = "Not logged in";

            Dialog("app request to " + string.Join(",", recipients) + ": " + message, () => callback?.Invoke(result));
        }

        /// <summary>
        /// The game is hidden while a dialog is open.
        /// </summary>
        static void Dialog(string text, Action answer)
        {
            onHideUnity?.Invoke(false);
            Console.WriteLine("FB dialog: " + text);
            answer();
            onHideUnity?.Invoke(true);
        }
    }

    public static class DictionaryExtensions
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            if(dictionary.TryGetValue(key, out object found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
