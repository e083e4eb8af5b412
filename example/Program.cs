// The host's part, as the Unity player on a phone would play it: starts the servers' stand-in, loads the Main scene through
// the start, steps frames of 1/30 s, turns typed commands into touches, keys and clicks, and prints the log and the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Runs the console host: it boots the game, lets about half a second of frames pass so the
	/// Main scene can start, then runs one command per input line and prints each result.
	/// </summary>
	public static int Main(string[] args)
	{
		using (var servers = new GameServers())
		{
			// The map is filled in only when the variable is empty, so a value set outside the
			// process takes precedence.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RUNNER_HOST_MAP")))
				Environment.SetEnvironmentVariable("RUNNER_HOST_MAP", servers.HostMap);
			// Plain log lines print bare; other log types get a prefix such as "[Warning] ".
			Debug.Logged += (type, text) => Console.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
			Boot.Start();
			Host host = new Host();
			host.Wait(0.5f);
			// --bot turns on the first BotAIController found in the scene before any command is
			// read.
			if (args.Contains("--bot"))
				host.StartBot();
			Console.WriteLine("Commands: tap | swipe left|right|up|down | click <name> [in <text>] | key escape|return | wait <seconds> | pause | resume | screen | quit");
			string line;
			// The loop ends when the game asks to quit, when input runs out (ReadLine returns
			// null) or on "quit". Blank lines and lines starting with # are skipped, so a command
			// script can carry comments, and Run never gets an empty command.
			while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
					break;
				if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
					Console.WriteLine(host.Run(line.Trim()));
			}
			Engine.Quit();
		}
		return 0;
	}
}

/// <summary>Runs typed commands against the running game.</summary>
public class Host
{
	/// <summary>
	/// One frame of 1/30 s; every wait below is a whole number of these frames.
	/// </summary>
	const float Frame = 1f / 30f;
	/// <summary>
	/// The touch point for taps and the starting point of swipes.
	/// </summary>
	static readonly Vector3 Center = new Vector3(240f, 400f, 0f);
	/// <summary>
	/// Names of the effect sounds played since the last Screen call. The list is static, so every
	/// Host shares it; the static constructor fills it.
	/// </summary>
	static readonly List<string> Sounds = new List<string>();

	static Host()
	{
		// Looping sources are left out, so background music is not listed as an effect sound.
		AudioSource.Played += source => { if (!source.loop) Sounds.Add(source.clip.name); };
	}

	/// <summary>
	/// Steps whole frames while t is below seconds, so part of a frame counts as a full one: 0.05 s
	/// steps at t = 0 and t ≈ 0.033, two frames in all. Zero or negative seconds step nothing, and
	/// a quit request stops early.
	/// </summary>
	public void Wait(float seconds)
	{
		for (float t = 0f; t < seconds && !Engine.QuitRequested; t += Frame)
			Engine.Step(Frame);
	}

	public void StartBot()
	{
		UnityEngine.Object.FindObjectOfType<BotAIController>().enabled = true;
	}

	/// <summary>
	/// Malformed arguments return a usage line without stepping any frame; unknown words return an
	/// error line. Only "screen" returns text on success.
	/// </summary>
	public string Run(string command)
	{
		string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		string result = "";
		switch (words[0])
		{
			case "tap":
				Touch(Center, Center);
				break;
			case "swipe":
				var directions = new Dictionary<string, Vector3> { { "left", Vector3.left }, { "right", Vector3.right }, { "up", Vector3.up }, { "down", Vector3.down } };
				if (words.Length < 2 || !directions.ContainsKey(words[1]))
					return "swipe left|right|up|down";
				// Drags 200 units from Center: "right" goes from (240, 400) to (440, 400).
				Touch(Center, Center + directions[words[1]] * 200f);
				break;
			case "click":
				if (words.Length < 2)
					return "click <name> [in <text>]";
				// The name is the first word after "click" (null when that word is "in"). The text
				// is every word after the first "in", joined by spaces, or empty when there is
				// none. For example, "click Button in Play again" gives the name "Button" and the
				// text "Play again".
				GameObject target = Find(words.Skip(1).TakeWhile(w => w != "in").FirstOrDefault(), string.Join(" ", words.SkipWhile(w => w != "in").Skip(1)));
				if (target == null)
					return "nothing active is called " + command.Substring(6);
				UICamera.Click(target);
				// Three frames let the click's effects settle before the next command.
				Wait(3 * Frame);
				break;
			case "key":
				// Any word other than "return", or no word at all, sends Escape.
				KeyCode key = words.Length > 1 && words[1] == "return" ? KeyCode.Return : KeyCode.Escape;
				// The key is held for exactly one stepped frame, then released.
				Input.SetKey(key, true);
				Engine.Step(Frame);
				Input.SetKey(key, false);
				Wait(3 * Frame);
				break;
			case "wait":
				float seconds;
				// The invariant culture makes "0.5" parse the same way whatever the machine's
				// locale.
				if (words.Length < 2 || !float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
					return "wait <seconds>";
				Wait(seconds);
				break;
			case "pause":
			case "resume":
				// Sends OnApplicationPause true for "pause" and false for "resume" to the scene's
				// objects.
				Engine.Broadcast("OnApplicationPause", words[0] == "pause");
				Wait(3 * Frame);
				break;
			case "screen":
				result = Screen();
				break;
			default:
				return "unknown command: " + words[0];
		}
		return result;
	}

	/// <summary>
	/// Presses at from for one frame, moves to `to` while still pressed for one frame, releases,
	/// then waits two frames. A tap uses the same point, so the drag is 0; a swipe's 200 is past
	/// InputController's default 40.
	/// </summary>
	void Touch(Vector3 from, Vector3 to)
	{
		Input.SetMouse(from, true);
		Engine.Step(Frame);
		Input.SetMouse(to, true);
		Engine.Step(Frame);
		Input.SetMouse(to, false);
		Wait(2 * Frame);
	}

	/// <summary>The active object of that name; with a text, the one that shares a parent with a label showing that text,
	/// no other object of that name being under that parent.</summary>
	public static GameObject Find(string name, string text)
	{
		// Without text, the first object with the name is returned. With text, each match walks up
		// through its parents (distance 0 is the object itself) and stops at the first one that
		// holds an enabled label containing the text; it is kept only if that ancestor holds just
		// one object of the name. The match with the shortest walk wins, ties go to the first
		// found, and distance < bestDistance cuts walks that cannot win.
		GameObject best = null;
		int bestDistance = int.MaxValue;
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			if (t.name != name)
				continue;
			if (string.IsNullOrEmpty(text))
				return t.gameObject;
			int distance = 0;
			for (Transform p = t; p != null && distance < bestDistance; p = p.parent, distance++)
				if (p.GetComponentsInChildren<UILabel>().Any(l => l.enabled && l.text.Contains(text)))
				{
					// This check keeps a shared container that holds the text and several objects
					// of the name from picking one of them arbitrarily. The break ends the walk at
					// the first ancestor with the text, even when it fails the check.
					if (p.GetComponentsInChildren<Transform>().Count(x => x.name == name) == 1)
					{
						best = t.gameObject;
						bestDistance = distance;
					}
					break;
				}
		}
		return best;
	}

	/// <summary>The active labels with their text, timer boxes and checkboxes, the music, the effect sounds played since the
	/// last call, the screen state, and the player.</summary>
	public static string Screen()
	{
		var lines = new List<string>();
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			if (label.enabled && !string.IsNullOrEmpty(label.text) && label.transform.parent.GetComponent<SplitDigitUILabel>() == null)
				lines.Add("  " + label.name + ": " + label.text.Replace("\n", " "));
		foreach (SplitDigitUILabel digits in UnityEngine.Object.FindObjectsOfType<SplitDigitUILabel>())
			lines.Add("  " + digits.name + ": " + string.Concat(digits.GetComponentsInChildren<UILabel>().Select(l => l.text)));
		foreach (PowerUpTimerBox box in UnityEngine.Object.FindObjectsOfType<PowerUpTimerBox>())
			lines.Add(string.Format("  {0}: {1} {2}% left", box.name, ((TimeBasedPowerUp)typeof(PowerUpTimerBox).GetField("_currentPowerUp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box)).name,
				Math.Round(box.GetProgress() * 100f)));
		foreach (UICheckbox checkbox in UnityEngine.Object.FindObjectsOfType<UICheckbox>())
			lines.Add("  " + checkbox.name + ": " + (checkbox.isChecked ? "on" : "off"));
		if (SoundManager.Instance != null)
			lines.Add("music " + (SoundManager.Instance.IsPlayingBGM() ? "on" : "off"));
		if (Sounds.Count > 0)
			lines.Add("sounds " + string.Join(", ", Sounds.GroupBy(s => s).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key)));
		// Clearing here makes the next Screen call list only the sounds played after this one.
		Sounds.Clear();
		RunnerController runner = RunnerController.Instance;
		if (runner != null)
		{
			// The private field _currentScreen is read by reflection. If that field is renamed,
			// GetField returns null and this line throws.
			object state = typeof(RunnerController).GetField("_currentScreen", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runner);
			MovementController player = runner.MovementController;
			lines.Add(string.Format("state {0}; player at {1}, speed {2:F1}, lives {3}, mystery boxes {4}", state, player.transform.position, player.CurrentSpeed, player.Lifes, player.CollectedMisteryBoxes));
		}
		return string.Join(Environment.NewLine, lines);
	}
}
