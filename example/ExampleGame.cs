// The example game: it does the host's part for the agent in the Unity stand-in. It builds a small
// scene, puts ObveRia on a GameObject and runs about 60 frames a second until it is stopped; a line
// "Menu" or "Game" on its standard input loads that level.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class ExampleGame
{
	public static void Main(string[] args)
	{
		SOLRARO_Socket.ServerAddress = args.Length > 0 ? args[0] : "127.0.0.1";
		LoadLevel("Menu");
		new GameObject("ObveRia").AddComponent<ObveRia>();
		ConcurrentQueue<string> levels = new ConcurrentQueue<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				levels.Enqueue(line.Trim());
			}
		}) { IsBackground = true }.Start();
		while (true)
		{
			string level;
			if (levels.TryDequeue(out level))
			{
				LoadLevel(level);
			}
			Application.RunFrame();
			Thread.Sleep(16);
		}
	}

	// Level 0 "Menu": buttons under "UI" and a GUIElement "Logo"; level 1 "Game": a player and two
	// enemies. Each has its camera, 48 pixels a unit on the 640x480 screen, centred at (320, 240).
	public static void LoadLevel(string name)
	{
		if (name != "Menu" && name != "Game")
		{
			return;
		}
		Application.LoadLevel(name == "Menu" ? 0 : 1, name);
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0f, 0f, -10f);
		if (name == "Menu")
		{
			Transform ui = new GameObject("UI").transform;
			Box("Button", -3f, 0f, ui);
			Box("Button", 0f, 0f, ui);
			Box("开始", 3f, 0f, ui);
			new GameObject("Logo").AddComponent<GUIElement>().screenRect = new Rect(270f, 380f, 100f, 60f);
		}
		else
		{
			Box("Player", 0f, -2f, null);
			Box("Enemy", -3f, 2f, null);
			Box("Enemy", 3f, 2f, null);
		}
	}

	static void Box(string name, float x, float y, Transform parent)
	{
		GameObject box = new GameObject(name);
		box.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 1f);
		box.transform.parent = parent;
		box.transform.position = new Vector3(x, y, 0f);
	}
}
