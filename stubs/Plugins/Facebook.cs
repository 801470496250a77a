// Stands in for the Facebook SDK (Facebook.Unity): a stand-in user who is always let in, and a graph of its friends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Plugins;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
		public DateTime ExpirationTime { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	internal class Result : ILoginResult, IAppRequestResult, IShareResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public AccessToken AccessToken { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }
		public string PostId { get; set; }

		public Result(Dictionary<string, object> data)
		{
			ResultDictionary = data;
			RawResult = JsonSerializer.Serialize(data);
		}
	}

	public static class FB
	{
		// The stand-in user and its friends (id -> name).
		public static string UserId = "100000000000001";
		public static string UserName = "Stand-in User";
		public static readonly Dictionary<string, string> Friends = new Dictionary<string, string>
		{
			{ "100000000000002", "Friend One" },
			{ "100000000000003", "Friend Two" }
		};

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			CallLog.Add("FB", "Init");
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
			CallLog.Add("FB", "ActivateApp");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn("LogInWithReadPermissions", permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn("LogInWithPublishPermissions", permissions, callback);
		}

		private static void LogIn(string call, IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			CallLog.Add("FB", call, permissions);
			// Logs in at once with every permission asked for and shows no dialog, whereas the
			// real SDK asks the user, who may cancel or refuse.
			AccessToken.CurrentAccessToken = new AccessToken { TokenString = Guid.NewGuid().ToString("N"), UserId = UserId, ExpirationTime = DateTime.UtcNow.AddDays(60), Permissions = permissions ?? new string[0] };
			Result result = new Result(new Dictionary<string, object> { { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "user_id", UserId } });
			result.AccessToken = AccessToken.CurrentAccessToken;
			callback?.Invoke(result);
		}

		public static void LogOut()
		{
			CallLog.Add("FB", "LogOut");
			AccessToken.CurrentAccessToken = null;
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			CallLog.Add("FB", "LogAppEvent", logEvent, valueToSum, parameters);
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			CallLog.Add("FB", "LogPurchase", logPurchase, currency, parameters);
		}

		// The dialog's recipients: those named, else all friends.
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			CallLog.Add("FB", "AppRequest", message, to, title);
			// No dialog is shown or cancelled, and filters, excludeIds and maxRecipients are
			// ignored, unlike the real request dialog.
			Result result = new Result(new Dictionary<string, object> { { "request", Guid.NewGuid().ToString("N") }, { "to", (to ?? Friends.Keys).ToList() } });
			result.RequestID = (string)result.ResultDictionary["request"];
			result.To = (List<string>)result.ResultDictionary["to"];
			callback?.Invoke(result);
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			CallLog.Add("FB", "ShareLink", contentURL, contentTitle, contentDescription, photoURL);
			// No share dialog is shown and the post always succeeds, where the real SDK lets the
			// user cancel.
			Result result = new Result(new Dictionary<string, object> { { "id", UserId + "_" + Guid.NewGuid().ToString("N") } });
			result.PostId = (string)result.ResultDictionary["id"];
			callback?.Invoke(result);
		}

		// Answers "me" and "me/friends" (any ?fields ignored) as the graph does; other paths, or no user logged in, answer an error.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			CallLog.Add("FB", "API", query, method);
			Dictionary<string, object> data = new Dictionary<string, object>();
			// The method and formData are ignored, so a POST or DELETE reads like a GET, unlike
			// the Graph API.
			string path = query.Split('?')[0].Trim('/');
			if (!IsLoggedIn)
			{
			}
			else if (path == "me")
			{
				data["id"] = UserId;
				data["name"] = UserName;
			}
			else if (path == "me/friends")
			{
				data["data"] = Friends.Select(f => (object)new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } }).ToList();
			}
			Result result = new Result(data);
			if (data.Count == 0)
			{
				result.Error = IsLoggedIn ? "Unknown path: " + path : "Not logged in";
			}
			callback?.Invoke(result);
		}
	}
}
