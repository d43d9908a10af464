using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;

// The stand-in's scene, the agent's socket and port 40303 are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example game's host with a new agent and the driver stand-in, as a user runs them.
static class Harness
{
	public const string Hello = "1 4 4.7.2f1";
	static GameObject agent;

	// The example's Menu with a new agent on it, pointed at this machine.
	public static void NewGame()
	{
		SOLRARO_Socket.ServerAddress = "127.0.0.1";
		UnityEngine.Object.Destroy(agent);
		ExampleGame.LoadLevel("Menu");
		agent = new GameObject("ObveRia");
		agent.AddComponent<ObveRia>();
	}

	// A new game and a new driver, once the agent has left the last one, past hello and level info.
	public static Driver Connect()
	{
		Assert.True(RunUntil(() => !SOLRARO_Socket.GetInstance().isConnected()));
		NewGame();
		Driver driver = new Driver();
		try
		{
			Assert.Equal(Hello, Answer(driver));
			Assert.Equal("17 4 257 {Level=Menu}", Answer(driver));
		}
		catch
		{
			driver.Dispose();
			throw;
		}
		return driver;
	}

	// Runs frames until done, five seconds at most.
	public static bool RunUntil(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		do
		{
			Application.RunFrame();
			if (done())
			{
				return true;
			}
		} while (clock.ElapsedMilliseconds < 5000);
		return false;
	}

	public static void RunFor(int milliseconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		RunUntil(() => clock.ElapsedMilliseconds >= milliseconds);
	}

	// The agent's next message to the driver; null when none comes.
	public static string Answer(Driver driver)
	{
		string message = null;
		RunUntil(() => driver.Received.TryTake(out message, 5));
		return message;
	}

	// The agent's next messages, in ordinal order, for those whose order is not set.
	public static string[] Answers(Driver driver, int count)
	{
		string[] messages = new string[count];
		for (int i = 0; i < count; i++)
		{
			messages[i] = Answer(driver);
		}
		Array.Sort(messages, StringComparer.Ordinal);
		return messages;
	}

	public static string Ask(Driver driver, string commandLine)
	{
		driver.Send(commandLine);
		return Answer(driver);
	}
}
