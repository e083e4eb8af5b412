using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, with its own save folder and servers' stand-in, and plays it with the example's commands.
/// </summary>
public class Game : IDisposable
{
	public readonly GameServers Server;
	public readonly Host Host = new Host();
	public readonly List<string> Log = new List<string>();
	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "runner-tests", Guid.NewGuid().ToString("N"));

	readonly Action<Game> _setup;

	/// <summary>setup runs once the Main scene is loaded, before the Game scene starts; scores is the ranking server's file.</summary>
	public Game(string facebookAccount = null, bool start = true, Action<Game> setup = null, string scores = null)
	{
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("RUNNER_DATA_DIR", DataDir);
		if (scores != null)
			File.WriteAllText(Path.Combine(DataDir, "scores.json"), scores);
		Server = new GameServers();
		Environment.SetEnvironmentVariable("RUNNER_HOST_MAP", Server.HostMap);
		string account = null;
		if (facebookAccount != null)
		{
			account = Path.Combine(DataDir, "account.json");
			File.WriteAllText(account, facebookAccount);
		}
		Environment.SetEnvironmentVariable("RUNNER_FB_ACCOUNT", account);
		Debug.Logged += OnLog;
		_setup = setup;
		if (start)
			Start();
	}

	public RunnerController Runner { get { return RunnerController.Instance; } }
	public MovementController Player { get { return RunnerController.Instance.MovementController; } }
	public PlayerProfile Profile { get { return RunnerApp.Instance.PlayerProfile; } }
	public GameData Data { get { return Boot.Data; } }

	/// <summary>Loads the game, as launching the app does, and waits on the home screen.</summary>
	public void Start()
	{
		Engine.Reset();
		Boot.Start();
		if (_setup != null)
			_setup(this);
		Host.Wait(2f);
	}

	/// <summary>The tutorial is done and the level is made of these chunks only, in this order, again and again.</summary>
	public void OnlyChunks(params string[] names)
	{
		Profile.TutorialDone = true;
		var blocks = new List<LevelChunkSequence.Block>();
		foreach (string name in names)
		{
			int repetitions = blocks.Count < names.Length - 1 ? 1 : 0;
			LevelChunk chunk = Data.Prefabs.Find(name).GetComponent<LevelChunk>();
			var chunks = new List<LevelChunkSequence.BlockChunk> { Build.Data<LevelChunkSequence.BlockChunk>("_prefab", chunk, "_randomWeight", 1f) };
			blocks.Add(Build.Data<LevelChunkSequence.Block>("_chance", 1f, "_minRepetitions", repetitions, "_maxRepetitions", repetitions, "_chunks", chunks));
		}
		LevelChunkSequence endless = Build.Asset<LevelChunkSequence>("Test", "_blocks", blocks);
		Data.Sequences.Clear();
		Data.Sequences.Add(endless);
		Data.Sequences.Add(endless);
	}

	/// <summary>Lets the run go on until it ends (or the frames run out).</summary>
	public void RunUntilCrash(int frames = 3000)
	{
		for (int frame = 0; frame < frames && State == "Game"; frame++)
			Host.Wait(1f / 30f);
	}

	/// <summary>Runs until the player crashes, declines the revive and waits for the results.</summary>
	public void CrashAndContinue()
	{
		RunUntilCrash();
		Play("wait 2.5", "click ReviveContinueButton", "wait 1.5");
	}

	/// <summary>Lets the run go on until the player has passed z.</summary>
	public void RunTo(float z)
	{
		for (int frame = 0; frame < 3000 && Player.transform.position.z < z; frame++)
			Host.Wait(1f / 30f);
	}

	/// <summary>Quits and launches the game again over the same save folder.</summary>
	public void Restart()
	{
		Engine.Quit();
		Start();
	}

	public void Play(params string[] commands)
	{
		foreach (string command in commands)
			Host.Run(command);
	}

	public string Screen { get { return Host.Screen(); } }

	public string State
	{
		get { return typeof(RunnerController).GetField("_currentScreen", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Runner).ToString(); }
	}

	public T Find<T>(string name) where T : Component
	{
		GameObject go = Host.Find(name, null);
		return go == null ? null : go.GetComponent<T>();
	}

	public bool Active(string name)
	{
		return Host.Find(name, null) != null;
	}

	void OnLog(LogType type, string text)
	{
		Log.Add(text);
		if (type == LogType.Exception || type == LogType.Error)
			Errors.Add(text);
	}

	public readonly List<string> Errors = new List<string>();

	public void Dispose()
	{
		Debug.Logged -= OnLog;
		Engine.Reset();
		Server.Dispose();
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
	}
}
