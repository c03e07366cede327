// The start command: boots the scene, then reads lines from standard input:
//   tap X Y    a tap at screen pixel X,Y (origin top left)
//   key NAME   a key press (a KeyCode name: Return, UpArrow, Z ...)
//   N          run N frames
// What the game prints through Debug.Log goes to standard output, and each change of the game's
// phase as "frame N: phase P" (phase 7 is the title screen). Without input it runs 300 frames.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		GameHost host = new GameHost();
		host.Boot();
		long phase = -2;
		host.FrameDone += () => {
			if (host.Phase != phase) Console.WriteLine("frame " + Time.frameCount + ": phase " + (phase = host.Phase));
		};
		bool any = false;
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] w = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			any = true;
			if (w[0] == "tap" && w.Length == 3) host.Tap(float.Parse(w[1]), float.Parse(w[2]));
			else if (w[0] == "key" && w.Length == 2 && Enum.TryParse(w[1], out KeyCode k)) host.Key(k);
			else if (int.TryParse(w[0], out int n)) for (int i = 0; i < n; i++) host.Frame();
			else Console.Error.WriteLine("? " + line);
			if (Application.quitRequested) break;
		}
		if (!any) for (int i = 0; i < 300; i++) host.Frame();
		return 0;
	}
}
