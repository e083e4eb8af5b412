/*
 * Builds GET URLs on the base URL, hands them to FacebookBehaviourHelper.Download and reports
 * through the callback once the response arrives. A submit reports only whether the request had no
 * error; the response body is not read. A query parses the JSON array with MiniJSON into User
 * records, or passes null when there is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client of the game's ranking server: best scores by Facebook id.
///   GET {base}submit?facebookId=ID&amp;score=N answers {"ok":true}
///   GET {base}scores?facebookIds=ID,ID answers [{"facebookId":"ID","score":N}], best first
/// </summary>
public class GameRanking
{
	/// <summary>
	/// One entry of a query answer.
	/// </summary>
	public class User
	{
		public string FacebookId;
		public int Score;
	}

	private readonly string _baseUrl;

	public GameRanking(string baseUrl)
	{
		// Request paths are appended to this as they stand, so it has to end where a path can
		// follow.
		_baseUrl = baseUrl;
	}

	public void SendFacebookUserScore(string facebookId, int score, Action<bool> callback)
	{
		string url = _baseUrl + "submit?facebookId=" + WWW.EscapeURL(facebookId) + "&score=" + score;
		FacebookBehaviourHelper.Instance.Download(url, www => callback(www.error == null));
	}

	public void QueryFacebookUserList(string[] facebookIds, Action<User[]> callback)
	{
		// The ids are joined first and then escaped as one value, so the commas go out encoded: a
		// and b are sent as a%2Cb.
		string url = _baseUrl + "scores?facebookIds=" + WWW.EscapeURL(string.Join(",", facebookIds));
		FacebookBehaviourHelper.Instance.Download(url, www =>
		{
			// The list is null on a transport error, or when the body is not a JSON array.
			var list = www.error == null ? Facebook.MiniJSON.Json.Deserialize(www.text) as List<object> : null;
			if (list == null)
			{
				callback(null);
				return;
			}
			var users = new List<User>();
			// Each element has to be an object with both keys. Convert.ToInt32 accepts whatever
			// numeric type MiniJSON produced for the score.
			foreach (Dictionary<string, object> entry in list)
				users.Add(new User { FacebookId = entry["facebookId"].ToString(), Score = Convert.ToInt32(entry["score"]) });
			callback(users.ToArray());
		});
	}
}
