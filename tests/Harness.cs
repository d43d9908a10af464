using System.Diagnostics;
using UnityEngine;
using Xunit;

// The stand-in's scene, the agent's socket and port 40303 are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example game's host with a new agent and the driver stand-in, as a user runs them.
static class Harness
{
	static GameObject agent;

	// The example's Menu with a new agent on it, pointed at this machine.
	public static void NewGame()
	{
		SOLRARO_Socket.ServerAddress = "127.0.0.1";
		Object.Destroy(agent);
		ExampleGame.LoadLevel("Menu");
		agent = new GameObject("ObveRia");
		agent.AddComponent<ObveRia>();
	}

	// Runs frames until the driver has the agent's next message; null after five seconds.
	public static string Answer(Driver driver)
	{
		Stopwatch clock = Stopwatch.StartNew();
		string message;
		do
		{
			Application.RunFrame();
			if (driver.Received.TryTake(out message, 5))
			{
				return message;
			}
		} while (clock.ElapsedMilliseconds < 5000);
		return null;
	}

	public static string Ask(Driver driver, string commandLine)
	{
		driver.Send(commandLine);
		return Answer(driver);
	}
}
