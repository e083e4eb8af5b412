using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads a text file and hands it on with the success.
/// </summary>
public class ServerFileLoader : MonoBehaviour
{
	public Action<bool, string> EventFileLoaded;

	public void LoadNetworkFile(string url)
	{
		StartCoroutine(Load(url));
	}

	private IEnumerator Load(string url)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;
			if (www.error != null)
				Debug.LogWarning("ServerFileLoader: " + url + " " + www.error);
			if (EventFileLoaded != null)
				EventFileLoaded(www.error == null, www.error == null ? www.text : null);
		}
	}
}
