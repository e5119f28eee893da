using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>
/// The start program: dotnet run --project host -- [--scene NAME] [--data DIR]. Builds the boot scene
/// (or NAME), runs frames at 30 per second and reads commands from standard input, one a line.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string scene = "Boot", data = "data";
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--scene") scene = args[i + 1];
			else if (args[i] == "--data") data = args[i + 1];
		}

		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		Driver driver = new Driver(scene, data, true, Console.Out);
		while (!driver.Quitted)
		{
			if (lines.TryTake(out string line)) driver.Execute(line);
			else if (lines.IsCompleted) driver.Execute("quit");
			else driver.RunFrames(1);
		}
		return 0;
	}
}
