// Stand-in for the Unity engine, not Unity itself: the player (levels, frames and the running of
// scripts), time, screen, input and log, with only the members that the agent, the example game
// and the tests use.
using System;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class Application
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get; private set; } = string.Empty;
		public static string unityVersion
		{
			get { return "4.7.2f1"; }
		}
		// Ends the loaded level: every GameObject not kept by DontDestroyOnLoad goes. The host then
		// builds the new level's objects.
		public static void LoadLevel(int index, string name)
		{
			foreach (GameObject obj in Object.FindSceneObjectsOfType(typeof(GameObject)) as GameObject[])
			{
				if (!obj.transform.root.gameObject.keptOnLoad)
				{
					Object.Destroy(obj);
				}
			}
			loadedLevel = index;
			loadedLevelName = name;
		}
		// One frame: each enabled script on an active GameObject gets Start once, before its first
		// Update, then Update. What a script throws is logged and later frames go on, as in Unity.
		public static void RunFrame()
		{
			Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
			clock.Restart();
			foreach (MonoBehaviour script in Object.FindObjectsOfType(typeof(MonoBehaviour)) as MonoBehaviour[])
			{
				if (script && script.enabled)
				{
					if (!script.started)
					{
						script.started = true;
						Call(script, "Start");
					}
					Call(script, "Update");
				}
			}
		}
		static void Call(MonoBehaviour script, string method)
		{
			MethodInfo info = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				if (info != null)
				{
					info.Invoke(script, null);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.Log(e.InnerException);
			}
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 480;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public TouchPhase phase;
	}

	// No touch screen here: no touches.
	public static class Input
	{
		public static Touch[] touches = new Touch[0];

		public static int touchCount
		{
			get { return touches.Length; }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}
}
