// Stands in for the Google Play Games plug-in (NerdGPG): sign-in is a plain stand-in that signs a
// local player in; cloud save and load keep each slot's bytes in a file under
// Application.persistentDataPath/cloud. As with the plug-in, answers come back on a later frame
// (from Update), never inside the call that asked.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NerdGPG : MonoBehaviour
{
	static NerdGPG instance;
	readonly List<Action> pending = new List<Action>();
	readonly Dictionary<int, byte[]> loaded = new Dictionary<int, byte[]>();

	public bool signedIn;

	public static NerdGPG Instance()
	{
		if (instance == null) instance = new GameObject("NerdGPG").AddComponent<NerdGPG>();
		return instance;
	}

	static string SlotFile(int slot)
	{
		string dir = Path.Combine(Application.persistentDataPath, "cloud");
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, "slot" + slot + ".bin");
	}

	/// <summary>Signs the local player in; the callback gets true on the next frame.</summary>
	public void signIn(Action<bool> callback)
	{
		pending.Add(() => { signedIn = true; callback?.Invoke(true); });
	}

	public void signOut()
	{
		signedIn = false;
	}

	/// <summary>Writes the slot's bytes; fails (false) while signed out.</summary>
	public void saveToCloud(int slot, byte[] data, Action<bool> callback)
	{
		byte[] copy = (byte[])data.Clone();
		pending.Add(() => {
			if (!signedIn) { callback?.Invoke(false); return; }
			File.WriteAllBytes(SlotFile(slot), copy);
			callback?.Invoke(true);
		});
	}

	/// <summary>Reads the slot for getKeyLoadedData (null when nothing was saved there); fails
	/// (false) while signed out.</summary>
	public void loadFromCloud(int slot, Action<bool> callback)
	{
		pending.Add(() => {
			if (!signedIn) { callback?.Invoke(false); return; }
			string file = SlotFile(slot);
			loaded[slot] = File.Exists(file) ? File.ReadAllBytes(file) : null;
			callback?.Invoke(true);
		});
	}

	public byte[] getKeyLoadedData(int slot)
	{
		return loaded.TryGetValue(slot, out byte[] data) ? data : null;
	}

	void Update()
	{
		if (pending.Count == 0) return;
		Action[] run = pending.ToArray();
		pending.Clear();
		foreach (Action a in run) a();
	}
}
