using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Runs the game in-process as the start program does, with a fixed time step, a fresh data folder and
/// the game's singletons forgotten; what the game prints is kept in Output, and a script exception fails.
/// </summary>
public sealed class GameRun : IDisposable
{
	public readonly Driver Driver;
	public readonly StringWriter Output = new StringWriter();
	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	private readonly List<Exception> errors = new List<Exception>();
	private readonly TextWriter console = Console.Out;

	public GameRun(string scene = "Boot", string playerPrefsJson = null)
	{
		Engine.Shutdown();
		ForgetSingletons();
		// Input flags as a new program has them: the game's own off until the first fade ends.
		InputController.IsHandlingEvents = false;
		UICamera.IsHandlingEvents = true;
		Directory.CreateDirectory(DataDir);
		if (playerPrefsJson != null) File.WriteAllText(Path.Combine(DataDir, "PlayerPrefs.json"), playerPrefsJson);
		Console.SetOut(Output);
		Engine.ExceptionHandler = e => errors.Add(e);
		Driver = new Driver(scene, DataDir, false, Output);
	}

	// Runs commands of the start program; each must be known and find its object.
	public GameRun Do(params string[] commands)
	{
		foreach (string command in commands)
			if (!Driver.Execute(command)) throw new InvalidOperationException(command + " failed:\n" + Output);
		if (errors.Count > 0) throw new InvalidOperationException("script exception", errors[0]);
		return this;
	}

	public string Show()
	{
		return Driver.Show();
	}

	// A tap on the battle's marker where show gives it, dragged into view first, as a player finds it.
	public void TapMarker(int battle)
	{
		Regex marker = new Regex("SceneItemRoot/" + (battle - 1) + @" \(tap (\d+ \d+)\)");
		for (int i = 0; i < 3 && !marker.IsMatch(Show()); i++) Do("drag 200 540 1800 540");
		Do("tap " + marker.Match(Show()).Groups[1].Value);
	}

	// A tap on the cell, its point found between the grid's first and last cell as show gives them.
	public void TapCell(int row, int col)
	{
		Match grid = Regex.Match(Show(), @"grid (\d+) x (\d+): cell 0 0 at (\d+) (\d+), cell \d+ \d+ at (\d+) (\d+)");
		int[] g = new int[7];
		for (int i = 1; i < 7; i++) g[i] = int.Parse(grid.Groups[i].Value);
		Do("tap " + (g[3] + (g[5] - g[3]) * col / (g[2] - 1)) + " " + (g[4] + (g[6] - g[4]) * row / (g[1] - 1)));
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Engine.ExceptionHandler = null;
		Directory.Delete(DataDir, true);
	}

	// A new start of the program: every static field that holds an instance of its own class is cleared.
	private static void ForgetSingletons()
	{
		foreach (Type t in typeof(UIManager).Assembly.GetTypes())
		{
			if (t.Namespace != null || t.IsGenericTypeDefinition) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsInitOnly && !f.IsLiteral && f.FieldType == t) f.SetValue(null, null);
		}
	}
}
