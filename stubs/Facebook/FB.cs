// Stand-in for the Facebook Unity SDK 6.x (global FB and FBResult; namespace Facebook: HttpMethod and the delegates):
// a local sign-in. Nothing goes over a network. The player is logged out until FB.Login finds the local-user file
// "fb_user.json" in the data folder (UnityEngine.Engine.dataDir), for example:
//     {"id":"100","name":"Ann Smith","friends":[{"id":"200","name":"Bob Lee"},{"id":"300","name":"Cy Young"}]}
// "id" is the user's id (FB.UserId), "name" first and last name split at the first space; "friends" are the
// friends who play the game. Login fails (FBResult.Error set) when the file is missing; the login lives in memory,
// so Init never logs in by itself. FB.API answers the two FQL queries the game makes from that file as Login read it:
// the user and the friends (uid, first_name, last_name, pic_square ""), and the pictures of the uids named
// (pic_square ""); any other query gets Error "not supported". Every callback is called, on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Facebook;
using UnityEngine;

namespace Facebook {
	public enum HttpMethod { GET, POST, DELETE }
	public delegate void InitDelegate();
	public delegate void FacebookDelegate(FBResult result);
}

public class FBResult {
	public FBResult(string text, string error = null) {
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public sealed class FB {
	const string LOCAL_USER_FILE = "fb_user.json";

	// the logged-in user, as the local-user file gave it at Login; null when logged out
	static Dictionary<string, object> s_user;

	public static string AppId { get { return "000000000000000"; } }
	public static bool IsLoggedIn { get { return s_user != null; } }
	public static string UserId { get { return s_user != null ? Id(s_user) : ""; } }

	public static void Init(InitDelegate onInitComplete) {
		Debug.Log("FB.Init");
		Engine.Later(() => { if (onInitComplete != null) onInitComplete(); });
	}

	public static void Login(string scope = "", FacebookDelegate callback = null) {
		Dictionary<string, object> user = LocalUser();
		FBResult result;
		if (user != null && user.ContainsKey("id")) {
			s_user = user;
			result = new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + UserId + "\"}");
		} else {
			result = new FBResult("", "no local user: " + LOCAL_USER_FILE + " is not in the data folder");
		}
		Debug.Log("FB.Login " + IsLoggedIn + " " + UserId);
		Reply(callback, result);
	}

	public static void Logout() {
		s_user = null;
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null) {
		FBResult result = Answer(query, method);
		Debug.Log("FB.API " + query + " -> " + (result.Error ?? result.Text));
		Reply(callback, result);
	}

	// the callback gets the result on a later frame
	static void Reply(FacebookDelegate callback, FBResult result) {
		Engine.Later(() => { if (callback != null) callback(result); });
	}

	static FBResult Answer(string query, HttpMethod method) {
		const string FQL = "/fql?q=";
		Dictionary<string, object> user = s_user;
		if (method != HttpMethod.GET || query == null || !query.StartsWith(FQL) || user == null) {
			return new FBResult("", "not supported");
		}
		string fql = Uri.UnescapeDataString(query.Substring(FQL.Length).Replace('+', ' '));
		List<Dictionary<string, object>> people = new List<Dictionary<string, object>>();
		people.Add(user);
		List<object> friends = user.ContainsKey("friends") ? user["friends"] as List<object> : null;
		if (friends != null) {
			foreach (object f in friends) {
				if (f is Dictionary<string, object>) people.Add((Dictionary<string, object>)f);
			}
		}
		List<object> data = new List<object>();
		if (fql.Contains("uid IN (SELECT uid2 FROM friend WHERE uid1 = me())")) {
			foreach (Dictionary<string, object> p in people) {
				string name = p.ContainsKey("name") ? Convert.ToString(p["name"]) : "";
				int space = name.IndexOf(' ');
				data.Add(new Dictionary<string, object> {
					{ "uid", Id(p) },
					{ "first_name", space < 0 ? name : name.Substring(0, space) },
					{ "last_name", space < 0 ? "" : name.Substring(space + 1) },
					{ "pic_square", "" },
				});
			}
		} else if (fql.StartsWith("SELECT uid, pic_square FROM user WHERE")) {
			HashSet<string> uids = new HashSet<string>();
			foreach (Match m in Regex.Matches(fql, @"uid=(\w+)")) {
				uids.Add(m.Groups[1].Value);
			}
			foreach (Dictionary<string, object> p in people) {
				if (uids.Contains(Id(p))) {
					data.Add(new Dictionary<string, object> { { "uid", Id(p) }, { "pic_square", "" } });
				}
			}
		} else {
			return new FBResult("", "not supported");
		}
		return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "data", data } }));
	}

	static string Id(Dictionary<string, object> person) {
		return person.ContainsKey("id") ? Convert.ToString(person["id"], System.Globalization.CultureInfo.InvariantCulture) : "";
	}

	static Dictionary<string, object> LocalUser() {
		string path = Path.Combine(Engine.dataDir, LOCAL_USER_FILE);
		return File.Exists(path) ? MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
	}
}
