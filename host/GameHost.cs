// Does Unity's part of starting the game and no more: builds the scene's objects, sends the messages
// each frame, and feeds Input from outside.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class GameHost
{
	/// <summary>Called after each frame.</summary>
	public event Action FrameDone;
	readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
	int releaseIn;
	Vector2 pointer;

	/// <summary>The game's phase (its shared_data.gamPha), or -1 before the game exists.</summary>
	public long Phase {
		get {
			gameSystem game = Glb.Wk.game_system;
			if (game == null) return -1;
			object shared = typeof(gameSystem).GetField("shared_data", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(game);
			return Convert.ToInt64(shared.GetType().GetField("gamPha").GetValue(shared));
		}
	}

	/// <summary>The scene: "MainCamera" with a Camera, GSYS and GPLAY, and "Particle2" with ParticleScript2.</summary>
	public void Boot()
	{
		GameObject main = new GameObject("MainCamera");
		main.AddComponent<Camera>();
		main.AddComponent<GSYS>();
		main.AddComponent<GPLAY>();
		GameObject particle = new GameObject("Particle2");
		particle.AddComponent<ParticleScript2>();
		StartNew();
	}

	static IEnumerable<MonoBehaviour> Live()
	{
		return GameObject.AllObjects().Where(g => g.activeSelf).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList();
	}

	/// <summary>Awake then Start, once, to every behaviour not seen yet (also effect objects made later).</summary>
	void StartNew()
	{
		List<MonoBehaviour> fresh = Live().Where(b => !started.Contains(b)).ToList();
		foreach (MonoBehaviour b in fresh) { started.Add(b); b.SendMessage("Awake"); }
		foreach (MonoBehaviour b in fresh) b.SendMessage("Start");
	}

	/// <summary>One frame: Update to every live enabled behaviour, the coroutines, OnPreRender, OnGUI.</summary>
	public void Frame()
	{
		StartNew();
		foreach (MonoBehaviour b in Live()) if (b.enabled && b.gameObject != null) b.SendMessage("Update");
		MonoBehaviour.StepCoroutines();
		foreach (GameObject g in GameObject.AllObjects()) {
			foreach (Animation a in g.GetComponents<Animation>()) a.Step(Time.deltaTime);
			foreach (AudioSource a in g.GetComponents<AudioSource>()) a.Step(Time.deltaTime);
			foreach (ParticleSystem p in g.GetComponents<ParticleSystem>()) p.time += Time.deltaTime * p.playbackSpeed;
		}
		foreach (MonoBehaviour b in Live().Where(b => b.GetComponent<Camera>() != null)) b.SendMessage("OnPreRender");
		foreach (MonoBehaviour b in Live()) if (b.enabled) b.SendMessage("OnGUI");
		GUI.click = null;
		Input.EndFrame();
		Time.NextFrame();
		if (releaseIn > 0 && --releaseIn == 0) Input.SetPointer(pointer.x, pointer.y, false);
		FrameDone?.Invoke();
	}

	/// <summary>A tap at (x, y) in screen pixels, origin top left: pressed for the next frame, then let go.</summary>
	public void Tap(float x, float y)
	{
		pointer = new Vector2(x, Screen.height - y);
		Input.SetPointer(pointer.x, pointer.y, true);
		GUI.click = new Vector2(x, y);
		releaseIn = 1;
	}

	/// <summary>A touch at (x, y) held for the next n frames, then let go (a tap holds for 1).</summary>
	public void Press(float x, float y, int n)
	{
		Tap(x, y);
		releaseIn = n;
	}

	/// <summary>A finger put down at (x1, y1), moved to (x2, y2) over the next n frames and lifted: a
	/// flick.</summary>
	public void Swipe(float x1, float y1, float x2, float y2, int n)
	{
		for (int i = 0; i <= n; i++) {
			Input.SetPointer(x1 + (x2 - x1) * i / n, Screen.height - (y1 + (y2 - y1) * i / n), true);
			Frame();
		}
		Input.SetPointer(x2, Screen.height - y2, false);
	}

	/// <summary>The application goes to the background (true) or comes back (false).</summary>
	public void Pause(bool paused)
	{
		foreach (MonoBehaviour b in Live()) b.SendMessage("OnApplicationPause", paused);
	}

	/// <summary>A key pressed for one frame, or held down through n frames.</summary>
	public void Key(KeyCode key, int n = 1)
	{
		Input.SetKey(key, true);
		for (int i = 0; i < n; i++) Frame();
		Input.SetKey(key, false);
	}
}
