// Plain stand-in for the Facebook SDK for Unity (Facebook.Unity), the sign-in service: a login with
// read permissions is accepted at once, an app request is written to the log and reported sent,
// and the Graph API's "me" answers an id for the logged-in player.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IAppRequestResult : IResult { }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IAppRequestResult, IGraphResult
    {
        public string Error { get; set; }

        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
    }

    public static class FB
    {
        static string userId;

        public static bool IsLoggedIn => userId != null;

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("FB login: " + string.Join(", ", permissions));
            userId = Guid.NewGuid().ToString("N");
            callback(new Result());
        }

        public static void LogOut() => userId = null;

        public static void AppRequest(string message, string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            var result = new Result { Error = IsLoggedIn ? null : "not logged in" };
            if (IsLoggedIn)
            {
                Debug.Log("FB app request: " + message);
                result.ResultDictionary["request"] = Guid.NewGuid().ToString("N");
            }
            callback?.Invoke(result);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result { Error = IsLoggedIn && query == "me" ? null : "not logged in or unknown query" };
            if (result.Error == null)
                result.ResultDictionary["id"] = userId;
            callback(result);
        }
    }
}
