using System;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The start: what Unity does when the player launches the game. It loads the language file, seeds the random numbers
/// (setting RUNNER_SEED), makes the data assets, registers the Main and Game scenes and loads the Main scene.
/// </summary>
public static class Boot
{
	public static GameData Data { get; private set; }

	public static void Start()
	{
		Localization.LoadFile(Path.Combine(AppContext.BaseDirectory, "Main", "English.txt"));
		string seed = Environment.GetEnvironmentVariable("RUNNER_SEED");
		Random.InitState(string.IsNullOrEmpty(seed) ? 0 : int.Parse(seed));
		GameData data = new GameData();
		Data = data;
		Engine.Scenes["Main"] = () => MainScene.Load(data);
		Engine.Scenes["Game"] = () => GameScene.Load(data);
		Application.LoadLevel("Main");
	}
}
