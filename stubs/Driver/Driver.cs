// Stand-in for the PC test driver, not the real tool: it listens on 127.0.0.1:40303, takes the
// game's connection, sends the commands of ../shared/jobs.md that it reads one a line from standard
// input, and prints every message from the agent decoded by its layout there.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class Driver : IDisposable
{
	// The fields after the command: s a short, b a byte, 0 a zero byte the line does not give,
	// t the text to the end of the body.
	static readonly Dictionary<short, string> toAgent = new Dictionary<short, string> {
		{ 18, "ss" }, { 19, "st" }, { 21, "st" }, { 24, "st" }, { 10, "st" }, { 14, "s0t" }, { 31, "st" }, { 126, "st" }, { 127, "b" } };
	static readonly Dictionary<short, string> fromAgent = new Dictionary<short, string> {
		{ 1, "bt" }, { 17, "bst" }, { 5, "bsst" }, { 22, "sbt" }, { 25, "sbt" }, { 23, "st" }, { 11, "sbssbb" }, { 15, "sbt" }, { 126, "st" }, { 31, "st" } };
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 40303);
	TcpClient game;
	public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
	// Each message from the agent, decoded; a line starting with '!' when the link ends.
	public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

	public Driver()
	{
		listener.Start();
		new Thread(Listen) { IsBackground = true }.Start();
	}

	void Listen()
	{
		try
		{
			game = listener.AcceptTcpClient();
			Connected.Set();
			while (true)
			{
				Received.Add(Decode(ReadFrame(game.GetStream())));
			}
		}
		catch (Exception e)
		{
			Received.Add("! " + e.Message);
		}
	}

	static byte[] ReadFrame(Stream stream)
	{
		byte[] head = new byte[6];
		stream.ReadExactly(head);
		if (head[0] != 0x08 || head[1] != 0x26)
		{
			throw new InvalidDataException("bad frame mark " + head[0] + " " + head[1]);
		}
		byte[] body = new byte[BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(2))];
		stream.ReadExactly(body);
		for (int i = 0; i < body.Length; i++)
		{
			body[i] ^= 0x06;
		}
		return body;
	}

	// "command field ... text", as the agent's message lays them out.
	public static string Decode(byte[] body)
	{
		short cmd = BinaryPrimitives.ReadInt16BigEndian(body);
		StringBuilder line = new StringBuilder(cmd.ToString());
		int at = 2;
		string layout;
		if (!fromAgent.TryGetValue(cmd, out layout))
		{
			layout = "t";
		}
		foreach (char field in layout)
		{
			line.Append(' ');
			if (field == 's')
			{
				line.Append(BinaryPrimitives.ReadInt16BigEndian(body.AsSpan(at)));
				at += 2;
			}
			else if (field == 'b')
			{
				line.Append(body[at++]);
			}
			else
			{
				line.Append(Encoding.UTF8.GetString(body, at, body.Length - at));
			}
		}
		return line.ToString();
	}

	static string NextWord(ref string rest)
	{
		int space = rest.IndexOf(' ');
		string word = space < 0 ? rest : rest.Substring(0, space);
		rest = space < 0 ? string.Empty : rest.Substring(space + 1).TrimStart();
		return word;
	}

	// Sends one command line, such as "18 320 240" or "21 7 {Level=Game,name=Player}", framed.
	public void Send(string commandLine)
	{
		string rest = commandLine.Trim();
		short cmd = short.Parse(NextWord(ref rest));
		List<byte> body = new List<byte> { (byte)(cmd >> 8), (byte)cmd };
		string layout;
		if (!toAgent.TryGetValue(cmd, out layout))
		{
			layout = "t";
		}
		foreach (char field in layout)
		{
			if (field == 's')
			{
				short value = short.Parse(NextWord(ref rest));
				body.Add((byte)(value >> 8));
				body.Add((byte)value);
			}
			else if (field == 'b')
			{
				body.Add(byte.Parse(NextWord(ref rest)));
			}
			else if (field == '0')
			{
				body.Add(0);
			}
			else
			{
				body.AddRange(Encoding.UTF8.GetBytes(rest));
			}
		}
		byte[] frame = new byte[6 + body.Count];
		frame[0] = 0x08;
		frame[1] = 0x26;
		BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(2), body.Count);
		for (int i = 0; i < body.Count; i++)
		{
			frame[6 + i] = (byte)(body[i] ^ 0x06);
		}
		game.GetStream().Write(frame);
	}

	public void Dispose()
	{
		if (game != null)
		{
			game.Close();
		}
		listener.Stop();
	}

	public static void Main()
	{
		using (Driver driver = new Driver())
		{
			Console.WriteLine("driver: listening on 127.0.0.1:40303");
			driver.Connected.Wait();
			Console.WriteLine("driver: the game is connected");
			new Thread(() =>
			{
				foreach (string message in driver.Received.GetConsumingEnumerable())
				{
					Console.WriteLine("<- " + message);
				}
			}) { IsBackground = true }.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					if (line.Trim().Length > 0)
					{
						driver.Send(line);
					}
				}
				catch (Exception e) when (e is FormatException || e is OverflowException || e is IOException)
				{
					Console.WriteLine("driver: " + e.Message + ": " + line);
				}
			}
			Thread.Sleep(2000);
		}
	}
}
