/*
 * Drives the game from standard input. It registers the built scenes and resources, loads scene 0,
 * then reads one command per line and turns it into input events and frame steps through Host.
 * Each line is split on spaces, and the first word picks the command.
 */
using System;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: plays the engine's part. Loads scene 0, then runs frames on typed commands until
/// quit, the end of input or Application.Quit.
/// </summary>
public static class Program
{
	public static void Main()
	{
		// Registration runs before LoadScene so that scene 0 and the Resources names already have
		// builders when they are first needed.
		GameScenes.Register();
		Host.LoadScene(0);
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			// X and Y parse with the invariant culture and default to 0, so "wait 1.5" gives x 1.5
			// and y 0; a word that is not a number makes float.Parse throw, and nothing here
			// catches it.
			float x = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 0;
			float y = words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 0;
			switch (words[0])
			{
				case "tap": Host.Tap(x, y); break;
				// Press, move, release and key each run one Step after their event, while tap,
				// wait and screen do not call Step here.
				case "press": Host.MouseDown(x, y); Host.Step(); break;
				case "move": Host.MouseMove(x, y); Host.Step(); break;
				case "release": Host.MouseUp(x, y); Host.Step(); break;
				case "key": Host.Key(); Host.Step(); break;
				case "wait": Host.Run(x); break;
				case "screen": PrintScreen(); break;
				case "autopilot":
					// FindObjectOfType returns null when no GameOnLevel exists, as in the menu
					// scene, so autopilot only works in scene 1.
					Object.FindObjectOfType<GameOnLevel>().gameObject.AddComponent<AutoPilot>().timeScale = x;
					Host.Step();
					break;
				case "quit": return;
				default: Console.WriteLine("commands: tap|press|move|release X Y, key, wait SECONDS, screen, autopilot TIMESCALE, quit"); break;
			}
		}
	}

	static void PrintScreen()
	{
		foreach (DrawnControl control in Host.Controls)
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\" at {2:0.#} {3:0.#} size {4:0.#} {5:0.#}", control.kind, control.text,
				control.rect.x * 100 / Screen.width, control.rect.y * 100 / Screen.height, control.rect.width * 100 / Screen.width, control.rect.height * 100 / Screen.height));
		foreach (string text in Host.Texts())
			Console.WriteLine("text \"" + text + "\"");
	}
}
