using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does Unity's part for the game's scripts: runs frames at 30 per second and carries out the typed
/// commands of the start program (wait, frames, click, type, tap, drag, back, show, quit).
/// Tests drive the same loop with realTime off: a fixed time step and no sleeping.
/// </summary>
public class Driver
{
	public const float FRAME_TIME = 1f / 30f;

	private readonly bool realTime;
	private readonly TextWriter output;

	public bool Quitted { get; private set; }

	public Driver(string scene, string dataDir, bool realTime, TextWriter output)
	{
		this.realTime = realTime;
		this.output = output;
		Application.DataPath = Path.GetFullPath(dataDir);
		Directory.CreateDirectory(Application.DataPath);
		Application.QuitRequested = false;
		PlayerPrefs.Reload();
		Engine.Boot(scene);
	}

	public void RunFrames(int count)
	{
		for (int i = 0; i < count && !Quitted; i++)
		{
			Engine.Frame(FRAME_TIME);
			if (Application.QuitRequested)
			{
				Engine.Quit();
				Quitted = true;
			}
			if (realTime) Thread.Sleep((int)(FRAME_TIME * 1000));
		}
	}

	public void Wait(float seconds)
	{
		RunFrames(Mathf.RoundToInt(seconds / FRAME_TIME));
	}

	// Carries out one command line; false for a line it does not know.
	public bool Execute(string line)
	{
		string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		string rest = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0])
		{
			case "wait": Wait(Number(rest)); return true;
			case "frames": RunFrames((int)Number(rest)); return true;
			case "click": return Click(rest);
			case "type": return Type(rest);
			case "tap": return Tap(rest);
			case "drag": return Drag(rest);
			case "back":
				Input.QueueKeyUp(KeyCode.Escape);
				RunFrames(1);
				return true;
			case "show": output.Write(Show()); return true;
			case "quit":
				Engine.Quit();
				Quitted = true;
				return true;
		}
		output.WriteLine("unknown command: " + line);
		return false;
	}

	private static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	public bool Click(string path)
	{
		GameObject go = Find(path);
		if (go == null) return NotFound(path);
		UICamera.Click(go);
		RunFrames(1);
		return true;
	}

	private bool Type(string rest)
	{
		string[] parts = rest.Split(' ', 2);
		GameObject go = Find(parts[0]);
		UIInput input = go != null ? go.GetComponent<UIInput>() : null;
		if (input == null) return NotFound(parts[0]);
		input.Type(parts.Length > 1 ? parts[1] : "");
		RunFrames(1);
		return true;
	}

	private bool Tap(string rest)
	{
		float[] p = Numbers(rest, 2);
		if (p == null) return false;
		Touch(new[] { new Vector2(p[0], p[1]) });
		return true;
	}

	private bool Drag(string rest)
	{
		float[] p = Numbers(rest, 4);
		if (p == null) return false;
		const int STEPS = 10;
		Vector2[] points = new Vector2[STEPS + 1];
		for (int i = 0; i <= STEPS; i++)
			points[i] = new Vector2(p[0] + (p[2] - p[0]) * i / STEPS, p[1] + (p[3] - p[1]) * i / STEPS);
		Touch(points);
		return true;
	}

	// A touch begins at the first point, moves through the others and then ends at the last, a frame each.
	private void Touch(Vector2[] points)
	{
		for (int i = 0; i < points.Length; i++)
			Input.QueueTouch(i == 0 ? TouchPhase.Began : TouchPhase.Moved, points[i]);
		Input.QueueTouch(TouchPhase.Ended, points[points.Length - 1]);
		RunFrames(points.Length + 2);
	}

	private float[] Numbers(string s, int count)
	{
		string[] parts = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != count)
		{
			output.WriteLine("expected " + count + " numbers");
			return null;
		}
		return Array.ConvertAll(parts, Number);
	}

	private bool NotFound(string path)
	{
		output.WriteLine("no active object " + path);
		return false;
	}

	// An active object by name or by a path whose last parts name it; "(Clone)" may be left out.
	// PATH#N is the N-th such object (from 1), for rows that share a name.
	public static GameObject Find(string path)
	{
		int skip = 0;
		int hash = path.LastIndexOf('#');
		if (hash > 0 && int.TryParse(path.Substring(hash + 1), out skip))
		{
			path = path.Substring(0, hash);
			skip--;
		}
		string[] parts = path.Split('/');
		foreach (Transform t in ActiveObjects())
		{
			Transform cur = t;
			int i = parts.Length - 1;
			while (i >= 0 && cur != null && Matches(cur.name, parts[i]))
			{
				cur = cur.parent;
				i--;
			}
			if (i < 0 && skip-- == 0) return t.gameObject;
		}
		return null;
	}

	// Every active object, depth first from each root.
	public static List<Transform> ActiveObjects()
	{
		List<Transform> list = new List<Transform>();
		foreach (GameObject go in Engine.Objects.ToArray())
			if (go.transform.parent == null) Walk(go.transform, list);
		return list;
	}

	private static void Walk(Transform t, List<Transform> list)
	{
		if (!t.gameObject.activeSelf) return;
		list.Add(t);
		for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), list);
	}

	private static bool Matches(string name, string part)
	{
		return name == part || name == part + "(Clone)";
	}

	public static string PathOf(Transform t)
	{
		string path = t.name.Replace("(Clone)", "");
		for (Transform p = t.parent; p != null; p = p.parent) path = p.name.Replace("(Clone)", "") + "/" + path;
		return path;
	}

	// The active UI: the scene, the battle grid's screen points, each displayed window, the widgets' state, the
	// world objects a tap can hit and the texts of the frame's GUI.Label.
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("scene " + Engine.ActiveScene);
		ShowGrid(sb);
		Camera worldCam = Camera.main;
		foreach (Transform t in ActiveObjects())
		{
			string path = PathOf(t);
			if (t.GetComponent<UIBehaviour>() != null) sb.AppendLine("window " + path);
			UILabel label = t.GetComponent<UILabel>();
			if (label != null && !string.IsNullOrEmpty(label.text))
				sb.AppendLine("  " + path + " \"" + label.text.Replace("\n", "\\n") + "\"" + (label.alpha < 1f ? " (alpha " + label.alpha.ToString("0.00", CultureInfo.InvariantCulture) + ")" : ""));
			UIButton button = t.GetComponent<UIButton>();
			if (button != null) sb.AppendLine("  " + path + (button.isEnabled ? " [button]" : " [button disabled]"));
			UISlider slider = t.GetComponent<UISlider>();
			if (slider != null) sb.AppendLine("  " + path + " [slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + "]");
			UIInput input = t.GetComponent<UIInput>();
			if (input != null) sb.AppendLine("  " + path + " [input \"" + input.value + "\"]");
			UIToggle toggle = t.GetComponent<UIToggle>();
			if (toggle != null) sb.AppendLine("  " + path + (toggle.value ? " [toggle on]" : " [toggle off]"));
			// A battle item's button: SetCtrlEnable paints its background black when off, SetSelected shows Selected.
			if (t.GetComponent<PlayerItemBtnCtrl>() != null)
				sb.AppendLine("  " + path + (t.Find("Background").GetComponent<UISprite>().color == Color.black ? " [button disabled]" : " [button]")
					+ (t.Find("Selected").gameObject.activeSelf ? " [selected]" : ""));
			UISprite sprite = t.GetComponent<UISprite>();
			if (sprite != null && sprite.spriteName != "") sb.AppendLine("  " + path + " [sprite " + sprite.spriteName + "]");
			BoxCollider box = t.GetComponent<BoxCollider>();
			if (box != null && box.enabled && worldCam != null && t.root.GetComponentInChildren<UICamera>(true) == null)
			{
				Vector3 p = worldCam.WorldToScreenPoint(t.TransformPoint(box.center));
				if (p.z >= 0f && p.x >= 0f && p.y >= 0f && p.x < Screen.width && p.y < Screen.height) sb.AppendLine("  " + path + " (tap " + Point(p) + ")");
			}
		}
		foreach (string text in GUI.Labels) sb.AppendLine("  GUI.Label \"" + text.Replace("\n", "\\n") + "\"");
		return sb.ToString();
	}

	// The grid of the battle or of the map editor, with the screen points of its first and last cell.
	private static void ShowGrid(StringBuilder sb)
	{
		WarManager war = WarManager.Instance;
		EditMapController editor = EditMapController.Instance;
		WarScene scene = war != null ? war.CurWarScene : editor != null
			? (WarScene)typeof(EditMapController).GetField("curWarScene", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor) : null;
		Camera cam = war != null ? war.WarCam : Camera.main;
		if (scene == null || cam == null) return;
		int rows = scene.SceneRows, cols = scene.SceneCols;
		sb.AppendLine("  grid " + rows + " x " + cols + ": cell 0 0 at " + Point(cam.WorldToScreenPoint(scene.ConvertScenePosToWorldPos(0, 0, 0f, false)))
			+ ", cell " + (rows - 1) + " " + (cols - 1) + " at " + Point(cam.WorldToScreenPoint(scene.ConvertScenePosToWorldPos(rows - 1, cols - 1, 0f, false))));
	}

	private static string Point(Vector3 screen)
	{
		return Mathf.RoundToInt(screen.x) + " " + Mathf.RoundToInt(screen.y);
	}
}
