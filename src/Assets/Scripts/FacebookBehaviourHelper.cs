/*
 * Queues URL downloads and runs up to MaxConnections at once as coroutines on one hidden,
 * persistent component. Download only enqueues; Update drains the queue while slots are free, and
 * each coroutine hands its finished request to the callback, then frees its slot.
 */
using UnityEngine;
using System.Collections;


public class FacebookBehaviourHelper : MonoBehaviour
{
    private struct DownloadTask
    {
        public string Url;
        public System.Action<WWW> Result;
    }

    private int _numConnections;
    private static FacebookBehaviourHelper _instance;
    private System.Collections.Generic.Queue<DownloadTask> _downloads = new System.Collections.Generic.Queue<DownloadTask>();
    private static readonly int MaxConnections = 10;

    public static FacebookBehaviourHelper Instance
    {
        get
        {
            // Reuses the cached instance, then any scene instance, and creates one only if neither
            // exists.
            if (_instance)
                return _instance;

            _instance = FindObjectOfType(typeof(FacebookBehaviourHelper)) as FacebookBehaviourHelper;
            if (_instance)
                return _instance;

            GameObject obj = new GameObject("FacebookBehaviourHelper");
            obj.hideFlags = HideFlags.HideAndDontSave;
            _instance = obj.AddComponent<FacebookBehaviourHelper>();
            DontDestroyOnLoad(_instance.gameObject);
            return _instance;
        }
    }

    public void Download(string url, System.Action<WWW> result)
    {
        DownloadTask task = new DownloadTask();
        task.Url = url;
        task.Result = result;
        _downloads.Enqueue(task);
    }

    private void Update()
    {
        while (_downloads.Count > 0 && _numConnections < MaxConnections)
        {
            // The slot is counted before the coroutine starts, so the loop stops at the limit
            // within one frame.
            _numConnections++;
            StartCoroutine(DoDownload(_downloads.Dequeue()));
        }
    }

    private IEnumerator DoDownload(DownloadTask task)
    {
        using (WWW www = new WWW(task.Url))
        {
            yield return www;
            // The callback runs inside the using block, so the request is disposed as soon as it
            // returns.
            task.Result(www);
        }
        _numConnections--;
    }
}
