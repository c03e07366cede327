// The start command: boots the scene, then reads lines from standard input:
//   tap X Y    a tap at screen pixel X,Y (origin top left)
//   press X Y N  a touch at X,Y held for the next N frames
//   swipe X1 Y1 X2 Y2 N  a touch moved from X1,Y1 to X2,Y2 over N frames (a flick)
//   key NAME [N]  a key press (a KeyCode name: Return, UpArrow, Z ...), or the key held through N frames
//   N          run N frames (at the game's frame rate)
//   pause      the application goes to the background: no frame runs until
//   resume     it comes back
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
		bool any = false, paused = false;
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] w = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			any = true;
			if (w[0] == "tap" && w.Length == 3) host.Tap(float.Parse(w[1]), float.Parse(w[2]));
			else if (w[0] == "press" && w.Length == 4) host.Press(float.Parse(w[1]), float.Parse(w[2]), int.Parse(w[3]));
			else if (w[0] == "swipe" && w.Length == 6) host.Swipe(float.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3]), float.Parse(w[4]), int.Parse(w[5]));
			else if (w[0] == "key" && (w.Length == 2 || w.Length == 3) && Enum.TryParse(w[1], out KeyCode k)) host.Key(k, w.Length == 3 ? int.Parse(w[2]) : 1);
			else if (w[0] == "pause" || w[0] == "resume") host.Pause(paused = w[0] == "pause");
			else if (int.TryParse(w[0], out int n)) { if (!paused) for (int i = 0; i < n; i++) PacedFrame(host); }
			else Console.Error.WriteLine("? " + line);
			if (Application.quitRequested) break;
		}
		if (!any) for (int i = 0; i < 300; i++) PacedFrame(host);
		return 0;
	}

	static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

	/// <summary>One frame, held to the game's frame rate (Application.targetFrameRate) as the engine does.</summary>
	static void PacedFrame(GameHost host)
	{
		host.Frame();
		if (Application.targetFrameRate <= 0) return;
		long wait = 1000 / Application.targetFrameRate - clock.ElapsedMilliseconds;
		if (wait > 0) System.Threading.Thread.Sleep((int)wait);
		clock.Restart();
	}
}
