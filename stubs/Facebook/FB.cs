// Stand-in for the Facebook SDK 5 (FB, FBResult, the delegates, HttpMethod). Sign-in is not rebuilt: the account is a plain
// stand-in read from the JSON file named by the setting RUNNER_FB_ACCOUNT:
//   {"id":"1001","name":"Player","friends":[{"id":"1002","name":"Ana"}],"invitable":["2001"],"loggedIn":false}
// With no file there is no account and sign-in fails. Login and Logout toggle IsLoggedIn; API answers the queries the game sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate(FBResult result);
    public enum HttpMethod { GET, POST, DELETE }
}

public class FBResult
{
    public FBResult(string text, string error = null) { Text = text; Error = error; }
    public string Text { get; private set; }
    public string Error { get; private set; }
    /// <summary>
    /// Always null in this stub. The SDK's result carries the downloaded image for picture
    /// requests.
    /// </summary>
    public Texture2D Texture { get { return null; } }
}

public static class FB
{
    class Person { public string id { get; set; } public string name { get; set; } }
    class Account
    {
        public string id { get; set; }
        public string name { get; set; }
        public List<Person> friends { get; set; }
        public List<string> invitable { get; set; }
        public bool loggedIn { get; set; }
    }

    static Account _account;
    static bool _loggedIn;

    static Account Load()
    {
        string path = Environment.GetEnvironmentVariable("RUNNER_FB_ACCOUNT");
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
        return JsonSerializer.Deserialize<Account>(File.ReadAllText(path));
    }

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get { return _loggedIn; } }

    public static void Init(Facebook.InitDelegate onInitComplete, Facebook.HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        _account = Load();
        _loggedIn = _account != null && _account.loggedIn;
        IsInitialized = true;
        Debug.Log("FB.Init " + (_account == null ? "no account" : _account.name));
        if (onInitComplete != null) onInitComplete();
    }

    /// <summary>
    /// Succeeds with no dialog whenever an account file was loaded, and the scope is ignored. The
    /// SDK instead shows a dialog asking the player to grant the scope.
    /// </summary>
    public static void Login(string scope = "", Facebook.FacebookDelegate callback = null)
    {
        _loggedIn = _account != null;
        Debug.Log("FB.Login " + (_loggedIn ? _account.name : "refused"));
        if (callback != null) callback(_loggedIn ? new FBResult("{\"user_id\":\"" + _account.id + "\"}") : new FBResult("", "login cancelled"));
    }

    public static void Logout() { _loggedIn = false; Debug.Log("FB.Logout"); }

    /// <summary>Answers "me?fields=id,name" and the FQL user queries from the stand-in account.</summary>
    public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback, Dictionary<string, string> formData = null)
    {
        if (!_loggedIn) { callback(new FBResult("", "not logged in")); return; }
        // The HTTP method and formData are ignored, and only the queries handled below get an
        // answer. The SDK sends any Graph or FQL request to the server.
        string q = Uri.UnescapeDataString(query.Replace('+', ' '));
        object answer;
        if (q.StartsWith("me?")) answer = new Dictionary<string, object> { { "id", _account.id }, { "name", _account.name } };
        else if (q.Contains("is_app_user")) answer = Data(_account.friends ?? new List<Person>());
        else if (q.Contains("uid IN ("))
        {
            string[] ids = q.Substring(q.IndexOf("uid IN (") + 8).TrimEnd(')').Split(',').Select(s => s.Trim()).ToArray();
            var everyone = new List<Person> { new Person { id = _account.id, name = _account.name } }.Concat(_account.friends ?? new List<Person>());
            answer = Data(everyone.Where(p => ids.Contains(p.id)).ToList());
        }
        else answer = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", "unsupported query" } } } };
        callback(new FBResult(JsonSerializer.Serialize(answer)));
    }

    static Dictionary<string, object> Data(List<Person> people)
    {
        return new Dictionary<string, object> { { "data", people.Select(p => new Dictionary<string, string> { { "uid", p.id }, { "name", p.name } }).ToList() } };
    }

    /// <summary>Sends the request to the account's invitable people, up to maxRecipients.</summary>
    public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null,
        string data = "", string title = "", Facebook.FacebookDelegate callback = null)
    {
        if (!_loggedIn) { if (callback != null) callback(new FBResult("", "not logged in")); return; }
        // filters, excludeIds, data and title are ignored, and no request dialog is shown.
        // Recipients are the to list, or else the account's invitable ids, cut to maxRecipients.
        List<string> recipients = (to ?? (_account.invitable ?? new List<string>()).ToArray()).Take(maxRecipients ?? int.MaxValue).ToList();
        Debug.Log("FB.AppRequest '" + message + "' to " + recipients.Count);
        var answer = new Dictionary<string, object> { { "request", "1" }, { "to", recipients } };
        if (callback != null) callback(new FBResult(JsonSerializer.Serialize(answer)));
    }
}
