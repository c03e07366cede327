using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game's start, driven through the host's steps as the start command does.</summary>
public class StartToTitleTest
{
	internal static string RepoRoot()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
		throw new DirectoryNotFoundException("Game.csproj");
	}

	static void Run(GameHost host, int frames)
	{
		for (int i = 0; i < frames; i++) host.Frame();
	}

	/// <summary>Frames until the condition holds; the download takes real time, so the bound is in seconds.</summary>
	static void RunUntil(GameHost host, Func<bool> done)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < 60) {
			host.Frame();
			System.Threading.Thread.Sleep(1);
		}
	}

	[Fact]
	public void FirstStartDownloadsTheDataAndReachesTheTitleScreen()
	{
		string root = RepoRoot();
		string persist = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		using (LocalDownloadServer server = new LocalDownloadServer(Path.Combine(root, "download"))) {
			Environment.SetEnvironmentVariable("WWW_HOST_MAP", "downloads.example=127.0.0.1:" + server.Port);
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", persist);
			Resources.Root = Path.Combine(root, "Assets", "Resources");

			GameHost host = new GameHost();
			List<long> phases = new List<long>();
			host.FrameDone += () => { if (phases.Count == 0 || phases[phases.Count - 1] != host.Phase) phases.Add(host.Phase); };
			host.Boot();
			Run(host, 50);
			// The cloud-save question of the first start: cancel.
			host.Tap(290, 510);
			Run(host, 20);
			// The download prompt: the first choice (already marked) downloads the data.
			host.Tap(480, 250);
			RunUntil(host, () => Glb.Wk.game_system.gameLibWork.gamMod == 31);
			Run(host, 30);
			// "Download finished": start the game.
			host.Tap(480, 420);
			RunUntil(host, () => host.Phase == 7);

			Assert.Equal(7L, host.Phase);
			Assert.True(File.Exists(Path.Combine(persist, "sdcard", "data43_00.bin")));
		}
	}
}
